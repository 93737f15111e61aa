using System;
using System.Collections.Generic;
using System.Globalization;

namespace ProxmoxVE
{
    /// <summary>
    /// One item of a reply: its fields by name, read as text, flag or nested item.
    /// </summary>
    public class DynamicDictionary : Dictionary<string, object>
    {
        public DynamicDictionary()
        {
        }

        public DynamicDictionary(IDictionary<string, object> values) : base(values)
        {
        }

        public bool HasProperty(string name)
        {
            return ContainsKey(name);
        }

        /// <summary>
        /// The field as text, or null when the item has no such field.
        /// </summary>
        public string GetString(string name)
        {
            object value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The field as a flag: Proxmox VE sends flags as 1/0; true/false are read too. A missing field is false.
        /// </summary>
        public bool GetBoolean(string name)
        {
            object value;
            if (!TryGetValue(name, out value) || value == null)
                return false;

            if (value is bool flag)
                return flag;

            if (value is long number)
                return number != 0;

            string text = value.ToString().Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The field as a nested item, or null when it is missing or not an object.
        /// </summary>
        public DynamicDictionary GetDictionary(string name)
        {
            object value;
            if (TryGetValue(name, out value) && value is IDictionary<string, object> dictionary)
                return new DynamicDictionary(dictionary);

            return null;
        }
    }
}
