/*
 * Reads boolean flags from Wizard-flags.xml, resolved against the current directory and reloaded
 * on every call. The first child of the root element whose name matches the key, ignoring case,
 * supplies the value. A missing or unreadable file, or an absent key, yields the caller's default,
 * while a match with non-boolean text yields false. StrictNetworkValidation defaults to true.
 */
using System;
using System.Xml;

namespace EvveVex.SmartDeployment.Engine.Common {
  public static class WizardFlags {
    private static readonly string fileName = "Wizard-flags.xml";

    #region Public Methods
    public static bool GetProperty(string key, bool defaultValue) {
      try {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(fileName);

        foreach (XmlNode child in xmlDoc.DocumentElement.ChildNodes) {
          if (string.Equals(child.Name, key, StringComparison.OrdinalIgnoreCase)) {
            var textValue = child.InnerText;
            bool result = false;
            if (Boolean.TryParse(textValue, out result)) {
              return result;
            } else {
              return false;
            }
          }
        }
      } catch {
        return defaultValue;
      }

      return defaultValue;
    }

    public static bool StrictNetworkValidationEnabled() {
      return GetProperty("StrictNetworkValidation", true);
    }
    #endregion 
  }
}
