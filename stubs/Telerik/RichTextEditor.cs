// Stand-in for Telerik UI for WinForms (RadRichTextEditor, its ruler and ribbon bar), built on
// System.Windows.Forms.RichTextBox: the document is shown in the box and read back from it after edits.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.RichTextEditor.UI;
using Telerik.WinForms.Documents.Model;
using Telerik.WinForms.Documents.Model.Styles;
using FontFamily = Telerik.WinControls.RichTextEditor.UI.FontFamily;

namespace Telerik.WinControls.RichTextEditor.UI
{
    public class FontFamily
    {
        public FontFamily(string source) { Source = source; }
        public string Source { get; }
    }

    public class FontWeight
    {
        internal FontWeight(int weight) { Weight = weight; }
        public int Weight { get; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get; } = new FontWeight(400);
        public static FontWeight Bold { get; } = new FontWeight(700);
    }

    /// <summary>A size in device independent pixels.</summary>
    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Telerik.WinControls.UI
{
    public enum ApplicationMenuStyle { ApplicationMenu, BackstageView }

    /// <summary>Shows a RadDocument in a RichTextBox and applies the editing commands to it.</summary>
    public class RadRichTextBoxElement
    {
        internal readonly RichTextBox Box = new RichTextBox { BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, HideSelection = false };
        private readonly List<Paragraph> _lines = new List<Paragraph>();
        private readonly Dictionary<string, string> _familyNames = new Dictionary<string, string>();
        private readonly Dictionary<float, double> _sizes = new Dictionary<float, double>();
        private RadDocument _document;
        private bool _dirty, _rendering;
        internal bool InheritDefaults;
        internal readonly SpanProperties Defaults = new SpanProperties();

        public RadRichTextBoxElement()
        {
            Box.TextChanged += (s, e) => _dirty |= !_rendering;
            Box.HandleCreated += (s, e) => Refresh();
            Document = new RadDocument();
        }

        /// <summary>After the user edited the box, the document is rebuilt from it before it is handed out.</summary>
        public RadDocument Document
        {
            get { if (_dirty) Read(); return _document; }
            set
            {
                if (_document != null) _document.Owner = null;
                _document = value;
                value.Owner = this;
                if (InheritDefaults && Defaults.FontFamily != null) value.Style.SpanProperties.FontFamily = Defaults.FontFamily;
                if (InheritDefaults && Defaults.FontSize > 0) value.Style.SpanProperties.FontSize = Defaults.FontSize;
                Render();
            }
        }

        public void ChangeFontFamily(FontFamily family)
        {
            Defaults.FontFamily = family;
            Apply(f => new Font(Family(family.Source), f.Size, f.Style));
        }

        /// <summary>The size is in device independent pixels.</summary>
        public void ChangeFontSize(double size)
        {
            Defaults.FontSize = size;
            Apply(f => new Font(f.FontFamily, Points(size), f.Style));
        }

        /// <summary>Gives the paragraphs of the selection the named style and shows them in it.</summary>
        public void ChangeStyleName(string name)
        {
            var document = Document;
            int first = LineAt(Box.SelectionStart), last = LineAt(Box.SelectionStart + Box.SelectionLength);
            var paragraphs = document.Selection.IsAll ? document.Blocks.OfType<Paragraph>() : _lines.Skip(first).Take(last - first + 1).Where(p => p != null);
            foreach (var paragraph in paragraphs) paragraph.StyleName = name;
            Render();
        }

        internal void ChangeFontStyle(FontStyle style, bool on) => Apply(f => new Font(f, on ? f.Style | style : f.Style & ~style));

        /// <summary>Changes the font of each character of the selection; without a selection there is nothing to change.</summary>
        internal void Apply(Func<Font, Font> change, Color? color = null)
        {
            int start = Box.SelectionStart, length = Box.SelectionLength;
            for (int i = start; i < start + length; i++)
            {
                Box.Select(i, 1);
                Box.SelectionFont = change(Box.SelectionFont ?? Box.Font);
                if (color.HasValue) Box.SelectionColor = color.Value;
            }
            Box.Select(start, length);
            _dirty |= length > 0;
        }

        internal void SelectAll() => Box.SelectAll();
        internal void ClearSelection() => Box.Select(Box.SelectionStart, 0);
        internal void ApplyLayout() => Box.WordWrap = _document.LayoutMode != DocumentLayoutMode.FlowNoWrap;

        /// <summary>Shows the document again (its styles may have changed), unless it holds edits not yet read back.</summary>
        internal void Refresh() { if (!_dirty) Render(); }

        /// <summary>The point size the box shows for a size in device independent pixels, remembered to read it back.</summary>
        private float Points(double size)
        {
            var points = (float)(size * 72 / 96);
            _sizes[points] = size;
            return points;
        }

        private int LineAt(int index) => Box.Text.Take(index).Count(c => c == '\n');

        /// <summary>The family name the box knows the font by, mapped back to the name the document uses.</summary>
        private string Family(string name)
        {
            using (var font = new Font(name, 10)) _familyNames[font.Name] = name;
            return name;
        }

        /// <summary>Puts the document's text into the box, then gives each span its font and colour (the box keeps
        /// formatting only once its window exists, so creating the window renders again).</summary>
        private void Render()
        {
            var text = new StringBuilder();
            var runs = new List<Tuple<int, int, Font, Color>>();
            _lines.Clear();
            foreach (var block in _document.Blocks)
            {
                var rows = block is Table table
                    ? table.Rows.Select(r => r.Cells.SelectMany(c => c.Blocks.OfType<Paragraph>().Select(p => Tuple.Create(p, "\t"))).ToList())
                    : new[] { new[] { Tuple.Create((Paragraph)block, "") }.ToList() };
                foreach (var row in rows)
                {
                    text.Append(_lines.Count > 0 ? "\n" : "");
                    _lines.Add(block as Paragraph);
                    foreach (var cell in row)
                    {
                        var inherited = _document.Resolve(cell.Item1);
                        foreach (var inline in cell.Item1.Inlines)
                        {
                            var span = inline as Span;
                            if (span == null) { text.Append('\uFFFC'); continue; }
                            var family = Family(span.FontFamily ?? inherited.FontFamily?.Source ?? Box.Font.Name);
                            var size = span.FontSize > 0 ? span.FontSize : inherited.FontSize > 0 ? inherited.FontSize : Box.Font.SizeInPoints * 96 / 72;
                            var style = (span.Bold ? FontStyle.Bold : 0) | (span.Italic ? FontStyle.Italic : 0) | (span.Underline ? FontStyle.Underline : 0);
                            runs.Add(Tuple.Create(text.Length, span.Text.Length, new Font(family, Points(size), style), span.ForeColor ?? Box.ForeColor));
                            text.Append(span.Text);
                        }
                        text.Append(cell.Item2);
                    }
                }
            }
            int start = Box.SelectionStart, length = Box.SelectionLength;
            _rendering = true;
            Box.Text = text.ToString();
            foreach (var run in runs)
            {
                Box.Select(run.Item1, run.Item2);
                Box.SelectionFont = run.Item3;
                Box.SelectionColor = run.Item4;
            }
            _rendering = false;
            _dirty = false;
            Box.Select(Math.Min(start, Box.TextLength), length);
            ApplyLayout();
        }

        /// <summary>Rebuilds the document from the box: a paragraph per line, a span per run of one font and colour;
        /// images keep their place through the object character that stands for them. Tables come back as lines.</summary>
        private void Read()
        {
            var images = new Queue<ImageInline>(_document.Blocks.SelectMany(b => b is Table t ? t.Rows.SelectMany(r => r.Cells).SelectMany(c => c.Blocks) : new[] { b })
                .OfType<Paragraph>().SelectMany(p => p.Inlines).OfType<ImageInline>());
            var old = _lines.ToList();
            var section = new Section();
            _lines.Clear();
            Paragraph NewLine()
            {
                var line = new Paragraph { StyleName = old.ElementAtOrDefault(_lines.Count)?.StyleName };
                _lines.Add(line);
                section.Blocks.Add(line);
                return line;
            }
            int start = Box.SelectionStart, length = Box.SelectionLength;
            var text = Box.Text;
            var paragraph = NewLine();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n') { paragraph = NewLine(); continue; }
                if (text[i] == '\r') continue;
                if (text[i] == '\uFFFC') { if (images.Count > 0) paragraph.Inlines.Add(images.Dequeue()); continue; }
                Box.Select(i, 1);
                var font = Box.SelectionFont ?? Box.Font;
                var color = Box.SelectionColor;
                var span = new Span
                {
                    FontFamily = _familyNames.TryGetValue(font.Name, out var family) ? family : font.Name, FontSize = _sizes.TryGetValue(font.SizeInPoints, out var size) ? size : font.SizeInPoints * 96 / 72,
                    Bold = font.Bold, Italic = font.Italic, Underline = font.Underline,
                    ForeColor = color.IsEmpty || color.ToArgb() == Box.ForeColor.ToArgb() ? (Color?)null : color
                };
                var last = paragraph.Inlines.LastOrDefault() as Span;
                if (last != null && last.FontFamily == span.FontFamily && last.FontSize == span.FontSize && last.Bold == span.Bold && last.Italic == span.Italic
                    && last.Underline == span.Underline && last.ForeColor == span.ForeColor) last.Text += text[i];
                else { span.Text = text[i].ToString(); paragraph.Inlines.Add(span); }
            }
            Box.Select(start, length);
            _document.Sections.Clear();
            _document.Sections.Add(section);
            _dirty = false;
        }
    }

    public class RadRichTextEditor : Panel, ISupportInitialize
    {
        public RadRichTextEditor()
        {
            Padding = new System.Windows.Forms.Padding(1);
            BorderColor = SystemColors.ControlDark;
            Controls.Add(RichTextBoxElement.Box);
        }

        public RadRichTextBoxElement RichTextBoxElement { get; } = new RadRichTextBoxElement();

        public RadDocument Document
        {
            get { return RichTextBoxElement.Document; }
            set { RichTextBoxElement.Document = value; }
        }

        public bool IsReadOnly
        {
            get { return RichTextBoxElement.Box.ReadOnly; }
            set { RichTextBoxElement.Box.ReadOnly = value; }
        }

        /// <summary>When true, a document set into the editor takes the font last given to ChangeFontFamily/ChangeFontSize as its default.</summary>
        public bool DocumentInheritsDefaultStyleSettings
        {
            get { return RichTextBoxElement.InheritDefaults; }
            set { RichTextBoxElement.InheritDefaults = value; }
        }

        /// <summary>The border is the editor's own background showing around the box.</summary>
        public Color BorderColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        /// <summary>Accepted; the box draws the selection in the system colour.</summary>
        public Color SelectionFill { get; set; }

        public SizeF ScaleFactor
        {
            get { return new SizeF(RichTextBoxElement.Box.ZoomFactor, RichTextBoxElement.Box.ZoomFactor); }
            set { RichTextBoxElement.Box.ZoomFactor = value.Width; }
        }

        /// <summary>The plain text of the box.</summary>
        public override string Text
        {
            get { return RichTextBoxElement.Box.Text; }
            set { RichTextBoxElement.Box.Text = value; }
        }

        public void ChangeFontFamily(FontFamily family) => RichTextBoxElement.ChangeFontFamily(family);
        public void ChangeFontSize(double size) => RichTextBoxElement.ChangeFontSize(size);
        public void ChangeFontWeight(FontWeight weight) => RichTextBoxElement.ChangeFontStyle(FontStyle.Bold, weight.Weight >= 600);
        public void ChangeSectionPageMargin(Telerik.WinForms.Documents.Layout.Padding margin) => Document.SectionDefaultPageMargin = margin;
        public new bool Focus() => RichTextBoxElement.Box.Focus();

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) RichTextBoxElement.Refresh();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>The frame around the editor; the editor sits inside it.</summary>
    public class RadRichTextEditorRuler : Panel, ISupportInitialize
    {
        public RadRichTextEditor AssociatedRichTextBox { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A ribbon of command groups for the associated editor, docked at the top. Its element tree has one
    /// child (the ribbon) whose children are the groups; group 6 holds the layout mode toggles.</summary>
    public class CustomRibbonBar : Panel, ISupportInitialize
    {
        private static readonly string[][] Groups = {
            new[] { "Cut", "Copy", "Paste" }, new[] { "Undo", "Redo" }, new[] { "Bold", "Italic", "Underline" }, new[] { "Grow Font", "Shrink Font" },
            new[] { "Black", "Red", "Blue" }, new[] { "Select All", "Clear Formatting" }, new[] { "Paged", "Flow", "Flow No Wrap" } };
        private const int HeaderHeight = 18, StripHeight = 25;
        private readonly RadElement _ribbon = new RadElement();
        private readonly ToolStrip _strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        private bool _expanded = true;

        public CustomRibbonBar()
        {
            var header = new Label { Text = "Home", Dock = DockStyle.Top, Height = HeaderHeight };
            header.DoubleClick += (s, e) => Expanded = !Expanded;
            Controls.Add(_strip);
            Controls.Add(header);
            Dock = DockStyle.Top;
            foreach (var names in Groups)
            {
                var group = new RadElement();
                _ribbon.Children.Add(group);
                if (_strip.Items.Count > 0) _strip.Items.Add(new ToolStripSeparator());
                foreach (var name in names)
                {
                    var toggles = names == Groups[2] || names == Groups[6];
                    var button = toggles ? new RadToggleButtonElement() : new RadButtonElement();
                    button.Text = button.Item.Text = name;
                    button.Click = Run;
                    button.Item.Click += (s, e) =>
                    {
                        if (!(button is RadToggleButtonElement toggle)) Run(button);
                        else toggle.ToggleState = toggle.ToggleState == ToggleState.On && names != Groups[6] ? ToggleState.Off : ToggleState.On;
                    };
                    group.Children.Add(button);
                    _strip.Items.Add(button.Item);
                }
            }
        }

        public RadRichTextEditor AssociatedRichTextEditor { get; set; }
        public ApplicationMenuStyle ApplicationMenuStyle { get; set; }
        public BuiltInStylesVersion BuiltInStylesVersion { get; set; }
        public bool EnableKeyMap { get; set; }
        public Image StartButtonImage { get; set; }

        public bool ShowLayoutModeButton
        {
            get { return ((RadButtonElement)_ribbon.Children[6].Children[0]).Item.Visible; }
            set { foreach (RadButtonElement button in _ribbon.Children[6].Children) button.Item.Visible = value; }
        }

        /// <summary>Collapsed, only the header shows; double-clicking it switches.</summary>
        public bool Expanded
        {
            get { return _expanded; }
            set { _expanded = value; _strip.Visible = value; Height = 0; }
        }

        public RadElement GetChildAt(int index) => new[] { _ribbon }[index];

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            => base.SetBoundsCore(x, y, width, HeaderHeight + (_expanded ? StripHeight : 0), specified);

        private void Run(RadButtonElement button)
        {
            var element = AssociatedRichTextEditor?.RichTextBoxElement;
            if (element == null) return;
            var on = (button as RadToggleButtonElement)?.ToggleState == ToggleState.On;
            switch (button.Text)
            {
                case "Cut": element.Box.Cut(); break;
                case "Copy": element.Box.Copy(); break;
                case "Paste": element.Box.Paste(); break;
                case "Undo": element.Box.Undo(); break;
                case "Redo": element.Box.Redo(); break;
                case "Bold": element.ChangeFontStyle(FontStyle.Bold, on); break;
                case "Italic": element.ChangeFontStyle(FontStyle.Italic, on); break;
                case "Underline": element.ChangeFontStyle(FontStyle.Underline, on); break;
                case "Grow Font": element.Apply(f => new Font(f.FontFamily, f.Size + 1, f.Style)); break;
                case "Shrink Font": element.Apply(f => new Font(f.FontFamily, Math.Max(1, f.Size - 1), f.Style)); break;
                case "Select All": element.Box.SelectAll(); break;
                case "Clear Formatting": element.Apply(f => element.Box.Font, element.Box.ForeColor); break;
                default:
                    if (Groups[4].Contains(button.Text)) element.Apply(f => f, Color.FromName(button.Text));
                    else if (on)
                    {
                        element.Document.LayoutMode = (DocumentLayoutMode)Array.IndexOf(Groups[6], button.Text);
                        foreach (RadToggleButtonElement other in _ribbon.Children[6].Children.Where(b => b != button)) other.ToggleState = ToggleState.Off;
                    }
                    break;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
