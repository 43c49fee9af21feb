/*
 * Tests a user name and password by calling the Windows LogonUser function and closing any token
 * it returns. The result only says whether that call succeeded. After a failure, GetLastWin32Error
 * reports the reason and must be called right after CanLogon on the same thread.
 */
using System;
using System.Runtime.InteropServices;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class ServiceLogonCheckHelper : IServiceLogonCheckHelper
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        public bool CanLogon(string fullName, string password)
        {
            IntPtr handle = IntPtr.Zero;

            string username;
            string domain;

            if (fullName.Contains("\\"))
            {
                username = fullName.Split('\\')[1];
                domain = fullName.Split('\\')[0];
            }
            else
            {
                username = fullName;
                domain = "";
            }
            const int LOGON32_PROVIDER_DEFAULT = 0;
            const int LOGON32_LOGON_NEW_CREDENTIALS = 5;

            // Call LogonUser to obtain a handle to an access token.

            bool returnValue = LogonUser(username, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref handle);
            // The token is only needed to confirm success, so it is closed immediately.
            if (returnValue)
                CloseHandle(handle);

            return returnValue;
        }

        public int GetLastWin32Error()
        {
            // Reads the error code saved by the last P/Invoke on this thread that was declared
            // with SetLastError, as both imports are.
            return Marshal.GetLastWin32Error();
        }
    }
}
