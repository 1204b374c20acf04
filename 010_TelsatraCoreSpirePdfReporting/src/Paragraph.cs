/*
 * Wraps a Spire.Doc paragraph so the reporting interfaces can append text runs, styles, HTML,
 * bookmarks, breaks and tab stops to it. Each call changes the wrapped Spire paragraph at once, so
 * content appears in call order. Each run is built over the text range that AppendText returns and
 * is given this wrapper. The stored Report is not read by the methods here.
 */
using System;
using Spire.Doc.Documents;
using Telsatra.CoreReporting.Interfaces;
using Spire.Doc.Fields;

namespace Telsatra.CoreSpirePdfReporting
{
    class Paragraph : IParagraph
    {
        internal Report _report;
        internal Spire.Doc.Documents.Paragraph _spParagraph;  

        internal Paragraph(Spire.Doc.Documents.Paragraph spirePara, Report report)   
        {
            _spParagraph = spirePara;
            _report = report;
        }

        /// <summary>
        /// Appends an empty text range, formatted only when formatInfo is given.
        /// </summary>
        public IRun AddRun(IFormatInfo formatInfo = null)
        {
            return AddRun("", formatInfo);
        }

        public IRun AddRun(string textData, IFormatInfo formatInfo = null)
        {
            var textRange = _spParagraph.AppendText(textData);   
            // With no format, the FormatInfo defaults are not applied, and the range keeps
            // whatever formatting Spire gives it.
            if (formatInfo != null)
            {
                Helpers.SetFormatInfo(textRange, formatInfo);
            }
            return new Run(textRange, this);
        }

        /// <summary>
        /// Applies the style to the whole paragraph, not just the new run, before appending the
        /// text. An unknown style therefore also leaves its placeholder marker ahead of the text.
        /// </summary>
        public IRun AddRun(string textData, string styleName)
        {
            SetStyle(styleName);
            return new Run(_spParagraph.AppendText(textData), this);
        }

        public void SetStyle(String styleName)
        {
            try
            {
                // Heading1 to Heading9 map to Spire built-in styles, and any other name is applied
                // as a document style by name. If applying a style throws, a visible <<Unknown
                // Style[name]>> marker is appended instead, and the exception does not propagate.
                switch (styleName)
                {
                    case "Heading1":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading1);
                        return;
                    case "Heading2":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading2);
                        return;
                    case "Heading3":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading3);
                        return;
                    case "Heading4":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading4);
                        return;
                    case "Heading5":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading5);
                        return;
                    case "Heading6":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading6);
                        return;
                    case "Heading7":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading7);
                        return;
                    case "Heading8":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading8);
                        return;
                    case "Heading9":
                        _spParagraph.ApplyStyle(BuiltinStyle.Heading9);
                        return;
                    default:
                        _spParagraph.ApplyStyle(styleName);
                        return;
                }
            }
            catch (Exception)
            {
                _spParagraph.AppendText($"<<Unknown Style[{styleName}]>>");
            }
        }
        

        #region IParagraph members       
        /// <summary>
        /// The rpt argument is not used. CleanHtml trims the HTML to its body content before Spire
        /// parses it into this paragraph.
        /// </summary>
        public void AppendHtml(IReport rpt, string htmlData)
        {
            _spParagraph.AppendHTML(Helpers.CleanHtml(htmlData));
        }

        /// <summary>
        /// The start and end are appended back to back, so the bookmark marks the paragraph's
        /// current end with no text inside it. The method returns this for chaining.
        /// </summary>
        public IParagraph AddBookmark(string name)
        {
            _spParagraph.AppendBookmarkStart(name);
            _spParagraph.AppendBookmarkEnd(name);
            return this;
        }

        /// <summary>
        /// Inserts a line break inside the same paragraph rather than starting a new one. It then
        /// returns an empty, unformatted run placed after the break.
        /// </summary>
        public IRun AddBreak()
        {
            _spParagraph.AppendBreak(BreakType.LineBreak);
            return AddRun();
        }

        public void AddTabStop(float position, enumTabStopValues location)
        {
            // Multiplies the position by 72 to turn inches into points, e.g. 1.5 becomes a tab at
            // 108 pt. No leader is drawn.
            _spParagraph.Format.Tabs.AddTab(position*72, Helpers.GetTabStopType(location), Spire.Doc.Documents.TabLeader.NoLeader);
        }

        public IParagraph ParaJustification(enumJustificationValues value)
        {
            // Values not listed leave the current alignment unchanged. Both maps to Spire's
            // Justify.
            switch (value)
            {
                case enumJustificationValues.Center:
                    _spParagraph.Format.HorizontalAlignment = Spire.Doc.Documents.HorizontalAlignment.Center;
                    break;
                case enumJustificationValues.Left:
                    _spParagraph.Format.HorizontalAlignment = Spire.Doc.Documents.HorizontalAlignment.Left;
                    break;
                case enumJustificationValues.Right:
                    _spParagraph.Format.HorizontalAlignment = Spire.Doc.Documents.HorizontalAlignment.Right;
                    break;
                case enumJustificationValues.Both:
                    _spParagraph.Format.HorizontalAlignment = Spire.Doc.Documents.HorizontalAlignment.Justify;
                    break; 
            }
            return this;
        }
        public void SetLineSpacing(int value)
        {
            // Sets the spacing after the paragraph through Spire's AfterSpacing and leaves the
            // line spacing itself untouched.
            _spParagraph.Format.AfterSpacing = value;
        }

        #endregion    
    }  
}
