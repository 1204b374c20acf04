// Stand-in for Telerik UI for WinForms (RadSyntaxEditor with its caret, text document, taggers and IntelliPrompt
// completion and overload windows), built on a System.Windows.Forms.TextBox.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinForms.Controls.SyntaxEditor.UI;
using Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Completion;
using Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Overloading;
using Telerik.WinForms.SyntaxEditor;
using Telerik.WinForms.SyntaxEditor.Core.Tagging;
using Telerik.WinForms.SyntaxEditor.Core.Text;

namespace Telerik.WinForms.SyntaxEditor.Core.Text
{
    public class TextSnapshot
    {
        private readonly string _text;
        internal TextSnapshot(string text) { _text = text; }
        public string GetText() => _text;
    }

    /// <summary>The text of an editor; while an editor shows it, the snapshot is the editor's current text.</summary>
    public class TextDocument
    {
        private string _text;
        internal TextBox Box;

        public TextDocument(string text) { _text = text ?? ""; }

        public TextSnapshot CurrentSnapshot => new TextSnapshot(Box != null ? Box.Text : _text);

        internal void Detach() { _text = CurrentSnapshot.GetText(); Box = null; }
    }
}

namespace Telerik.WinForms.SyntaxEditor.Core.Tagging
{
    public interface ITagger<T> { }
    public class ClassificationTag { }
    public class FoldingRegionTag { }

    public class TaggersRegistry
    {
        private readonly List<object> _taggers = new List<object>();
        public void RegisterTagger<T>(ITagger<T> tagger) => _taggers.Add(tagger);
    }
}

namespace Telerik.WinForms.Controls.SyntaxEditor.Taggers
{
    // The text box shows neither colouring nor folding, so the taggers are registered and hold no rules.
    public class CSharpTagger : ITagger<ClassificationTag>
    {
        public CSharpTagger(RadSyntaxEditorElement editor) { }
    }

    public class CSharpFoldingTagger : ITagger<FoldingRegionTag>
    {
        public CSharpFoldingTagger(RadSyntaxEditorElement editor) { }
    }
}

namespace Telerik.WinForms.Controls.SyntaxEditor.UI
{
    /// <summary>A position in the editor's text: a character index, with its 0-based line and column.</summary>
    public class CaretPosition
    {
        private readonly RadSyntaxEditorElement _editor;
        internal int Index;

        internal CaretPosition(RadSyntaxEditorElement editor, int index) { _editor = editor; Index = index; }
        public CaretPosition(CaretPosition position) : this(position._editor, position.Index) { }

        public int LineNumber => _editor.Box.Text.Take(Index).Count(c => c == '\n');
        public int ColumnNumber => Index == 0 ? 0 : Index - (_editor.Box.Text.LastIndexOf('\n', Index - 1) + 1);

        /// <summary>Moves to the start of the word before: a run of letters, digits and '_', or one other character;
        /// white space before the position is passed over. At the start of the text it stays.</summary>
        public void MoveToPreviousWord()
        {
            var text = _editor.Box.Text;
            while (Index > 0 && char.IsWhiteSpace(text[Index - 1])) Index--;
            if (Index > 0 && !IsWord(text[Index - 1])) Index--;
            else while (Index > 0 && IsWord(text[Index - 1])) Index--;
        }

        internal static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_';
    }

    public class IntelliPrompts
    {
        internal IntelliPrompts(RadSyntaxEditorElement editor)
        {
            CompletionListWindow = new CompletionListWindow(editor);
            OverloadListWindow = new OverloadListWindow(editor);
        }

        public CompletionListWindow CompletionListWindow { get; }
        public OverloadListWindow OverloadListWindow { get; }
    }
}

namespace Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Completion
{
    public class CompletionInfo
    {
        public CompletionInfo(string text, string displayText, Image icon) { Text = text; DisplayText = displayText; Icon = icon; }
        public string Text { get; }
        public string DisplayText { get; }
        public Image Icon { get; }
        public override string ToString() => DisplayText;
    }

    public class CompletionInfoCollection : List<CompletionInfo> { }

    public class CompletionListPresenter
    {
        internal readonly ListBox List = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private CompletionInfoCollection _items = new CompletionInfoCollection();

        public CompletionInfoCollection CompletionListItems
        {
            get { return _items; }
            set
            {
                _items = value ?? new CompletionInfoCollection();
                List.Items.Clear();
                List.Items.AddRange(_items.ToArray());
                if (List.Items.Count > 0) List.SelectedIndex = 0;
            }
        }
    }

    /// <summary>The completion list at the caret: arrows choose, Enter, Tab or a double click inserts, Escape closes.</summary>
    public class CompletionListWindow : ShapedForm
    {
        private readonly RadSyntaxEditorElement _editor;

        public CompletionListWindow(RadSyntaxEditorElement editor)
        {
            _editor = editor;
            Width = 250;
            Controls.Add(Presenter.List);
            Presenter.List.DoubleClick += (s, e) => Commit();
        }

        public CompletionListPresenter Presenter { get; } = new CompletionListPresenter();

        public new void Show() => _editor.ShowPopup(this);

        internal bool ProcessKey(Keys key)
        {
            var list = Presenter.List;
            if ((key == Keys.Up || key == Keys.Down) && list.Items.Count > 0)
                list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex + (key == Keys.Up ? -1 : 1)));
            else if (key == Keys.Enter || key == Keys.Tab) Commit();
            else if (key == Keys.Escape) Hide();
            else return false;
            return true;
        }

        private void Commit()
        {
            if (Presenter.List.SelectedItem is CompletionInfo item) _editor.InsertCompletion(item.Text);
            Hide();
        }
    }
}

namespace Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Overloading
{
    public class OverloadInfo
    {
        public OverloadInfo(string signature, string documentation) { Signature = signature; Documentation = documentation; }
        public string Signature { get; }
        public string Documentation { get; }
    }

    public class OverloadInfoCollection : List<OverloadInfo> { }

    public class OverloadListPresenter
    {
        internal readonly Label Label = new Label { Dock = DockStyle.Fill, Padding = new Padding(4) };
        private OverloadInfoCollection _items = new OverloadInfoCollection();
        private int _index;

        public OverloadInfoCollection OverloadListItems
        {
            get { return _items; }
            set { _items = value ?? new OverloadInfoCollection(); _index = 0; Step(0); }
        }

        /// <summary>Shows the overload 'by' places on, as plain text with "n of m" when there are several.</summary>
        internal void Step(int by)
        {
            if (_items.Count > 0) _index = (_index + by + _items.Count) % _items.Count;
            Label.Text = _items.Count == 0 ? "" : (_items.Count > 1 ? $"{_index + 1} of {_items.Count}   " : "")
                + Plain(_items[_index].Signature) + Environment.NewLine + Environment.NewLine + Plain(_items[_index].Documentation);
        }

        private static string Plain(string markup) =>
            WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(markup ?? "", @"<br\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase), "<[^>]*>", ""));
    }

    /// <summary>The overloads of a method at the caret: arrows step through them, Escape closes.</summary>
    public class OverloadListWindow : ShapedForm
    {
        private readonly RadSyntaxEditorElement _editor;

        public OverloadListWindow(RadSyntaxEditorElement editor)
        {
            _editor = editor;
            Size = new Size(450, 130);
            BackColor = SystemColors.Info;
            Controls.Add(Presenter.Label);
        }

        public OverloadListPresenter Presenter { get; } = new OverloadListPresenter();

        public new void Show() => _editor.ShowPopup(this);

        internal bool ProcessKey(Keys key)
        {
            if (key == Keys.Up || key == Keys.Down) Presenter.Step(key == Keys.Up ? -1 : 1);
            else if (key == Keys.Escape) Hide();
            else return false;
            return true;
        }
    }
}

namespace Telerik.WinForms.SyntaxEditor
{
    public class SyntaxEditorInputBehavior
    {
        public SyntaxEditorInputBehavior(RadSyntaxEditorElement editor) { SyntaxEditor = editor; }

        public RadSyntaxEditorElement SyntaxEditor { get; }

        /// <summary>While a completion or overload window is open it takes its keys; other keys reach the text.</summary>
        public virtual void ProcessKeyDown(KeyEventArgs e)
        {
            var prompts = SyntaxEditor.IntelliPrompts;
            if ((prompts.CompletionListWindow.Visible && prompts.CompletionListWindow.ProcessKey(e.KeyCode))
                || (prompts.OverloadListWindow.Visible && prompts.OverloadListWindow.ProcessKey(e.KeyCode)))
                e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>Opens the completion list at the caret; the key that asked for it is not typed.</summary>
        protected void PerformCodeCompletion(KeyEventArgs e)
        {
            e.Handled = e.SuppressKeyPress = true;
            SyntaxEditor.IntelliPrompts.CompletionListWindow.Show();
        }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadSyntaxEditorElement
    {
        internal readonly TextBox Box = new TextBox
        {
            Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10)
        };
        private TextDocument _document;
        internal SyntaxEditorInputBehavior InputHandler;

        public RadSyntaxEditorElement()
        {
            IntelliPrompts = new IntelliPrompts(this);
            InputHandler = new SyntaxEditorInputBehavior(this);
            Document = new TextDocument("");
            Box.KeyDown += (s, e) =>
            {
                InputHandler?.ProcessKeyDown(e);
                if (e.Control && e.KeyCode == Keys.Space) e.SuppressKeyPress = true;
            };
        }

        public IntelliPrompts IntelliPrompts { get; }

        public CaretPosition CaretPosition => new CaretPosition(this, Box.SelectionStart);

        public string GetText(CaretPosition start, CaretPosition end) => Box.Text.Substring(start.Index, end.Index - start.Index);

        internal TextDocument Document
        {
            get { return _document; }
            set
            {
                _document?.Detach();
                _document = value;
                Box.Text = value.CurrentSnapshot.GetText();
                value.Box = Box;
            }
        }

        /// <summary>Shows a prompt window under the caret without taking the focus from the text.</summary>
        internal void ShowPopup(Form popup)
        {
            var at = Box.GetPositionFromCharIndex(Math.Max(0, Box.SelectionStart - 1));
            popup.Location = Box.PointToScreen(new Point(at.X, at.Y + Box.Font.Height + 2));
            if (!popup.Visible) popup.Show(Box.FindForm());
            Box.Focus();
        }

        /// <summary>Inserts at the caret; a word typed just before it is replaced when the text starts with that word.</summary>
        internal void InsertCompletion(string text)
        {
            int caret = Box.SelectionStart, start = caret;
            while (start > 0 && CaretPosition.IsWord(Box.Text[start - 1])) start--;
            if (!text.StartsWith(Box.Text.Substring(start, caret - start), StringComparison.OrdinalIgnoreCase)) start = caret;
            Box.Select(start, caret - start);
            Box.SelectedText = text;
            Box.Focus();
        }
    }

    public class RadSyntaxEditor : Panel, ISupportInitialize
    {
        private double _scaleFactor = 1;

        public RadSyntaxEditor()
        {
            Controls.Add(SyntaxEditorElement.Box);
            SyntaxEditorElement.Box.KeyUp += (s, e) => OnKeyUp(e);
            SyntaxEditorElement.Box.MouseUp += (s, e) => OnMouseUp(e);
        }

        public RadSyntaxEditorElement SyntaxEditorElement { get; } = new RadSyntaxEditorElement();
        public TaggersRegistry TaggersRegistry { get; } = new TaggersRegistry();

        public TextDocument Document
        {
            get { return SyntaxEditorElement.Document; }
            set { SyntaxEditorElement.Document = value; }
        }

        public SyntaxEditorInputBehavior InputHandler
        {
            get { return SyntaxEditorElement.InputHandler; }
            set { SyntaxEditorElement.InputHandler = value; }
        }

        /// <summary>Accepted; the text box shows focus as Windows Forms does.</summary>
        public bool AllowShowFocusCues { get; set; }

        /// <summary>Zoom of the text: the 10 point font times this factor.</summary>
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                if (value <= 0) return;
                _scaleFactor = value;
                SyntaxEditorElement.Box.Font = new Font(SyntaxEditorElement.Box.Font.FontFamily, (float)(10 * value));
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
