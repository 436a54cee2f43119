/*
 * Tags a property with one ConfigCategory value, fixed at construction and read back through
 * ConfigCategory. It may appear once per property and is not inherited.
 */
using System;

namespace Imps.Client.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class ConfigCategoryAttribute : Attribute
    {
        private ConfigCategory _cfgCategory;
        public ConfigCategoryAttribute(ConfigCategory cfgCategory)
        {
            this._cfgCategory = cfgCategory;
        }

        public ConfigCategory ConfigCategory
        {
            get { return _cfgCategory; }
        }
    }
}
