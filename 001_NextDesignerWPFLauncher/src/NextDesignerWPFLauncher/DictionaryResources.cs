
/*
 * Declares an empty internal class with no members.
 */
namespace NextDesignerWPFLauncher
{
    internal class DictionaryResources
    {
    }
}
