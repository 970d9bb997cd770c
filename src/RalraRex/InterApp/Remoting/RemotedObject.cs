using System.Xml.Serialization;

using System.ServiceModel;
using System.Runtime.Remoting;

using RalraRex.PayloadPackage;
using RalraRex.Utilities;
using Amazon.AWSStacks.S3RemotedObjectNamespace;
using Amazon.S3.Model;
using Delta;
using RalraRex.Scripting;
using RalraRex.Scheduling;

namespace RalraRex.InterApp.Remoting
{
}
