using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using RalraRex.InterApp.Remoting;
using RalraRex.Utilities;

namespace RalraRex.InterApp
{
    /// <summary>
    /// Starts the backup service ("RalraRex.exe --service") when none answers on its IPC channel;
    /// it stands for the Windows service control.
    /// </summary>
    [ComVisible(false)]
    public static class ServiceStarter
    {
        const string PING_CHANNEL = "ralraRexServiceStarter";
        static Process _service;

        /// <summary>
        /// waitUntilRunning: return only once the service answers (at most 30 s), so that a
        /// command sent next reaches it.
        /// </summary>
        public static void startService(bool waitUntilRunning)
        {
            if (serviceAnswers())
            {
                return;
            }
            lock (PING_CHANNEL)
            {
                if (_service == null || _service.HasExited)
                {
                    string exe = Assembly.GetExecutingAssembly().Location;
                    bool mono = Type.GetType("Mono.Runtime") != null;
                    ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--service");
                    info.UseShellExecute = false;
                    info.WorkingDirectory = Path.GetDirectoryName(exe);
                    if (mono)
                    {
                        info.EnvironmentVariables["MONO_IOMAP"] = "all";
                    }
                    Logger.logMessage("starting the backup service", Logger.LogFile.REMOTING);
                    _service = Process.Start(info);
                }
            }
            for (int i = 0; waitUntilRunning && i < 60 && !serviceAnswers(); i++)
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>True when the service's published commands answer a ping.</summary>
        static bool serviceAnswers()
        {
            try
            {
                lock (PING_CHANNEL)
                {
                    if (ChannelServices.GetChannel(PING_CHANNEL) == null)
                    {
                        ChannelServices.RegisterChannel(new IpcClientChannel(PING_CHANNEL, new BinaryClientFormatterSinkProvider()), false);
                    }
                }
                return ((RemoteObject)Activator.GetObject(typeof(RemoteObject), "ipc://RalraRexServerChannel/RemoteCommands")).Ping();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
