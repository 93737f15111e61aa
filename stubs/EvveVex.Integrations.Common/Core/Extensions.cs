// Stand-in for the extension methods of EvveVex.Integrations.Common.Core (maker's shared library).
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace EvveVex.Integrations.Common.Core
{
    /// <summary>
    /// Extension methods for strings, secure strings, enums and URIs.
    /// </summary>
    public static class Extensions
    {
        #region :: Secure strings ::

        /// <summary>
        /// Copies a plain string into a read-only secure string.
        /// </summary>
        /// <param name="value">The plain string; null gives an empty secure string.</param>
        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            if (value != null)
            {
                foreach (var c in value)
                    secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Reads the plain text of a secure string.
        /// </summary>
        /// <param name="value">The secure string; null gives null.</param>
        public static string ToUnsecureString(this SecureString value)
        {
            if (value == null)
                return null;

            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        #endregion

        #region :: Enum descriptions ::

        /// <summary>
        /// Returns the text of the <see cref="DescriptionAttribute"/> of an enum value, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? name : attribute.Description;
        }

        /// <summary>
        /// Returns the enum value whose description (or name) is the given text, ignoring case.
        /// </summary>
        /// <exception cref="ArgumentException">No value of <typeparamref name="TEnum"/> has that description.</exception>
        public static TEnum GetValueByDescription<TEnum>(this string description) where TEnum : struct, Enum
        {
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                if (string.Equals(((Enum)(object)value).GetDescription(), description, StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                if (string.Equals(value.ToString(), description, StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            throw new ArgumentException(string.Format("'{0}' is not a description of {1}.", description, typeof(TEnum).Name), "description");
        }

        #endregion

        #region :: URIs ::

        /// <summary>
        /// Turns a local path (C:\dir\file) into the administrative share of a server (\\server\C$\dir\file).
        /// A UNC path is returned as it is.
        /// </summary>
        /// <param name="uri">A file URI.</param>
        /// <param name="server">The server that holds the path.</param>
        public static Uri ToAdminShare(this Uri uri, string server)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (uri.IsUnc || string.IsNullOrEmpty(server))
                return uri;

            var path = uri.LocalPath;
            if (path.Length < 2 || path[1] != ':')
                throw new ArgumentException(string.Format("'{0}' is not a local path with a drive letter.", path), "uri");

            return new Uri(string.Format(@"\\{0}\{1}${2}", server, path[0], path.Substring(2)));
        }

        #endregion
    }
}
