using log4net;
using Telsatra.Analyzer.Log;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BravoTia.AgiliProve.ExcelAddin.Helpers
{
    /// <summary>
    /// Helper class to convert rich text excel cells into HTML
    /// Supports:
    /// COLOR, BOLD, ITALIC, UNDERLINE
    /// </summary>
    [AnalyzeLogging]
    static class HtmlFormattingHelper
    {
        //Initialize logging object
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Character Formatting Styles
        /// </summary>
        private enum enumFormatType : int { Bold, Italic, Underline };

        /// <summary>
        /// Stack to process nested formatting styles
        /// </summary>
        private static Stack<enumFormatType> formatTypes = new Stack<enumFormatType>();

        /// <summary>
        /// Variable to track the start of bold text for purposes of color in body strings
        /// </summary>
        static bool boldOn = false;

        /// <summary>
        /// Variable to track the start of italic text for purposes of color in body strings
        /// </summary>
        static bool italicOn = false;

        /// <summary>
        /// Variable to track the start of underlined text for purposes of color in body strings
        /// </summary>
        static bool underlineOn = false;

        /// <summary>
        /// Variable to track the start of color in body strings
        /// </summary>
        static string colorCurrent = "NONE";

        /// <summary>
        /// StringBuilder class to hold HTML output during processing
        /// </summary>
        private static StringBuilder htmlText = new StringBuilder();

        /// <summary>
        /// Constants to use for html output of color and bold,italic,underline
        /// </summary>
        private const string htmlStart="<html><body>";
        private const string htmlEnd="</body></html>";
        private const string divStart="<div align=\"left\" style=\"min-height: 9pt; \">";
        private const string divEnd="</div>";
        private const string fontStartNoColor = "<font face=\"Arial\">";
        private const string fontStartColor = "<font face=\"Arial\" color=\"#{0}\">";
        private const string fontEnd="</font>";
        private const string spanStart="<span dir=\"ltr\" style=\"font-size:8pt\">";
        private const string spanEnd="</span>";


        /// <summary>
        /// Convert From Rich Excel Cell Value to HTML string
        /// </summary>
        /// <param name="myCell">Excel Cell Value</param>
        /// <returns>Formatted HTML string</returns>
        public static String Covert2Html(this Range myCell)
        {
            // Each call reuses the shared output buffer and the formatting stack, so any result
            // from an earlier call has to be taken as a string before calling again.
            _logger.Trace("Covert2Html::myCell(" + myCell.LogParam() + ")");

            //Clear output from previous use of this subroutine
            htmlText.Clear();

            //Set initial State of local working variables
            colorCurrent = "";
            // These flags are shared by all calls, so they are reset here. Otherwise the first
            // character would be compared against the state left by the previous cell.
            boldOn = false;
            italicOn = false;
            underlineOn = false;

            //Set Flag to indicate very first time in loop for formatting
            bool bFirst = true;

            //Move through Excel HTML Cell Value and create HTML string w/ text CR formatting
            //Get number of characters in cell
            int numChars = myCell.Characters[Type.Missing, Type.Missing].Count;
            
            //Append initial Divison and Font Tags for Page with working string
            htmlText.AppendLine(htmlStart);
            htmlText.Append(divStart);

            //Loop through string - foreach not supported
            for (int idxChars = 1; idxChars <= numChars; idxChars++) 
            {
                //Initialize Variables for Loop Iteration
                string strCurrent = "NONE";

                // Get the char for the next character.
                Characters currentChar = myCell.Characters[idxChars, 1];
                
                // Get the text of the next character.
                string curCharText = currentChar.Text;

                // Get the color for the next character.
                if (currentChar.Font.Color != 0)
                {
                    // A colour of 0 is never converted, so black text keeps "NONE" and is written
                    // with a font tag that has no colour attribute.
                    strCurrent = fnGetColor(currentChar.Font.Color.ToString());
                }

                // Set other formatting variables to current character
                dynamic bBold = currentChar.Font.Bold;
                dynamic bItalic = currentChar.Font.Italic;
                // Any underline style above zero counts as underlined, so each underline style
                // becomes a single <u> tag.
                dynamic iUnderline = currentChar.Font.Underline > 0;
                 
                //Member variables to track if we need to push new span text
                bool bColorChange = false;
                bool bFormatChange = false;

                //Check for change in Color between character iterations
                if (!colorCurrent.Equals(strCurrent))
                {
                    // On the first character this always fires, because colorCurrent starts as ""
                    // and strCurrent is never "". That makes the first non-newline character open
                    // the first font and span.
                    bColorChange = true;
                }

                //Check for change in Bold between character iterations
                if (bBold != boldOn) 
                {
                    bFormatChange = true;
                }

                //Check for change in Italic between character iterations
                if (bItalic != italicOn)
                {
                    bFormatChange = true;
                }

                //Check for change in Underline between character iterations
                if (iUnderline != underlineOn)
                {
                    bFormatChange = true;
                }

                //First look for CR character which will clear styles
                if (curCharText.Equals("\n"))
                {
                    //unwind formatting stack UpTo next CR
                    PopAll();

                    // Closing tags are written only once a font and span are open. A newline as
                    // the very first character has only the div before it, so only the font and
                    // span are opened here.
                    if (!bFirst)
                    {
                        // A newline ends the whole block. The span closes before the font and the
                        // font before the div, matching the order they were opened, and a fresh
                        // div starts the next line. The newline text itself is still appended by
                        // the switch below, inside the new block.
                        htmlText.Append(spanEnd);
                        htmlText.Append(fontEnd);
                        htmlText.AppendLine(divEnd);
                        htmlText.Append(divStart);

                    }

                    bFirst = false;
                    // After a newline the font and span are always reopened, even if colour and
                    // style did not change, because the old ones were closed with the previous
                    // div.
                    if (strCurrent.Equals("NONE"))
                    {
                        htmlText.Append(fontStartNoColor);
                    }
                    else
                    {
                        htmlText.Append(string.Format(fontStartColor, strCurrent));
                    }
                    htmlText.Append(spanStart);


                    // Every reopened span gets all of the current character's styles again,
                    // because PopAll just closed them all.
                    if (bBold == true)
                    {
                        htmlText.Append("<b>");
                        formatTypes.Push(enumFormatType.Bold);
                    }
                    if (bItalic == true)
                    {
                        htmlText.Append("<i>");
                        formatTypes.Push(enumFormatType.Italic);
                    }
                    if (iUnderline == true)
                    {
                        htmlText.Append("<u>");
                        formatTypes.Push(enumFormatType.Underline);
                    }


                }

                //If a color has changed then will require new Span Tag for formatting purposes
                else if (bColorChange)
                {
                    if (!bFirst)
                    {
                        //unwind formatting stack UpTo next CR
                        PopAll();
                        // PopAll runs before the span and font close, so b, i and u tags end
                        // inside the span that contains them.
                        htmlText.Append(spanEnd);
                        htmlText.Append(fontEnd);
                    }

                    bFirst = false;
                    if (strCurrent.Equals("NONE"))
                    {
                        htmlText.Append(fontStartNoColor);
                    }
                    else
                    {
                        htmlText.Append(string.Format(fontStartColor, strCurrent));
                    }
                    htmlText.Append(spanStart);

                    if (bBold == true)
                    {
                        htmlText.Append("<b>");
                        formatTypes.Push(enumFormatType.Bold);
                    }
                    if (bItalic == true)
                    {
                        htmlText.Append("<i>");
                        formatTypes.Push(enumFormatType.Italic);
                    }
                    if (iUnderline == true)
                    {
                        htmlText.Append("<u>");
                        formatTypes.Push(enumFormatType.Underline);
                    }
                }

                //Format has changed but no new font required
                else if (bFormatChange)
                {
                    //unwind formatting stack UpTo next CR
                    PopAll();

                    // Only the style changed, so the font stays open and just the span restarts.
                    // This keeps the nesting font > span > b/i/u balanced.
                    htmlText.Append(spanEnd);
                    htmlText.Append(spanStart);
                    if (bBold == true)
                    {
                        htmlText.Append("<b>");
                        formatTypes.Push(enumFormatType.Bold);
                    }
                    if (bItalic == true)
                    {
                        htmlText.Append("<i>");
                        formatTypes.Push(enumFormatType.Italic);
                    }
                    if (iUnderline == true)
                    {
                        htmlText.Append("<u>");
                        formatTypes.Push(enumFormatType.Underline);
                    }

                }

                //Check other html character symbols that we do not want to display without encoding them
                switch (curCharText)
                {
                    case "<":
                        htmlText.Append("&lt;");
                        break;

                    case ">":
                        htmlText.Append("&gt;");
                        break;

                    case " ":
                        // Spaces become &nbsp; so runs of several spaces are not collapsed when
                        // the HTML is shown.
                        htmlText.Append("&nbsp;");
                        break;

                    default:
                        htmlText.Append(curCharText);
                        break;
                }

                //Invariant value not defined until now
                boldOn = bBold;
                // The current character's state is stored only after its text is written. The next
                // character is compared against these values to decide whether tags must change.
                italicOn = bItalic;
                underlineOn = iUnderline;
                colorCurrent = strCurrent;
            }
            
            //Close all opened startTags
            PopAll();
            // The final closings follow the same order as a line break: style tags, then span,
            // font, div and the page end.
            htmlText.Append(spanEnd);
            htmlText.Append(fontEnd);
            htmlText.AppendLine(divEnd);
            htmlText.AppendLine(htmlEnd);

            //Cast to string and return to caller
            return htmlText.ToString();
        }

        /// <summary>
        /// Removes all formatting styles from the output queue
        /// </summary>
        private static void PopAll()
        {
            _logger.Trace("PopAll::");
            // Popping returns tags in the reverse of the order they were pushed. Opening order is
            // b, i, u, so closing order is u, i, b, which keeps the tags properly nested. On an
            // empty stack nothing is written.
            while (formatTypes.Count > 0)
            {
                switch (formatTypes.Pop())
                {
                    case enumFormatType.Bold:
                        htmlText.Append("</b>");
                        break;
                    case enumFormatType.Italic:
                        htmlText.Append("</i>");
                        break;
                    case enumFormatType.Underline:
                        htmlText.Append("</u>");
                        break;
                }
            }
        }


        /// <summary>
        /// Converts an Excel color value (BGR order) into an HTML hex color (RGB order)
        /// </summary>
        /// <param name="strColor">Excel color value as a string</param>
        /// <returns>Six digit hex color</returns>
        public static string fnGetColor(string strColor)
        {
            _logger.Trace("fnGetColor::strColor(" + strColor.LogParam() + ")");

            //Convert to Hex
            string strHexBase = ("000000" + int.Parse(strColor).ToString("X"));
            // Excel keeps colours as a number with red in the low byte. Padding with six zeros and
            // keeping the last six hex digits always gives exactly six digits. For example, 255
            // becomes "FF", then "000000FF", then "0000FF".
            string strHex = strHexBase.Substring(strHexBase.Length - 6);

            string strR = strHex.Substring(0, 2);
            string strG = strHex.Substring(2, 2);
            string strB = strHex.Substring(4);

            // Swaps the first and last byte pairs to put the colour into HTML RGB order. For
            // example, "0000FF" becomes "FF0000", so 255 comes out as red.
            return (strB + strG + strR);
        }
    }
}
