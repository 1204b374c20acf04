/*
 * Menu entry contributed to an editor, with a name, a label, a callback, and a flag for showing it
 * when read-only.
 */
namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    public class EditorMenuContrib
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool VisibleWhenReadonly { get; set; } = true;
        public EditorMenuContribDelegate Callback { get; set; }
    }

}
