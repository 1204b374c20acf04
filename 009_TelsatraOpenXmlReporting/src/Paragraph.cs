/*
 * Wraps a WordprocessingML paragraph behind the reporting interface, appending runs, breaks,
 * bookmarks and drawings and setting style, spacing, justification and tab stops. Text runs are
 * built by appending an empty run first, then filling it through the run wrapper's text and break
 * methods. Property setters create the paragraph properties element on first use, so they can be
 * called in any order.
 */
using System;
using System.Linq;

namespace Telsatra.OpenXmlReporting
{
    using DocumentFormat.OpenXml.Wordprocessing;
    using Interfaces = Telsatra.CoreReporting.Interfaces;

    internal class Paragraph : Interfaces.IParagraph
    {
        private DocumentFormat.OpenXml.Wordprocessing.Paragraph _Para = null;

        internal DocumentFormat.OpenXml.Wordprocessing.Paragraph WPPara
        {
            get
            {
                return _Para;
            }
        }

        /*
         * Internal ways to instantiate.
         * */

        internal Paragraph(DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara)
        {
            _Para = wpPara;
        }

        /*
         * IParagraph interface
         * */

        public Interfaces.IRun AddRun(Interfaces.IFormatInfo formatInfo = null)
        {
            DocumentFormat.OpenXml.Wordprocessing.Run wpRun = new DocumentFormat.OpenXml.Wordprocessing.Run();

            // The format must be this assembly's FormatInfo; its properties become the new run's.
            if (formatInfo != null)
                wpRun.RunProperties = (formatInfo as FormatInfo).GetRunProperties();

            _Para.Append(wpRun);

            return new Run(wpRun);
        }

        public Interfaces.IRun AddRun(string textData, Interfaces.IFormatInfo formatInfo = null)
        {
            // The run starts unformatted. Any format is applied with the last text piece, and
            // since that replaces the run's properties, it covers the whole run.
            Run iRun = (Run)AddRun((Interfaces.IFormatInfo)null);

            DoAddText(iRun, textData, formatInfo);

            return iRun;
        }

        public Interfaces.IRun AddRun(string textData, string styleName)
        {
            Run iRun = (Run)AddRun((Interfaces.IFormatInfo)null);

            // The style goes into a properties element appended before any text, so it precedes
            // the text children.
            RunProperties runProperties = new RunProperties();
            RunStyle runStyle = new RunStyle() { Val = styleName };
            runProperties.Append(runStyle);
            iRun.WPRun.Append(runProperties);

            DoAddText(iRun, textData, null);

            return iRun;
        }

        private void DoAddText(Run run, string textData, Interfaces.IFormatInfo formatInfo)
        {
            string workText = textData;

            // Both CRLF and LF become one marker, so each line end gives exactly one break.
            workText = workText.Replace("\r\n", "~~||~~");
            workText = workText.Replace("\n", "~~||~~");

            // Each piece before a marker becomes text followed by a break; for example, "a\nb"
            // yields Text "a", Break, Text "b", all in this one run.
            while (workText.Contains("~~||~~"))
            {
                string text1 = StringExtensions.GetTextBefore(workText, "~~||~~");
                workText = StringExtensions.GetTextAfter(workText, "~~||~~");

                run.AddText(text1).AddBreak();
            }
            run.AddText(workText, formatInfo);
        }

        public Interfaces.IRun AddBreak()
        {
            Run wpRun = (Run)AddRun((Interfaces.IFormatInfo)null);
            wpRun.WPRun.Append(new Break());

            return wpRun;
        }

        public void SetLineSpacing(int value)
        {
            if (_Para.ParagraphProperties == null)
            {
                _Para.ParagraphProperties = new ParagraphProperties();
            }

            // The value sets the space after the paragraph; line height and rule are fixed, and
            // any earlier spacing is replaced.
            _Para.ParagraphProperties.SpacingBetweenLines =
                        new SpacingBetweenLines
                        {
                            After = value.ToString(),
                            Line = "240",
                            LineRule = LineSpacingRuleValues.Auto
                        };
        }

        public Interfaces.IParagraph ParaJustification(Interfaces.enumJustificationValues value)
        {
            if (_Para.ParagraphProperties == null)
            {
                _Para.ParagraphProperties = new ParagraphProperties();
            }

            // Values map by enum member name, so an interface value without a same-named
            // Wordprocessing value makes Enum.Parse throw.
            _Para.ParagraphProperties.Justification =
            new Justification() { Val = (JustificationValues)System.Enum.Parse(typeof(JustificationValues), value.ToString()) };

            return this;
        }

        public void AddTabStop(float position, Interfaces.enumTabStopValues location)
        {
            if (_Para.ParagraphProperties == null)
            {
                _Para.ParagraphProperties = new ParagraphProperties();
            }

            if (_Para.ParagraphProperties.Tabs == null)
            {
                _Para.ParagraphProperties.Tabs = new Tabs();
            }

            // Each call appends another stop. The position is multiplied by 1440, so 0.5 gives
            // 720, and any fraction of the product is truncated.
            _Para.ParagraphProperties.Tabs.Append(
                 new TabStop() { Val = (TabStopValues)System.Enum.Parse(typeof(TabStopValues), location.ToString()), Position = (int)(position * 1440) });
        }

        internal void AddWpDrawing(DocumentFormat.OpenXml.Wordprocessing.Drawing drawing)
        {
            // Each drawing gets its own new run at the paragraph's end.
            this._Para.AppendChild<DocumentFormat.OpenXml.Wordprocessing.Run>(
                    new DocumentFormat.OpenXml.Wordprocessing.Run(drawing));
        }

        public Interfaces.IParagraph AddBookmark(string name)
        {
            // The id is the next free number in the document; start and end sit next to each other, so the bookmark
            // marks a point, not a range of text.
            DocumentFormat.OpenXml.OpenXmlElement root = _Para.Ancestors().LastOrDefault() ?? _Para;
            // Missing or non-numeric ids count as -1; with ids 0 and 3 the next is 4, and with no
            // bookmarks it is 0.
            int nextId = root.Descendants<BookmarkStart>()
                .Select(b => { int v; return (b.Id != null && int.TryParse(b.Id.Value, out v)) ? v : -1; })
                .DefaultIfEmpty(-1).Max() + 1;
            BookmarkStart bmStart = new BookmarkStart() { Name = name, Id = nextId.ToString() };
            BookmarkEnd bmEnd = new BookmarkEnd() { Id = bmStart.Id };

            _Para.Append(bmStart);
            _Para.Append(bmEnd);

            return this;
        }

        private void AddSimpleField(string instruction)
        {
            _Para.Append(new DocumentFormat.OpenXml.Wordprocessing.Run(new SimpleField { Instruction = instruction }));
        }

        public void SetStyle(string styleName)
        {
            // A null or empty name leaves the paragraph unchanged; otherwise the style id replaces
            // any earlier one.
            if (styleName != null && styleName.Length > 0)
            {
                if (WPPara.ParagraphProperties == null)
                {
                    WPPara.ParagraphProperties = new ParagraphProperties();
                }
                ParagraphStyleId paraStyle = new ParagraphStyleId() { Val = styleName };
                WPPara.ParagraphProperties.ParagraphStyleId = paraStyle;
            }
        }

        public void AppendHtml(Interfaces.IReport rpt, string htmlData)
        {
            // The parsed HTML goes to the end of the paragraph's parent container, not into this
            // paragraph.
            this.WPPara.Parent.Append(((WordReport)rpt).ParseHtmlText(htmlData));
        }
    }
}
