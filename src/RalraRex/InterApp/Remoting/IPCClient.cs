using Microsoft.Win32;

using System.Security.Principal;
using System.Security;

using System.Runtime;

using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using System.ServiceModel;

namespace RalraRex.InterApp.Remoting
{
    public partial class IPCClient
    {
    }
}
