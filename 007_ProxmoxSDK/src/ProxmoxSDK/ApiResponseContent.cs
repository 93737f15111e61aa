using System.Collections.Generic;

namespace ProxmoxVE
{
    /// <summary>
    /// The content of a reply, <c>{"data": ...}</c>, as a list of items: an object is one item, an array its items,
    /// and a scalar (such as a task UPID) one item that holds it under the key "Value".
    /// </summary>
    public class ApiResponseContent
    {
        public ApiResponseContent(Dictionary<string, object> parsed)
        {
            data = new List<DynamicDictionary>();

            object value = null;
            if (parsed == null || !parsed.TryGetValue("data", out value) || value == null)
                return;

            if (value is List<object> items)
            {
                foreach (var item in items)
                    data.Add(ToItem(item));
            }
            else
            {
                data.Add(ToItem(value));
            }
        }

        public List<DynamicDictionary> data { get; }

        private static DynamicDictionary ToItem(object value)
        {
            if (value is Dictionary<string, object> dictionary)
                return new DynamicDictionary(dictionary);

            return new DynamicDictionary { { "Value", value } };
        }
    }
}
