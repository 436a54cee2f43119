/*
 * Holds a versioned set of categories, each with an id, a name and an optional parent, mapped to
 * lists of child categories.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    public class PersonalGroupCategory
    {
        public class Category
        {
            private string _id;
            private string _name;
            private Category _parent;

            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public Category Parent
            {
                get { return _parent; }
                set { _parent = value; }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _version = string.Empty;
        internal string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Category does not override Equals or GetHashCode, so keys match by reference: a new
        /// Category with the same Id is a different key.
        /// </summary>
        private Dictionary<Category, List<Category>> _categorys = new Dictionary<Category, List<Category>>();
        public Dictionary<Category, List<Category>> Categorys
        {
            get { return _categorys; }
        }
    }
}
