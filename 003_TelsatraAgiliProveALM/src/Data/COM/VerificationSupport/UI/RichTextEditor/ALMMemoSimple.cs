/*
 * Wraps a Telerik RadRichTextEditor in a WinForms user control for editing HTML memo text. The
 * constructor sets Arial 11 at normal weight as the editor's formatting. SetupEditor imports HTML,
 * registers a zero-spacing paragraph style and a character style, and applies the paragraph style
 * to the whole document. GetAlmString exports the current document back to HTML inside added html
 * and body tags. IsReadOnly passes straight through to the editor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.RichTextEditor.UI;
using Telerik.WinControls.UI;
using Telerik.WinForms.Documents.Model.Styles;
using FontWeights = Telerik.WinControls.RichTextEditor.UI.FontWeights;
using FontFamily = Telerik.WinControls.RichTextEditor.UI.FontFamily;
using Telerik.WinForms.Documents.FormatProviders.Html;
using Telerik.WinForms.Documents.Model;
using Telerik.WinForms.Documents.Layout;
using Telerik.WinControls.RichTextEditor;

namespace Telsatra.AgiliProve.ALM.Data.COM.VerificationSupport.UI.RichTextEditor
{
    public class ALMMemoSimple : UserControl
    {
        private Telerik.WinControls.UI.RadRichTextEditor editor;
        /// <summary>
        /// Used by the constructor, by SetupEditor's character style and by the document's default
        /// style, so changing it changes all three.
        /// </summary>
        private double _defaultFontSize = 11;
        private string _defaultFontName = "Arial";
        private System.ComponentModel.IContainer components = null;

        public ALMMemoSimple()
        {
            InitializeComponent();
            // Default the font to Arial 11
            this.editor.ChangeFontFamily(new FontFamily(_defaultFontName));
            this.editor.ChangeFontSize(_defaultFontSize);
            this.editor.ChangeFontWeight(Telerik.WinControls.RichTextEditor.UI.FontWeights.Normal);
            this.editor.DocumentInheritsDefaultStyleSettings = true;
        }

        public void SetupEditor(string htmlText)
		{
			HtmlFormatProvider importer = new HtmlFormatProvider();
            var document = importer.Import(htmlText);

            StyleDefinition styleDefinition = new StyleDefinition();
            styleDefinition.Type = StyleType.Paragraph;
            styleDefinition.DisplayName = "SingleLine";
            styleDefinition.Name = "SingleLine";
            styleDefinition.ParagraphProperties.SpacingAfter = 0;
            styleDefinition.ParagraphProperties.SpacingBefore = 0;
            styleDefinition.ParagraphProperties.LineSpacing = 1;

            StyleDefinition characterStyleDefinition = new StyleDefinition();
            characterStyleDefinition.Type = StyleType.Character;
            characterStyleDefinition.DisplayName = "Char";
            characterStyleDefinition.Name = "Char";
            characterStyleDefinition.SpanProperties.FontSize = _defaultFontSize;
            characterStyleDefinition.SpanProperties.FontFamily = new FontFamily(_defaultFontName);

            document.StyleRepository.Add(styleDefinition);
            document.StyleRepository.Add(characterStyleDefinition);

            // The document is given to the editor before styling, since ChangeStyleName below acts
            // on the editor's current document and selection.
            this.editor.Document = document;
            document.Style.SpanProperties.FontFamily = new FontFamily(_defaultFontName);
            document.Style.SpanProperties.FontSize = _defaultFontSize;
            // Selecting everything makes SingleLine apply to every paragraph; clearing the
            // selection afterwards leaves nothing highlighted.
            document.Selection.SelectAll();

            this.editor.RichTextBoxElement.ChangeStyleName("SingleLine");

            document.Selection.Clear();
        }

        public string GetAlmString()
        {
            HtmlFormatProvider provider = new HtmlFormatProvider();
            provider.ExportSettings.StylesExportMode = StylesExportMode.Classes;
            provider.ExportSettings.ExportStyleMetadata = false;
            // Exports a fragment rather than a full document; the html and body wrapper is added
            // by hand in the return below.
            provider.ExportSettings.DocumentExportLevel = DocumentExportLevel.Fragment;
            provider.ExportSettings.ExportBoldAsStrong = true;
            provider.ExportSettings.ExportFontStylesAsTags = true;
            provider.ExportSettings.ExportItalicAsEm = true;
            provider.ExportSettings.ExportStyleMetadata = false;
            provider.ExportSettings.StyleRepositoryExportMode = StyleRepositoryExportMode.DontExportStyles;
            // This later assignment replaces the Classes mode set above, so styles are written
            // inline on the elements.
            provider.ExportSettings.StylesExportMode = StylesExportMode.Inline;

            return "<html><body>" + provider.Export(this.editor.Document) + "</body></html>";
        }

        public bool IsReadOnly
        {
            get { return this.editor.IsReadOnly; }
            set { this.editor.IsReadOnly = value; }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so in practice only the base disposal
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.editor = new Telerik.WinControls.UI.RadRichTextEditor();
            ((System.ComponentModel.ISupportInitialize)(this.editor)).BeginInit();
            this.SuspendLayout();
            // 
            // editor
            // 
            this.editor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editor.Location = new System.Drawing.Point(0, 0);
            this.editor.Name = "editor";
            this.editor.Size = new System.Drawing.Size(150, 150);
            this.editor.TabIndex = 0;
            // 
            // ALMMemoSimple
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.editor);
            this.Name = "ALMMemoSimple";
            ((System.ComponentModel.ISupportInitialize)(this.editor)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
