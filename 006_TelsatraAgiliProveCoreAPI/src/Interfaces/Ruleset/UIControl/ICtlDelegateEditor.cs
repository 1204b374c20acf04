/*
 * Editor control that stores a delegate, a text and a tag; the delegate receives the control and
 * returns a string.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public delegate string ICtlDelegateEditorDelegate(ICtlDelegateEditor sCtl);

    public interface ICtlDelegateEditor
    {
        string Tag { get; }
        void setDelegate( ICtlDelegateEditorDelegate objDelegate, string sText, string sTag );
    }
}
