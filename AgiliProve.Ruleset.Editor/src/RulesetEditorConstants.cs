using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor
{
    /// <summary>
    /// Settings shared by all editor panels: whether the ruleset may be edited, whether it is
    /// compared with another, the marker images and the tree selections kept per panel.
    /// </summary>
    public static class RulesetEditorConstants
    {
        public static bool IsEditable = true;
        public static bool IsDiffEnabled = false;
        public static Color clrTreeHighlight = Color.Yellow;

        private static Dictionary<string, string> selections = new Dictionary<string, string>();
        private static ImageList diffImages = null;

        /// <summary>
        /// One marker per DiffType value, at the index of that value, then the marker of grouping
        /// nodes last.
        /// </summary>
        public static ImageList DiffImages
        {
            get
            {
                if (diffImages == null)
                {
                    Color[] colors = { Color.Transparent, Color.OrangeRed, Color.Gold, Color.RoyalBlue, Color.MediumPurple };
                    diffImages = new ImageList();
                    int count = Enum.GetValues(typeof(DiffType)).Length;
                    for (int i = 0; i <= count; i++)
                    {
                        Bitmap bmp = new Bitmap(16, 16);
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.FillEllipse(new SolidBrush(i == count ? Color.LightGray : colors[i % colors.Length]), 3, 3, 10, 10);
                        }
                        diffImages.Images.Add(bmp);
                    }
                }
                return diffImages;
            }
        }

        public static void SaveSelection(string prefix, string path)
        {
            selections[prefix] = path;
        }

        public static string GetSelection(string prefix)
        {
            string path;
            return selections.TryGetValue(prefix, out path) ? path : null;
        }

        /// <summary>
        /// Puts the items under a root element on the clipboard in the given format; paste loads
        /// each child element of the root.
        /// </summary>
        private static void CopyToClipboard(string format, IEnumerable<IPersist> items, bool excludeUID)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("clipboard");
                foreach (IPersist item in items)
                {
                    item.DoSaveXML(writer, excludeUID);
                }
                writer.WriteEndElement();
            }
            Clipboard.SetData(format, sb.ToString());
        }

        public static void CopyToClipboard(string format, IPersist item, bool excludeUID)
        {
            CopyToClipboard(format, new IPersist[] { item }, excludeUID);
        }

        /// <summary>
        /// Copies the node's rule, condition, consequence or verification, or the whole list it
        /// holds, in the format that the panels paste from.
        /// </summary>
        public static void CopyToClipboard(TreeNode node, bool excludeUID)
        {
            object tag = node.Tag;
            if (tag is IRule || tag is List<IRule>) CopyToClipboard("GLX.Rule", AsList(tag), excludeUID);
            else if (tag is ICondition || tag is List<ICondition>) CopyToClipboard("GLX.Condition", AsList(tag), excludeUID);
            else if (tag is IConsequence || tag is List<IConsequence>) CopyToClipboard("GLX.Consequence", AsList(tag), excludeUID);
            else if (tag is IVerification || tag is List<IVerification>) CopyToClipboard("GLX.Verification", AsList(tag), excludeUID);
        }

        private static IEnumerable<IPersist> AsList(object tag)
        {
            return tag is IPersist ? new IPersist[] { (IPersist)tag } : (IEnumerable<IPersist>)tag;
        }
    }
}
