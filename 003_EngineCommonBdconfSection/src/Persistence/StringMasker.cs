/*
 * Escapes chosen characters as their Unicode code point in decimal between percent signs, so '|'
 * becomes "%124%", and undoes it. '%' itself is always escaped first, so a literal percent in the
 * input cannot be taken for the start of an escape when unmasking.
 */
using System.Text;
using System;
using System.Linq;
using System.Globalization;

namespace EvveVex.SmartDeployment.Engine.Common.Persistence {
  public static class StringMasker {
    public const char Percent = '%';

    #region Private Methods
    private static int GetCharCode(char character) {
      // Reads the UTF-32 little-endian bytes of the character as an int, which is its code point;
      // for example, '|' gives 124.
      return BitConverter.ToInt32(
        new UTF32Encoding()
        .GetBytes(character.ToString(CultureInfo.InvariantCulture).ToCharArray()), 0);
    }

    #region MaskedChar
    private static string GetMaskedChar(char character) =>
      Percent + GetCharCode(character).ToString(CultureInfo.InvariantCulture) + Percent;
    #endregion

    #region CharByCode
    private static string GetCharByCode(string code) => char.ConvertFromUtf32(int.Parse(code));
    #endregion
    #endregion

    #region Public Methods
    #region Coding
    public static string MaskString(string sourceString, char[] charsToMask) {
      if(string.IsNullOrWhiteSpace(sourceString)) {
        // Null and whitespace-only input is returned as is, so null stays null.
        return sourceString;
      }

      StringBuilder resultString = new StringBuilder(sourceString);
      // Percent goes first, because masking it later would re-escape the '%' signs of earlier
      // escapes. Example: "a|%" becomes "a|%37%", then "a%124%%37%".
      resultString.Replace(Percent.ToString(CultureInfo.InvariantCulture), GetMaskedChar(Percent));
      foreach(char maskString in charsToMask.Where(maskString => maskString != Percent)) {
        resultString.Replace(maskString.ToString(CultureInfo.InvariantCulture), GetMaskedChar(maskString));
      }

      return resultString.ToString();
    }

    public static string UnMaskString(string s) {
      StringBuilder result = new StringBuilder();

      bool foundPercent = false;
      int foundPercentPosition = -1;

      // Text between a pair of '%' is parsed as a decimal code point, so "a%124%b" gives "a|b".
      // Text after an unpaired final '%' is dropped, and an empty or non-numeric code makes
      // int.Parse throw FormatException.
      for(int i = 0; i < s.Length; i++) {
        if(s[i] == Percent) {
          if(foundPercent) {
            result.Append(GetCharByCode(s.Substring(foundPercentPosition + 1, i - foundPercentPosition - 1)));
            foundPercent = false;
          } else {
            foundPercentPosition = i;
            foundPercent = true;
          }
        } else {
          if(!foundPercent) {
            result.Append(s[i]);
          }
        }
      }

      return result.ToString();
    }
    #endregion
    #endregion
  }
}
