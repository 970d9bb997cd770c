/*
 * Stores the path, user name, domain and password for one UNC share, and opens or closes a
 * connection to it through UNCAccessWithCredentials. connect makes one retry when the first
 * net-use call fails. It then proves the share is reachable by listing it. NetworkShareACL is a
 * list of these credentials kept unique by share path. It is saved as JSON wrapped by
 * StringProtect with a salt, and the constructor that takes a protected string reverses that.
 * tryConnectAll and tryDisconnectAll run over every entry and ignore failures.
 */
using System;
using System.IO;
using RalraRex.Utilities;
using Newtonsoft.Json;
using CyteRix.NetworkAccess;
using System.Collections.Generic;
using EvveLio.Utilities;
using System.Threading;

namespace CyteRix.Models
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NetworkShareCredential
    {
        /// <summary>
        /// Replaced on every connect; disconnect works on the latest one, and calling it before any
        /// connect throws on null inside its own catch.
        /// </summary>
        private UNCAccessWithCredentials uncAccessWithCredentials;
        public string sharePath {get; set;}
        public string username { get; set; }
        public string domain { get; set; }
        public string password { get; set; }

        public NetworkShareCredential(string sharePath, string username, string domain, string password)
        {
            this.sharePath = sharePath;
            this.username = username;
            this.domain = domain;
            this.password = password;
        }

        public bool connect()
        {
            // The previous connection object is disposed before a new one replaces it, and errors
            // while disposing are ignored so a reconnect still goes ahead.
            if(uncAccessWithCredentials != null)
            {
                try
                {
                    uncAccessWithCredentials.Dispose();
                }
                catch (Exception) { }
            }
            uncAccessWithCredentials = new UNCAccessWithCredentials();

            bool status = this.uncAccessWithCredentials.NetUseWithCredentials(sharePath, username, domain, password);
            // If the first attempt fails, the code removes the mapping with NetUseDelete, waits 20
            // ms and tries once more; a second failure returns false.
            if (!status)
            {
                uncAccessWithCredentials.NetUseDelete();
                Thread.Sleep(20);
                status = status = uncAccessWithCredentials.NetUseWithCredentials(sharePath, username, domain, password);

                if (!status)
                {
                    return false;
                }
            }

            try
            {
                // A successful net-use call alone does not return true: the share's subdirectories
                // must also be listable, and any exception there gives false.
                Directory.GetDirectories(sharePath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void disconnect()
        {
            try
            {
                this.uncAccessWithCredentials.NetUseDelete();
            }
            catch (Exception) { }
        }
    }


    /// <summary>
    /// List of share credentials where Add keeps at most one entry per path, compared
    /// case-insensitively.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NetworkShareACL:List<NetworkShareCredential>
    {
        public NetworkShareACL()
            : base()
        {
        }

        public NetworkShareACL(string protectedString, string salt):this()
        {
            this.AddRange(fromProtectedString(protectedString,salt));
        }


        /// <summary>
        /// The new modifier hides List.Add, so only calls made through a NetworkShareACL reference
        /// replace duplicates. A null argument throws inside the try, is ignored, and null is
        /// returned.
        /// </summary>
        public new NetworkShareCredential Add(NetworkShareCredential networkShare)
        {
            try
            {
                this.Remove(networkShare.sharePath);
                base.Add(networkShare);
            }
            catch (Exception) { }
            return networkShare;
        }

        public bool ContainsOrSubContains(string sharePath)
        {
            foreach (NetworkShareCredential share in this)
            {
                // Case-sensitive match, unlike Remove. The stored path itself counts, and so does
                // any path below it, including subfolders.
                if (sharePath == share.sharePath || sharePath.StartsWith(share.sharePath.TrimEnd('\\') + "\\"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks from the end so RemoveAt never shifts an index not yet visited, and removes every
        /// entry whose path matches after ToLower.
        /// </summary>
        public new void Remove(string sharePath)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (sharePath.ToLower() == this[i].sharePath.ToLower())
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Any failure while unprotecting or parsing gives an empty list instead of an exception.
        /// </summary>
        public static List<NetworkShareCredential> fromProtectedString(string protectedString, string salt)
        {
            try
            {
                string jsonString = StringProtect.unprotect(protectedString, salt);
                return JsonConvert.DeserializeObject<List<NetworkShareCredential>>(jsonString);
            }
            catch (Exception)
            {
                return new List<NetworkShareCredential>();
            }
        }

        /// <summary>
        /// Serializes the public properties of each entry into a JSON array before protecting it.
        /// The salt must match the one later passed to fromProtectedString. Exceptions pass through
        /// to the caller.
        /// </summary>
        public string protect(string salt)
        {
            try
            {
                string json = JsonConvert.SerializeObject(this);
                return StringProtect.protect(json, salt);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The boolean from each connect is discarded and thrown exceptions are ignored, so one
        /// unreachable share does not stop the others.
        /// </summary>
        public void tryConnectAll()
        {
            foreach (NetworkShareCredential cred in this)
            {
                try
                {
                    cred.connect();
                }
                catch (Exception) { }
            }
        }

        public void tryDisconnectAll()
        {
            foreach (NetworkShareCredential cred in this)
            {
                try
                {
                    cred.disconnect();
                }
                catch (Exception) { }
            }
        }

    }
}
