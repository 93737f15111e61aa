/*
 * Converts nullable DateTimes to and from whole seconds since the Unix epoch; null maps to null in
 * both directions.
 */
using System;


namespace EvveVex.SmartDeployment.Engine.Common.Persistence {
  class PersistentDateTime {
    #region Public Methods
    public static string ToString(DateTime? dateTime) {
      if (!dateTime.HasValue) {
        return null;
      }

      // Math.Round rounds halves to even, so 90.5 seconds is stored as 90. Kind is ignored, and
      // restored values have Unspecified kind.
      return ((long)Math.Round((dateTime.Value - epoch).TotalSeconds)).ToString();
    }

    public static DateTime? FromString(string s) {
      if (string.IsNullOrEmpty(s)) {
        return null;
      }

      return epoch + TimeSpan.FromSeconds(long.Parse(s));
    }
    #endregion

    private static readonly DateTime epoch = new DateTime(1970, 1, 1);
  }
}
