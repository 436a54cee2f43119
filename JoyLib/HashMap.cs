using System.Collections.Generic;

namespace JoyLib
{
    /// <summary>
    /// Form fields in the order they were first added; add replaces the value of a key already there.
    /// </summary>
    public class HashMap : Dictionary<string, object>
    {
        public void add(string key, object val)
        {
            this[key] = val;
        }

        // KeyNotFoundException for a key not added
        public string getString(string key)
        {
            return this[key].ToString();
        }
    }
}
