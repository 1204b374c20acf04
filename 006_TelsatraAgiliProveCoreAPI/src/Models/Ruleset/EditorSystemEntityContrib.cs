/*
 * Editor contribution tied to an entity type, with a name, a label, and a delegate held in
 * GetControl.
 */
namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    public class EditorSystemEntityContrib
    {
        public string EntityType { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public EditorSystemEntityContribDelegate GetControl { get; set; }
    }
}
