// Stand-in for EvveVex.Integrations.Common.Authentication (maker's shared library): Windows logon and impersonation.
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace EvveVex.Integrations.Common.Authentication
{
    /// <summary>
    /// A Windows account given as domain, user name and password.
    /// </summary>
    public class DomainCredential
    {
        /// <summary>
        /// Gets or sets the domain ("." for the local machine).
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the user name without domain.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public SecureString Password { get; set; }
    }

    /// <summary>
    /// Extension methods for credentials.
    /// </summary>
    public static class CredentialExtensions
    {
        /// <summary>
        /// Splits a credential written as DOMAIN\user, user@domain or user (with its Domain property) into a domain credential.
        /// </summary>
        public static DomainCredential ToDomainCredential(this NetworkCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            var user = credential.UserName ?? string.Empty;
            var domain = credential.Domain;
            var slash = user.IndexOf('\\');
            var at = user.IndexOf('@');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            else if (at >= 0)
            {
                domain = user.Substring(at + 1);
                user = user.Substring(0, at);
            }

            return new DomainCredential
            {
                Domain = string.IsNullOrEmpty(domain) ? "." : domain,
                UserName = user,
                Password = credential.SecurePassword
            };
        }
    }

    /// <summary>
    /// Runs code under another Windows account.
    /// </summary>
    public static class ImpersonationContext
    {
        private const int Logon32LogonNewCredentials = 9;
        private const int Logon32ProviderWinnt50 = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, IntPtr password, int logonType, int logonProvider, out SafeAccessTokenHandle token);

        /// <summary>
        /// Logs on with the credential and invokes the delegate impersonating that account.
        /// </summary>
        /// <returns>The value the delegate returns.</returns>
        public static object Run(DomainCredential credential, Delegate method, object[] args)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");
            if (method == null)
                throw new ArgumentNullException("method");

            var password = credential.Password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(credential.Password);
            SafeAccessTokenHandle token;
            try
            {
                if (!LogonUser(credential.UserName, credential.Domain, password, Logon32LogonNewCredentials, Logon32ProviderWinnt50, out token))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                if (password != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(password);
            }

            using (token)
            {
                return WindowsIdentity.RunImpersonated(token, () => method.DynamicInvoke(args));
            }
        }
    }
}
