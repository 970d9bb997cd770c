using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Collections.Generic;
using RalraRex;
using RalraRex.Utilities;

namespace RalraRex.InterApp.Remoting
{
    #region Public Class IPCClient
    [ComVisible(false)]
    public partial class IPCClient
    {
        #region Private Members
        private static Boolean lifeTimeIsSet;
        private Boolean connected;
        public volatile Boolean abort;
        private Thread connectionCheckThread;
        private IpcChannel channel;
        public RemoteObject remoteObject;
        public event EventHandler Connected;
        private Type remoteObjectType;
        private String currentChannelName;
        #endregion Private Members

        #region Constructor
        public IPCClient(Type remoteObjectType)
        {
            this.remoteObjectType = remoteObjectType;
            if (!IPCClient.lifeTimeIsSet)
            {
                System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseTime = TimeSpan.FromDays(9999);
                IPCClient.lifeTimeIsSet = true;
            }
            this.connected = false;
        }
        #endregion Constructor

        #region beginConnect
        public void beginConnect()
        {
            connectAsync();
        }
        #endregion beginConnect

        #region connectAsync
        private void connectAsync()
        {
            Boolean success = false;
            int retries = 0;
            while (!success && retries < 10)
            {
                retries++;
                try
                {
                    connectionCheckThread = new Thread(checkConnection);
                    connectionCheckThread.IsBackground = true;
                    connectionCheckThread.Priority = ThreadPriority.Lowest;
                    connectionCheckThread.Start();
                    success = true;
                }
                catch (Exception) { Logger.logMessage("connect thread start attempt " + retries + " failed", RalraRex.Utilities.Logger.LogFile.REMOTING); }
            }
        }
        #endregion connectAsync

        #region checkConnection
        private void checkConnection()
        {
            while (!abort)
            {
                if (!this.tryPing())
                {
                    this.connect();
                }
                if (this.abort)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }
        #endregion checkConnection

        #region connect
        private void initClientChannel()
        {
            IDictionary properties = new Hashtable();
            properties.Add("typeFilterLevel", "Full");
            currentChannelName = Guid.NewGuid().ToString().Replace("-", String.Empty).Substring(0, 16);
            properties["name"] = currentChannelName;
            properties["portName"] = currentChannelName;
            properties["exclusiveAddressUse"] = false;
            properties["secure"] = false;
            properties["strictBinding"] = false;
            properties["authorizedGroup"] = CyteRix.Win32.SIDConvert.getGlobalizedEveryoneGroup();
            properties["tokenImpersonationLevel"] = TokenImpersonationLevel.Delegation;
            // The formatter takes only its own keys (Mono rejects the channel's, e.g. portName).
            BinaryClientFormatterSinkProvider clientFormatter = new BinaryClientFormatterSinkProvider(new Hashtable(), null);
            BinaryServerFormatterSinkProvider serverFormatter = new BinaryServerFormatterSinkProvider();
            serverFormatter.TypeFilterLevel = TypeFilterLevel.Full;

            try
            {
                channel = new IpcChannel(properties, clientFormatter, serverFormatter);
                // Set through reflection: Mono's IpcChannel has no IsSecured, which fails the whole method at JIT time.
                channel.GetType().GetProperty("IsSecured")?.SetValue(channel, true);
                ChannelServices.RegisterChannel(channel, false);
            }
            catch (Exception) { }
           
        }
        private void connect()
        {
            if (String.IsNullOrEmpty(currentChannelName) || ChannelServices.GetChannel(currentChannelName) == null)
            {
                initClientChannel();
            }
            try
            {
                RemotingConfiguration.RegisterWellKnownClientType(typeof(RemoteObject), "ipc://RalraRexServerChannel/" + this.remoteObjectType.Name.ToString());
            }
            catch (Exception) { }
            
             remoteObject = (RemoteObject) Activator.GetObject(typeof(RemoteObject), "ipc://RalraRexServerChannel/" + this.remoteObjectType.Name.ToString());
        }
        #endregion connect

        #region OnConnected
        protected virtual void OnConnected()
        {
            try
            {
                if (Connected != null)
                {
                    Connected(this, new EventArgs());
                }
            }
            catch (Exception) { }
        }
        #endregion OnConnected

        #region tryPing
        private Boolean tryPing()
        {
            try
            {
                Boolean state = remoteObject.Ping();
                if (state)
                {
                    if (!connected)
                    {
                        this.OnConnected();
                    }
                    this.connected = true;
                    return true;
                }
            }
            catch (Exception)
            {
                this.connected = false;
                return false;
            }
            this.connected = false;
            return false;
        }
        #endregion tryPing

        #region public StopPolling
        public void StopPolling()
        {
            abort = true;
        }
        #endregion public StopPolling
    }
    #endregion Public Class IPCClient
}
