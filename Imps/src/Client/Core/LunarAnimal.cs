namespace Imps.Client.Core
{
    /// <summary>
    /// Lunar animal in personal info ("lunar-animal" attribute); 0 when not set.
    /// </summary>
    public enum LunarAnimal
    {
        Unknown = 0
    }
}
