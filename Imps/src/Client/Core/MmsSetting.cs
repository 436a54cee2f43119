/*
 * A PropertyDictionary whose only setting of its own, SaveMMS, is hard-coded to false.
 */
namespace Imps.Client.Core
{
    public class MmsSetting : PropertyDictionary
    {
        internal MmsSetting()
        { }

        [ConfigCategory(ConfigCategory.User)]
        public bool SaveMMS
        {
            get { return false; }
        }

    }
}
