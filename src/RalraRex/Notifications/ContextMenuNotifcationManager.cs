using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata;
using System.Security.Permissions;
using System.Threading;
using RalraRex.InterApp.Remoting.RemotedObjects;
using RalraRex.Utilities;
using RalraRex.Notifications;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using RalraRex.InterApp.Remoting.ClientServer;
using MellaTix.Threading;
using RalraRex.Database;
using LogicNP.EZShellExtensions;


namespace RalraRex.Notifications
{
	/// <summary>
	/// This class provides thread based notifcations in the C# context menu
	/// it should be run in the context of a C# client server
	/// </summary>
    [ComVisible(false)]
    public static class ContextMenuNotifcationManager
	{
		/// <summary>
		/// Represents a data object to be used by the notification thread
		/// </summary>
		class inObj
		{
			public Image icon;
			public string title;
			public string message;
			public string linkTarget;
			public bool sticky;
			public int stickyOffset;
		}

		/// <summary>
		/// Creates a thread that displays a notification as next as possible to 
		/// the right corner of the screen
		/// </summary>
		/// <param name="icon">The icon shown to the left of the text</param>
		/// <param name="title">The title of the notification</param>
		/// <param name="message">The notification body</param>
		/// <param name="linkTarget">Makes the text appear as a link that is consistent with the rest of
		/// the theme.</param>
		public static void showNotification(Image icon, string title, string message, string linkTarget, bool sticky)
		{
            // Adds each open sticky notification's height plus a 20 pixel gap. For example, two 80
            // pixel sticky ones give 200, which is passed to the new notification as its offset.
            int stickyTotal = 0;
            MessageHelper messageClient = new MessageHelper();
            List<IntPtr> hiHandles = new List<IntPtr>();
            for (int x = 0; x < Application.OpenForms.Count; x++)
            {
                Form f;
                // Notifications close on other threads, so OpenForms can shrink during this loop.
                // A failed index read just skips that slot.
                try
                {
                    f = Application.OpenForms[x];
                }
                catch (Exception) { continue; }
                if (f is ContextNotification)
                {
                    ContextNotification cn = (ContextNotification)f;
                    if (cn.sticky)
                    {
                        stickyTotal += cn.Height + 20;
                        hiHandles.Add(cn.getHandle());
                    }
                    else
                    {
                        IntPtr hi = (f as ContextNotification).getHandle();
                        // Keeps any window from receiving "MoveUp" more than once per call.
                        if (!hiHandles.Contains(hi))
                        {
                            messageClient.sendWindowsStringMessage((int)hi, 0, "MoveUp");
                            hiHandles.Add(hi);
                        }
                    }
                }
            }
			//create an in object
			inObj i = new inObj
			{
				icon = icon,
				title = title,
				message = message,
				linkTarget = linkTarget,
				sticky = sticky,
				stickyOffset = stickyTotal
			};
			
			//start the notification thread
			try
            {
                // Each notification gets its own thread because ShowDialog blocks until the window
                // closes. A background thread does not keep the process alive. If the thread fails
                // to start, no notification appears.
                new Thread(new ParameterizedThreadStart(threadNotification)) { IsBackground = true }.Start(i);
            }
            catch (Exception){}
		}
		
        /// <summary>
        /// The thread notification spins up a context notification client
        /// </summary>
        /// <param name="o"></param>
		static void threadNotification(object o)
		{
            try
            {
                //retrieve our props
                inObj options = (inObj)o;

                // The icon is cloned so the new window does not share the caller's Image across
                // threads. A null icon throws here and nothing is shown. The window and the clone
                // are disposed once it closes.
                using (Image icon = (Image)options.icon.Clone())
                using (ContextNotification cn = new ContextNotification(icon, options.title, options.message,
                    options.linkTarget, options.sticky, options.stickyOffset))
                {
                    // Blocks this thread until the notification closes.
                    cn.ShowDialog(null);
                }
            }
            catch (Exception)
            {
            }
		}
	}
}
