using System;

using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;

using System.Security.Principal;
using System.Security;

using System.Runtime;

using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using RalraRex.Utilities;

using System.ServiceModel;
using System.Runtime.Remoting.Lifetime;

namespace RalraRex.InterApp.Remoting
{
    /// <summary>
    /// Published as a singleton under the wrapped type's name. Clients reach it through a proxy and
    /// read the shared object from remotedObject.
    /// </summary>
    [ComVisible(false)]
    public class RemoteObject : MarshalByRefObject
    {
        public RemotedObject remotedObject { get; set; }

        public RemoteObject()
        {
        }

        public bool Ping()
        {
            // A missing lease is treated as alive, so only the published object decides readiness.
            ILease lease = (ILease)this.GetLifetimeService();
            // Not ready until the server has set the published object: a client that connects
            // earlier would add its handlers to nothing and never be told to add them again.
            if (remotedObject != null && (lease == null || lease.CurrentState == LeaseState.Active))
            {
                return true;
            }
            return false;
        }

        public override object InitializeLifetimeService()
        {
            try
            {
                ILease lease = (ILease)base.InitializeLifetimeService();
                // Lease times can only be changed while the lease is Initial. A zero
                // InitialLeaseTime gives the singleton an unending lifetime.
                if (lease.CurrentState == LeaseState.Initial)
                {
                    lease.SponsorshipTimeout = TimeSpan.Zero;
                    lease.RenewOnCallTime = TimeSpan.Zero;
                    lease.InitialLeaseTime = TimeSpan.Zero;
                }
                return lease;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Though marked Serializable, it derives from MarshalByRefObject, so clients get a proxy to
    /// the server's instance rather than a copy.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class TestingObject : RemotedObject
    {
        public long totalFiles { get; set; }
        public long currentFile { get; set; }
        public float percentage { get; set; }

        public TestingObject()
        {
        }
    }

    [ComVisible(false)]
    public class IPCServer
    {
        public RemoteObject remoteObject;
        IpcChannel channel;

        public IPCServer(Type remoteObjectType)
        {
            IDictionary properties = new Hashtable();
            properties["typeFilterLevel"] = "Full"; // requires this or wont allow serialized and marshal by ref objects
            properties["portName"] = "RalraRexServerChannel"; // defaults to port 0
            properties["name"] = "ralraRexServerChannel" + remoteObjectType.Name; // defaults to String.Empty
            properties["exclusiveAddressUse"] = false; // defaults to true UNIX
            properties["secure"] = false;
            properties["authorizedGroup"] = CyteRix.Win32.SIDConvert.getGlobalizedEveryoneGroup(); // only works when secure = true
            properties["tokenImpersonationLevel"] = TokenImpersonationLevel.Delegation; // only works when secure = true
            properties["includeVersions"] = false;
            properties["stricBinding"] = false;

            BinaryClientFormatterSinkProvider clientFormatter = new BinaryClientFormatterSinkProvider();
            // The formatter takes only its own keys (Mono rejects the channel's, e.g. portName).
            BinaryServerFormatterSinkProvider serverFormatter = new BinaryServerFormatterSinkProvider(new Hashtable(), null);
            serverFormatter.TypeFilterLevel = TypeFilterLevel.Full; // same as above, bth must be set to allow marshal by ref objects
            // Failures here are logged, not thrown, so the constructor always returns. Callers
            // find out through remoteObject and Ping.
            try
            {
                channel = new IpcChannel(properties, clientFormatter, serverFormatter);
                // Set through reflection: Mono's IpcChannel has no IsSecured, which fails the whole method at JIT time.
                channel.GetType().GetProperty("IsSecured")?.SetValue(channel, true);
                ChannelServices.RegisterChannel(channel, false);
            }
            catch (Exception ex)
            {
                Logger.logMessage("error registering ipc channel", Logger.LogFile.REMOTING);
                Logger.logException(ex, Logger.LogFile.REMOTING);
            }
            
            try
            {
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject), remoteObjectType.Name, WellKnownObjectMode.Singleton);
            }
            catch (Exception ex)
            {
                Logger.logMessage("error registering well known type", Logger.LogFile.REMOTING);
                Logger.logException(ex, Logger.LogFile.REMOTING);
            }
            // Up to three tries, waiting 100, 200, then 300 ms before each.
            for (int i = 0; i < 3; i++)
            {
                System.Threading.Thread.Sleep(100 * i + 100);
                try
                {
                    // GetObject only builds a proxy; the first call through it creates the
                    // singleton on the server.
                    remoteObject = (RemoteObject)Activator.GetObject(typeof(RemoteObject), "ipc://RalraRexServerChannel/" + remoteObjectType.Name);
                }
                catch (Exception ex)
                {
                    Logger.logMessage("error activating server-side object instance: occurance=" + i, Logger.LogFile.REMOTING);
                    Logger.logException(ex, Logger.LogFile.REMOTING);
                }
                try
                {
                    // If GetObject failed, remoteObject is null and this throws, so either failure
                    // leads to another try. Until this succeeds, Ping reports not ready.
                    remoteObject.remotedObject = (RemotedObject)Activator.CreateInstance(remoteObjectType);
                }
                catch (Exception ex)
                {
                    Logger.logMessage("error instantiating server-side object instance: occurance=" + i, Logger.LogFile.REMOTING);
                    Logger.logException(ex, Logger.LogFile.REMOTING);
                    continue;
                }
                // After a third failed try the loop ends with remotedObject unset.
                break;
            }
        }

        /// <summary>
        /// Errors are swallowed, so this never throws, even when called twice or after registration
        /// failed.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // remoteObject is a proxy, which RemotingServices.Disconnect refuses: stop the channel.
                ChannelServices.UnregisterChannel(channel);
            }
            catch (Exception)
            {
            }
        }
    }
}
