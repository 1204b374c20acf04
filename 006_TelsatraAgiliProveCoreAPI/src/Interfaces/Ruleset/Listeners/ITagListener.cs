/*
 * Callback that receives renames and removals of whole tag lists and of single tags. The tag-level
 * calls also name the list that holds the tag.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners
{
    public interface ITagListener
    {
        void TagListRename(string origTagListName, string newTagListName);
        void TagListRemove(string tagListName);
        void TagRename(string tagListName, string origTagValue, string newTagValue);
        void TagRemove(string tagListName, string tagValue);
    }
}
