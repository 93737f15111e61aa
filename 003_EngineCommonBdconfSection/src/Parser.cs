/*
 * Defines the separator characters of the line-based storage format and the low-level helpers that
 * read and write it. A stored container is a run of lines made of pipe-separated parts. Leading
 * tabs give the nesting depth, a line starting with '@' marks a new entry and a ';' line is a
 * comment. A line starting with '.', or an empty or missing line, ends the container. Writers add
 * a separator only when the buffer does not already end in a tab or newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Common {
  public static class Parser {
    #region Public Fields
    public const string Comment = ";";
    public const string Dot = ".";
    public const string At = "@";
    public const char Tab = '\t';
    public const char Pipe = '|';
    public const string Question = "?";
    public const char Equal = '=';
    public const char And = '&';
    public const char NumberSign = '#';
    public const char NewLine = '\n';
    #endregion

    #region String Extensions
    /// <summary>
    /// Rejects rather than removes: the first forbidden string found (case-insensitive) throws
    /// ArgumentException. Whitespace-only ones such as "\n" and "\r" pass the check and are
    /// stripped instead, so "a\nb" becomes "ab" while "a|b" throws. With useRemove false, s is
    /// returned untouched.
    /// </summary>
    public static string Remove(this string s, string[] removeStrings, bool useRemove = true) {
      if (useRemove) {
        string s2 = removeStrings.FirstOrDefault(r => s.IndexOf(r, StringComparison.InvariantCultureIgnoreCase) >= 0);
        if (!string.IsNullOrWhiteSpace(s2)) {
          throw new ArgumentException(string.Format(Properties.Resources.SpecialCharacterException, s2));
        }
      }

      if (useRemove) {
        return removeStrings.Aggregate(s, (c1, c2) => c1.Replace(c2, string.Empty));
      } else {
        return s;
      }
    }

    public static string Remove(this string s, string removeString) {
      return s.Replace(removeString, string.Empty);
    }
    #endregion

    public static bool IsCommented(string line) {
      return line.Trim().StartsWith(Comment);
    }

    public static List<string> GetParts(string line) {
      return getParts(line, Pipe);
    }

    public static List<string> GetLines(string line) {
      // Splits on Environment.NewLine, which is what StoreEnd and AppendLine write; empty segments
      // are kept.
      return line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
    }

    public static string JoinLines(IEnumerable<string> lines) {
      return string.Join(Environment.NewLine, lines);
    }

    internal static List<string> getParts(string line, char delimiter) {
      // Each part is trimmed, so spaces around separators are dropped; an empty line yields one
      // empty part.
      return new List<string>(line.Split(delimiter).Select(s => s.Trim()));
    }

    public static bool IsEnd(string line) {
      // A null line, which StringReader.ReadLine returns at end of input, also counts as the end.
      return string.IsNullOrEmpty(line) || line.StartsWith(Dot);
    }

    public static int GetDepth(string line) {
      // Determine indent level from all tabs before the first text.
      return line.TakeWhile(c => c == Tab).Count();
    }

    public static bool IsNewEntry(string line) {
      return line.StartsWith(At);
    }

    public static void StoreEnd(StringBuilder storage) {
      // Example: a buffer holding "a=1|b=2" becomes "a=1|b=2", a newline, "." and a newline. A
      // buffer already ending in a newline gets only the "." line.
      addDelimiter(storage, Environment.NewLine);
      storage.AppendLine(Dot);
    }

    public static void StorePipe(StringBuilder storage) {
      addDelimiter(storage, Pipe.ToString());
    }

    private static void addDelimiter(StringBuilder storage, string delimiter) {
      string s = storage.ToString();
      // An empty buffer, or one ending in a tab or newline, gets no delimiter, so nothing precedes
      // the first part of a line.
      if (s.Length >= 1) // Needed to prevent crash when storing empty string array etc.
        if (s[s.Length - 1] != Tab && s[s.Length - 1] != NewLine) {
          storage.Append(delimiter);
        }
    }
  }
}
