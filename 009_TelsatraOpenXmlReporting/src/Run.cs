using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.OpenXmlReporting
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Interfaces = Telsatra.CoreReporting.Interfaces;

    internal class Run : Interfaces.IRun
    {
        private DocumentFormat.OpenXml.Wordprocessing.Run _Run = null;

        internal DocumentFormat.OpenXml.Wordprocessing.Run WPRun
        {
            get
            {
                return _Run;
            }
        }

        /*
         * Internal ways to instantiate.
         * */

        internal Run(DocumentFormat.OpenXml.Wordprocessing.Run wpRun)
        {
            _Run = wpRun;
        }

        /*
         * IRun interface
         * */

        public Interfaces.IRun AddText(string textData, Interfaces.IFormatInfo formatInfo = null)
        {
            // This replaces the run's properties outright, so formatting set earlier by SetBold or
            // a style is lost, and the new format applies to all text already in the run.
            if (formatInfo != null)
                _Run.RunProperties = (formatInfo as FormatInfo).GetRunProperties();

            // Preserve keeps leading and trailing spaces, which would otherwise be dropped.
            _Run.Append(new Text { Space = SpaceProcessingModeValues.Preserve, Text = textData });

            return this;
        }

        public Interfaces.IRun AddTab()
        {
            _Run.Append(new TabChar());

            return this;
        }

        public Interfaces.IRun SetBold()
        {
            // Properties are created only when missing so existing font, colour or style settings
            // survive.
            if (_Run.RunProperties == null)
                _Run.RunProperties = new RunProperties();

            _Run.RunProperties.Bold = new Bold();

            return this;
        }

        public Interfaces.IRun AddBreak()
        {
            _Run.Append(new Break());

            return this;
        }

        /*
         * In this routine "instruction" is a complete field command like "PAGE".  You can find the set of
         * field codes here:
         *    https://support.office.com/en-us/article/List-of-Field-Codes-In-Word-1ad6d91a-55a7-4a8d-b535-cf7888659a51?CorrelationId=d036426b-d066-48fa-baf1-0ebf83753600&ui=en-US&rs=en-US&ad=US
         *
         * This sort of stuff is available to people who use other tooling to build Word docs.  For example,
         * with reporting tools like SQL Server Report Builder you can directly fill in fields in the doc by
         * adding these fields.
         *
         * Here, the code above ("instruction") shows how you can create certain fields directly when you are
         * building the document.
         * */

        public Interfaces.IRun AddSimpleField(string instruction)
        {
            // Word computes the field's result when fields are updated, e.g. "PAGE" shows the
            // current page number. Inside a run the field is written as begin, instruction and end
            // characters; a simple field (fldSimple) may only stand beside runs.
            _Run.Append(new FieldChar { FieldCharType = FieldCharValues.Begin },
                new FieldCode { Space = SpaceProcessingModeValues.Preserve, Text = " " + instruction + " " },
                new FieldChar { FieldCharType = FieldCharValues.End });

            return this;
        }

        public Interfaces.IRun AddPageBreak()
        {
            // Implmentation from:
            // http://msdn.microsoft.com/en-us/library/office/hh453681(v=office.14).aspx#InsertAPageBreak

            Break pageBreak = new Break() { Type = BreakValues.Page };
            // A break of type Page starts a new page; a plain Break, as in AddBreak, only starts a
            // new line.
            _Run.Append(pageBreak);

            return this;
        }

        public void SetStyle(string styleName)
        {
            // The style joins the run's one properties element, which stays ahead of the text.
            RunProperties WPRunProperties = WPRun.RunProperties ?? (WPRun.RunProperties = new RunProperties());

            WPRunProperties.RunStyle = new RunStyle() { Val = styleName };
        }
    }
}
