/*
 * Adds encrypted string fields to the storable format. Values are encrypted with Windows DPAPI in
 * the current-user scope and Base64-encoded, with '=' padding swapped for '#'. They are then
 * written through the normal masked StoreString path, and restoring undoes each step in reverse.
 * Because of that scope, a value stored by one Windows user cannot be restored by another.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Common {
  public abstract class SecureStorableObject : StorableObject {
    #region Public Methods
    public void SecureStoreString(StringBuilder storage, string name, string s) {
      // If there is nothing to store, just move by.
      if(string.IsNullOrWhiteSpace(s)) {
        return;
      }
      StoreString(storage, name, Protect(s));
    }

    public string SecureRestoreString(string value) {
      // Blank input is returned unchanged without any decryption attempt.
      if(!string.IsNullOrWhiteSpace(value)) {
        return Unprotect(RestoreString(value));
      }

      return value;
    }
    #endregion

    #region Private Methods
    protected virtual string Protect(string value) {
      byte[] unprotectedBytes = Encoding.UTF8.GetBytes(value);
      byte[] encryptedBytes = ProtectedData.Protect(unprotectedBytes, null, DataProtectionScope.CurrentUser);
      // Replaced padding character "=" with a bit more easily identifiable character - "#".
      return Convert.ToBase64String(encryptedBytes).Replace('=', '#');
    }

    protected virtual string Unprotect(string value) {
      byte[] encryptedBytes = Convert.FromBase64String(value.Replace('#', '='));
      byte[] unprotectedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
      return Encoding.UTF8.GetString(unprotectedBytes);
    }
    #endregion
  }
}
