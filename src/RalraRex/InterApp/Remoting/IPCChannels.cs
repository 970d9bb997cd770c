/*
 * Declares a class that is hidden from COM and whose only member is a parameterless constructor
 * that does nothing.
 */
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.InteropServices;

using System.ServiceModel;

using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;

namespace RalraRex.InterApp.Remoting
{
    [ComVisible(false)]
    public class IPCChannels
    {
        public IPCChannels()
        {
        }
    }
}
