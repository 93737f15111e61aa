/*
 * Writes an object's fields onto one pipe-separated line of name=value pairs and bare tags, and
 * reads them back. Subclasses override Store to append fields through the static Store helpers,
 * and override Restore and RestoreTag to claim parts while restore walks the line. Strings are
 * percent-masked so separator characters cannot break the line, and the "Inner" variants also
 * Base64-encode the value. Arrays join their elements with '?', and nested objects are wrapped in
 * braces with their pipes turned into '&'. A pipe is written only when the buffer does not already
 * end in a tab or newline, so the first field of a line has no leading separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Common {
  public abstract class StorableItem {
    #region StorableItem Virtual Methods
    public virtual void Store(StringBuilder storage) {
    }

    /// <summary>
    /// Overrides return true when they recognise the name and have taken the value. restore then
    /// removes that part, so parts no override claims stay in the caller's list.
    /// </summary>
    public virtual bool Restore(string name, string value) {
      return false;
    }

    /// <summary>
    /// The index i counts every part visited, pairs and tags alike, so it is the part's position in
    /// the list before any removal.
    /// </summary>
    public virtual bool RestoreTag(int i, string value) {
      return false;
    }
    #endregion

    #region StorableItem Restore Methods
    /// <summary>
    /// Mutates the list it is given. Example: for ["a=1", "flag", "b=2"] where only Restore("a")
    /// returns true, RestoreTag is called with index 1 and the list ends as ["flag", "b=2"].
    /// </summary>
    internal void restore(List<string> parts) {
      int index = 0;
      int currentPart = 0;
      while(currentPart < parts.Count) {
        string part = parts[currentPart];

        // Split name/value pair into name and value.
        int split = part.IndexOf(Parser.Equal);
        // Splits at the first '=', so "k=a=b" gives name "k" and value "a=b".
        if (split >= 0) {
          string name = part.Substring(0, split);
          string value = part.Substring(split + 1, part.Length - split - 1);
          if (Restore(name, value)) {
            // Remove this value as it's been parsed. Don't increment currentPart as all entries just shuffled along.
            parts.RemoveAt(currentPart);
          } else {
            currentPart++;
          }
        } else {
          // No value - consider a tag
          if (RestoreTag(index, part)) {
            // Remove this value as it's been parsed. Don't increment currentPart as all entries just shuffled along.            
            parts.RemoveAt(currentPart);
          } else {
            currentPart++;
          }
        }

        index++;
      }
    }

    public static T RestoreValue<T>(string value) where T : struct {
      // No format provider is passed, so parsing follows the current culture, as val.ToString() in
      // StoreValue does.
      return (T)((IConvertible)value).ToType(typeof(T), null);
    }

    public static T RestoreEnum<T>(string value) {
      // Enum.Parse is case-sensitive here and throws ArgumentException for names that are not
      // members; numeric strings are also accepted.
      return (T)Enum.Parse(typeof(T), value);
    }
    #endregion

    ////////////////////////////////////////////////////////////////////////////

    #region StorableItem Store Methods
    #region Private Methods
    private static void storeStringInternal(StringBuilder storage, string name, string s, bool useSpecialCharacters = true) {
      // With useSpecialCharacters true, Parser.Remove throws ArgumentException if the name or
      // value contains a pipe or '=', and strips '\n' and '\r'. With false, both are appended
      // unchecked.
      Parser.StorePipe(storage);
      storage.Append(name.Remove(storeStringSpecialCharacters, useSpecialCharacters));
      storage.Append(Parser.Equal);
      storage.Append(s.Remove(storeStringSpecialCharacters, useSpecialCharacters));
    }
    #endregion

    /// <summary>
    /// Characters that StoreString and the array helpers percent-encode before writing; this is a
    /// wider set than the separators the line format rejects.
    /// </summary>
    public static readonly char[] SpecialChars = { '|', '=', '@', '\n', '\r', '?', '&', '.', ';', '{', '}', '\t' };
    private static readonly string[] storeStringSpecialCharacters = { Parser.Pipe.ToString(), Parser.Equal.ToString(), Parser.NewLine.ToString(), "\r" };

    #region Public Methods
    public static void StoreString(StringBuilder storage, string name, string s) {
      if (!string.IsNullOrEmpty(s)) {
        // Null or empty values write nothing, so on restore the field keeps whatever value the
        // object already had.
        storeStringInternal(storage, name, Persistence.StringMasker.MaskString(s, SpecialChars));
      }
    }

    public static string RestoreString(string value) {
      return Persistence.StringMasker.UnMaskString(value);
    }

    /// <summary>
    /// Stores the UTF-8 Base64 of data. Base64 with '#' padding contains none of SpecialChars, so
    /// masking leaves it unchanged; for example, "hi" is written as "aGk#".
    /// </summary>
    public static void StoreInnerString(StringBuilder storage, string name, string data) {
      if(null == storage) throw new ArgumentNullException(nameof(storage));
      if(string.IsNullOrWhiteSpace(name)) throw new ArgumentException(null, nameof(name));

      if(string.IsNullOrEmpty(data)) {
        return;
      }

      StoreString(storage, name, ToSafeBase64String(data));
    }

    public static string RestoreInnerString(string value) {
      if(string.IsNullOrEmpty(value)) {
        return string.Empty;
      }
      return FromSafeBase64String(RestoreString(value));
    }

    public static void StoreTag(StringBuilder storage, string tag) {
      Parser.StorePipe(storage);
      // Tags are not masked: a pipe or '=' in a tag throws, and newlines are stripped.
      storage.Append(tag.Remove(storeStringSpecialCharacters));
    }

    public static void StoreValue<T>(StringBuilder storage, string name, T val) where T : struct {
      // Default values such as 0, false or an enum's zero member write nothing, so readers must
      // treat a missing field as the default.
      if (!val.Equals(default(T))) {
        storeStringInternal(storage, name, val.ToString());
      }
    }

    public static void StoreEnd(StringBuilder storage) {
      Parser.StoreEnd(storage);
    }
    #endregion

    #region Private Methods
    private static string getStringFromStringArray(string[] array) {
      // '?' separates the elements, so any element containing one throws. Null elements become
      // empty strings.
      if (array.Any(s => s != null && s.Contains(Parser.Question))) {
        throw new ArgumentException(string.Format(Properties.Resources.SpecialCharacterException, Parser.Question));
      }

      var arrayWithQuestionRemoved = array.Select(s => s == null ? string.Empty : s.Remove(Parser.Question));

      return string.Join(Parser.Question, arrayWithQuestionRemoved);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Example: ["a|b", null] is masked to "a%124%b" and null, then joined as "a%124%b?". A null or
    /// empty array writes nothing.
    /// </summary>
    public static void StoreStringArray(StringBuilder storage, string name, string[] array) {
      if (null == array || array.Length == 0) {
        return;
      }

      string[] maskedArray = (from item in array
                              select Persistence.StringMasker.MaskString(item, SpecialChars)).ToArray();

      storeStringInternal(storage, name, getStringFromStringArray(maskedArray));
    }

    public static string[] RestoreStringArray(string value) {
      // Empty entries are kept, so an element stored as an empty slot comes back as an empty
      // string, not null.
      string[] split = value.Split(new string[] { Parser.Question }, StringSplitOptions.None);
      return split.Select(Persistence.StringMasker.UnMaskString).ToArray();
    }

    public static void StoreInnerStringArray(StringBuilder storage, string name, string[] array) {
      if(null == storage) throw new ArgumentNullException("storage");
      if(string.IsNullOrWhiteSpace(name)) throw new ArgumentException(null, "name");

      // If there is nothing to store, just move on.
      if(null == array || array.Length == 0) {
        return;
      }

      string[] maskedArray = (from i in array
                              select Persistence.StringMasker.MaskString(i, SpecialChars)).ToArray();

      // Masks and joins the elements exactly as StoreStringArray does, then Base64-encodes the
      // joined text like StoreInnerString.
      StoreString(storage, name, ToSafeBase64String(getStringFromStringArray(maskedArray)));
    }

    public static string[] RestoreInnerStringArray(string value) {
      if(string.IsNullOrWhiteSpace(value)) {
        // Blank input gives an empty array rather than one empty element.
        return new string[0];
      }

      return RestoreStringArray(FromSafeBase64String(RestoreString(value)));
    }
    #endregion
    #endregion

    ////////////////////////////////////////////////////////////////////////////

    #region StorableItem Store Methods
    #region Public Methods
    public static void StoreDateTime(StringBuilder storage, string name, DateTime? value) {
      if (!value.HasValue) {
        return;
      }

      // Written as whole seconds from the Unix epoch; a null value writes nothing.
      storeStringInternal(storage, name, Persistence.PersistentDateTime.ToString(value));
    }

    public static DateTime? RestoreDateTime(string value) {
      return Persistence.PersistentDateTime.FromString(value);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Stores the object into a fresh buffer, turns its pipe separators into '&amp;' and wraps the
    /// result in braces. Example: fields a=1 and b=2 become "{a=1&amp;b=2}". An '&amp;' already
    /// present throws, since it would split the object wrongly on restore.
    /// </summary>
    private static string getStringFromObject(StorableObject obj) {
      StringBuilder builder = new StringBuilder();
      obj.Store(builder);
      string s = builder.ToString();

      if (s.Contains(Parser.And)) {
        throw new ArgumentException(string.Format(Properties.Resources.SpecialCharacterException, Parser.And));
      }

      return '{' + s.Remove(Parser.And.ToString()).Replace(Parser.Pipe, Parser.And) + '}';
    }
    #endregion

    #region Public Methods
    public static void StoreObject(StringBuilder storage, string name, StorableObject obj) {
      // Checks are off because the braced value contains '=' by design.
      storeStringInternal(storage, name, getStringFromObject(obj), false);
    }

    public static T RestoreObject<T>(string value) where T : StorableObject, new() {
      if (string.IsNullOrEmpty(value)) {
        return null;
      }

      // Drops the first and last characters, the braces, then splits the rest on '&' and trims
      // each part. Parts that no override claims are ignored.
      value = value.Substring(1, value.Length - 2); // Remove {} around object.
      T result = new T();
      result.restore(Parser.getParts(value, Parser.And));
      return result;
    }

    public static void StoreInnerObject(StringBuilder storage, string name, StorableObject storableObject) {
      if(null == storage) throw new ArgumentNullException("storage");
      if(string.IsNullOrWhiteSpace(name)) throw new ArgumentException(null, "name");

      // If there is nothing to store, just move on.
      if(null == storableObject) {
        return;
      }

      // Base64 hides the object's '=' and '&', so the value can go through the normal masked
      // StoreString.
      StoreString(storage, name, ToSafeBase64String(getStringFromObject(storableObject)));
    }

    public static T RestoreInnerObject<T>(string value) where T : StorableObject, new() {
      if(string.IsNullOrWhiteSpace(value)) {
        return null;
      }

      return RestoreObject<T>(FromSafeBase64String(RestoreString(value)));
    }

    public static void StoreObjectArray<T>(StringBuilder storage, string name, T[] array) where T : StorableObject {
      if (null == array || array.Length == 0) {
        return;
      }

      string[] arrayAsStrings = (from element in array
                                 select (element == null ? string.Empty : getStringFromObject(element))).ToArray();

      string s = getStringFromStringArray(arrayAsStrings);
      storeStringInternal(storage, name, s, false); // Pretend there are no seperator characters.
    }

    public static T[] RestoreObjectArray<T>(string value) where T : StorableObject, new() {
      string[] split = value.Split(new string[] { Parser.Question }, StringSplitOptions.None);
      return split.Select(RestoreObject<T>).ToArray();
    }

    public static void StoreValArray<T>(StringBuilder storage, string name, T[] array) where T : struct {
      // Unlike StoreValue, default values are kept here so element positions are preserved; an
      // empty array writes nothing.
      StoreStringArray(storage, name, (from element in array select element.ToString()).ToArray());
    }

    public static T[] RestoreValArray<T>(string value) where T : struct {
      string[] split = RestoreStringArray(value);
      // Convert.ChangeType with no provider parses using the current culture.
      return split.Select(element => (T)Convert.ChangeType(element, typeof(T))).ToArray();
    }

    public static void StoreType(StringBuilder storage, string name, Type type) {
      StoreString(storage, name, type.FullName);
    }

    public Type RestoreType(string value) {
      // Type.GetType returns null when the name cannot be resolved. FullName carries no assembly
      // name, so only the calling assembly and mscorlib are searched.
      return Type.GetType(RestoreString(value));
    }
    #endregion
    #endregion

    private static string ToSafeBase64String(string value) {
      // Replaced padding character "=" with a bit more easily identifiable character - "#".
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).Replace('=','#');
    }

    private static string FromSafeBase64String(string value) {
      return Encoding.UTF8.GetString(Convert.FromBase64String(value.Replace('#', '=')));
    }
  }
}
