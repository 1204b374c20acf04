/*
 * A named list of string tags that can be listed, added, removed, renamed and tested. It has
 * read-only System and Editable flags and its own tag listeners.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface ITagList : IPersist, IDiff
    {

        bool System { get; }
        bool Editable { get; }
        string Name { get; set; }

        List<string> GetTags();
        /// <summary>
        /// Takes the old and new value, matching ITagListener.TagRename, which also names the list.
        /// </summary>
        void RenameTag(string origValue, string newValue);
        void AddTag(string value);
        void RemoveTag(string value);
        bool HasTag(string value);

        void AddTagListener(ITagListener listener);
        void RemoveTagListener(ITagListener listener);
    }
}
