/*
 * A collection of tag lists addressed by name. Lists can be added, removed, renamed, tested and
 * fetched, and tag listeners can be held at the collection level.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface ITagLists : IPersist, IDiff
    {
        void Clear();
        List<string> GetTagListsNames();
        ITagList GetTagList(string name);
        void AddTagList(ITagList tagList);
        void RemoveTagList(string name);
        /// <summary>
        /// Takes the old and new list names, matching ITagListener.TagListRename.
        /// </summary>
        void RenameTagList(string origName, string newName);
        bool HasTagList(string name);
        void AddTagListener(ITagListener listener);
        void RemoveTagListener(ITagListener listener);
    }
}
