/*
 * Lists the supported language packs, each with a culture tag, a display name and the local
 * administrator account name in that language, and answers questions about the local machine. The
 * machine answers are its fully qualified name, whether the current Windows user is in the
 * domain's Domain Admins group, and whether a host answers a ping. SupportedPacks is one static,
 * settable list shared by the whole process. The Machine members read live network and directory
 * state on every call and keep nothing between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace EvveVex.SmartDeployment.Engine.Common.Helpers {
  public class LanguagePack {
    public static List<LanguagePack> SupportedPacks { get; set; } = new List<LanguagePack> {
      new LanguagePack("zh-CN", "Chinese (Simplified, China)"),
      new LanguagePack("en-US", "English (United States)"),
      new LanguagePack("fr-FR", "French (France)", "Administrateur"),
      new LanguagePack("de-DE", "German (Germany)"),
      new LanguagePack("it-IT", "Italian (Italy)"),
      new LanguagePack("ja-JP", "Japanese (Japan)"),
      new LanguagePack("es-ES", "Spanish (Spain)", "Administrador"),
    };
    /// <summary>
    /// Packs created without an account name use "Administrator".
    /// </summary>
    public LanguagePack(string tag, string desc, string accName = "Administrator") {
      LanguageTag = tag;
      Description = desc;
      AdminAccountName = accName;
    }
    public string LanguageTag { get; set; }
    public string Description { get; set; }
    public string AdminAccountName { get; set; }
  }

  public static class Machine {
    public static string FQDN {
      get {
        // Example: host "srv01" on domain "corp.local" gives "srv01.corp.local". A host name that
        // already contains the domain is returned alone. With no domain, the empty string is
        // contained in every name, so the bare host name is returned.
        string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        string hostName = Dns.GetHostName();

        string fqdn = "";

        // If the domain portion of the FQDN is included in the Hostname, don't duplicate it.
        if (!hostName.Contains(domainName)) {
          fqdn = hostName + "." + domainName;
        } else {
          fqdn = hostName;
        }

        return fqdn;
      }
    }

    public static bool IsDomainAdmin {
      get {
        // If we're not on a domain, return false.
        string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        if (string.IsNullOrWhiteSpace(domainName)) {
          return false;
        }

        // We're on a domain at this point, so continue.
        var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
        using (WindowsIdentity id = WindowsIdentity.GetCurrent()) {
          var principal = new WindowsPrincipal(id);

          using (DirectoryEntry entry = domain.GetDirectoryEntry()) {
            byte[] sid = (byte[])entry.Properties["objectSid"].Value;
            return principal.IsInRole(new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, new SecurityIdentifier(sid, 0)));
          }
        }
      }
    }

    /// <summary>
    /// Sends a ping to the given host.
    /// </summary>
    public static bool CanPing(string hostName) {
      using (Ping ping = new Ping()) {
        try {
          // Send uses its default timeout. Any status other than Success, or a PingException,
          // yields false; other exceptions propagate.
          PingReply pingReply = ping.Send(hostName);

          if (pingReply.Status == IPStatus.Success) {
            return true;
          }
        } catch (PingException) {
          // We're offline or having network issue
        }
      }

      return false;
    }
  }
}
