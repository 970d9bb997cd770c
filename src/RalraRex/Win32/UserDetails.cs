using System;

#if SHELL_EXT
using System.Management;

#endif
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using MellaTix.Utilities;
namespace RalraRex.Win32
{
    [ComVisibleAttribute(false)]
    public class UserDetails
    {
        public static string getUsersName()
        {            
                return getUsersNameFromWMI(Environment.UserDomainName, Environment.UserName);                            
        }

        private static string getUsersNameFromWMI(string domain, string name)
        {
            string userName = "User";

            try
            {
                String wmiNode = String.Format("win32_useraccount.domain='{0}',name='{1}'", escapeWmiValue(domain), escapeWmiValue(name));

                using (System.Management.ManagementObject mo = new System.Management.ManagementObject(wmiNode))
                {
                 
                    try
                    {
                        mo.Get();
                        userName = mo["FullName"].ToString();
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.CORE);
            }
            return userName;
        }

        private static string escapeWmiValue(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    }
}
