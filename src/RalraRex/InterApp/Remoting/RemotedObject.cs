using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using System.ServiceModel;
using System.Runtime.Remoting;

using RalraRex.Utilities;
using Amazon.S3.Model;

namespace RalraRex.InterApp.Remoting
{
    /// <summary>
    /// Base of the published objects: passed by reference with an unending lease, so every client
    /// shares the service's one instance.
    /// </summary>
    [ComVisible(false)]
    public class RemotedObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease means the instance is never disconnected for lack of renewal while
            // clients use it.
            return null;
        }
    }
}
