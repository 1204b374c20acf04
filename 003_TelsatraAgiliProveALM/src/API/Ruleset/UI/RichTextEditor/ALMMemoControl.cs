/*
 * Hosts a Telerik rich text editor that loads and saves an ALM entity's HTML memo field, moving
 * embedded images to and from the entity's attachments. Setup reads the field through
 * ISystemEntitySupport and downloads the entity's attachments so that placeholder image paths can
 * be rewritten to local files. It then imports the HTML into the editor with fixed font, spacing
 * and page settings. GetAlmString goes the other way: it exports HTML, uploads each inline image
 * that no existing attachment matches by MD5 hash, and writes a placeholder path back into the
 * tag. Both directions use the per-entity attachment state that Setup resets, so Setup has to run
 * before GetAlmString.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telerik.WinForms.Documents.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.RichTextEditor.UI;
using Telerik.WinForms.Documents.FormatProviders.Html;
using Telerik.WinForms.Documents.FormatProviders.Txt;
using Telerik.WinForms.Documents.Layout;
using Document = Telerik.WinForms.Documents.Model.RadDocument;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Telerik.WinForms.Documents.Model.Styles;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor
{
    /// <summary>
    /// Pairs the editor with a ribbon toolbar and ruler, and keeps a cache of the entity's
    /// attachments (local folder, name prefix, content hashes) between loading and saving.
    /// </summary>
    public class ALMMemoControl : UserControl
    {
        /// <summary>
        /// Selects which OTA entity supplies the attachment factory, the attachment name prefix and
        /// the folder name under the attachment root; Unknown matches none of those switch cases.
        /// </summary>
        public enum MemoEditorType
        {
            Unknown,
            Requirement,
            Test,
            DesignStep,
            TestSet,
            Run,
            Step,
            Defect
        }
        /// <summary>
        /// Connection used to find the domain/project pair and, when the entity has no attachments,
        /// the requirement factory.
        /// </summary>
        private TDConnection _otaTDConn = null;
        private ISystemEntitySupport _systemEntitySupport = null;
        private IAlmHelper _almHelper = null;
        private MemoEditorType _editorType = MemoEditorType.Unknown;
        private string _fieldName = null;
        /// <summary>
        /// Page width in inches; it is converted with Unit.InchToDip wherever the section page size
        /// is set.
        /// </summary>
        private double _pageWidth = 4;

        /// <summary>
        /// Local folder the entity's attachments are downloaded into, filled by Attachment.Load or
        /// built under the attachment root; images are written here before upload.
        /// </summary>
        private string _entityPath = "";
        /// <summary>
        /// The ...\Attach directory shared by all entities; Setup clears it only when the
        /// domain/project pair differs from _lastDomainProject, otherwise it is reused.
        /// </summary>
        private string _attachmentRootPath = "";
        private string _lastDomainProject = "";
        private string _id = "";
        private AttachmentFactory _otaAttachmentFactory = null;
        /// <summary>
        /// One entry per attachment currently on the entity, rebuilt by LoadAllAttachments and
        /// searched by ParseImage to avoid uploading the same image twice.
        /// </summary>
        private List<AttachInfo> _attachInfos = new List<AttachInfo>();
        /// <summary>
        /// Prefix such as "REQ_42_" that stored attachment names carry; base names are the text
        /// after it.
        /// </summary>
        private string _attachPrefix = "";
        private MD5 MD5Alg = MD5.Create();
        private bool _readOnly = false;

        private IContainer components = null;
        private RadRichTextEditorRuler radRichTextEditorRuler1;
        private RadRichTextEditor Editor;
        private CustomRibbonBar customRibbonBar1;

        /// <summary>
        /// Setting the width resizes the current document's sections at once; the height stays
        /// fixed at 11 inches.
        /// </summary>
        public double PageWidth
        {
            get { return _pageWidth; }
            set
            {
                _pageWidth = value;
                Editor.Document.SectionDefaultPageSize = new Telerik.WinControls.RichTextEditor.UI.Size() { Width = Telerik.WinForms.Documents.Model.Unit.InchToDip(_pageWidth), Height = Telerik.WinForms.Documents.Model.Unit.InchToDip(11) };
            }
        }
        /// <summary>
        /// Read-only disables the whole ribbon bar as well as editing in the editor.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                this.customRibbonBar1.Enabled = !_readOnly;
                Editor.IsReadOnly = _readOnly;
            }
        }

        public bool ToolbarExpanded
        {
            get
            {
                return customRibbonBar1.Expanded;
            }
            set
            {
                customRibbonBar1.Expanded = value;
            }
        }

        public ALMMemoControl()
        {
            InitializeComponent();
        }

        public void ForceEditorFocus()
        {
            Editor.Focus();
        }

        public RadRichTextEditor GetEditor()
        {
            return Editor;
        }

        public string AttachmentLocation
        {
            get { return _entityPath; }
        }

        /// <summary>
        /// Order matters here: attachment state is reset, attachments are downloaded so the
        /// placeholder can be resolved, and only then is the HTML imported, because the imported
        /// image paths must point at files that already exist. uiScale is parsed as a float; empty
        /// or unparsable text leaves the 1.5 scale factor.
        /// </summary>
        public void Setup(TDConnection otaTDConn, ISystemEntitySupport systemEntitySupport, MemoEditorType editorType, string fieldName, double pageWidth = 4, string uiScale = "")
        {
            _otaTDConn = otaTDConn;
            _systemEntitySupport = systemEntitySupport;
            _almHelper = ((IALMSystemSupport)systemEntitySupport.RulesetContext.SystemSupport).AlmHelper;
            _editorType = editorType;
            _fieldName = fieldName;
            _pageWidth = pageWidth;

            // A different domain/project pair cannot reuse the cached attachment root, so it is
            // cleared and found again in LoadAllAttachments.
            if (!(_otaTDConn.DomainName + "/" + _otaTDConn.ProjectName).Equals(_lastDomainProject))
            {
                _attachmentRootPath = null;
            }
            _entityPath = null;
            _id = "";
            _otaAttachmentFactory = null;
            _attachInfos.Clear();
            _attachPrefix = "";

            string txt = systemEntitySupport.GetFieldValue(fieldName);
            txt = AdjustAttachments(txt);

            // The previous document is disposed before the new one replaces it.
            Editor.Document.Dispose();

            var formatProvider = new HtmlFormatProvider();

            Editor.Document = formatProvider.Import(txt);
            // FlowNoWrap keeps lines from wrapping at the page width.
            Editor.Document.LayoutMode = DocumentLayoutMode.FlowNoWrap;
            Editor.Document.SectionDefaultPageSize = new Telerik.WinControls.RichTextEditor.UI.Size() { Width = Telerik.WinForms.Documents.Model.Unit.InchToDip(pageWidth), Height = Telerik.WinForms.Documents.Model.Unit.InchToDip(11) };


            Editor.DocumentInheritsDefaultStyleSettings = false;
            Editor.RichTextBoxElement.ChangeFontFamily(new Telerik.WinControls.RichTextEditor.UI.FontFamily("Arial"));
            Editor.RichTextBoxElement.ChangeFontSize(Telerik.WinForms.Documents.Model.Unit.PointToDip(8));

            var scaleFactor = new System.Drawing.SizeF(1.5f, 1.5f);
            if (!string.IsNullOrEmpty(uiScale))
            {
                float scale = 1.5f;
                if (float.TryParse(uiScale, out scale))
                {
                    scaleFactor = new System.Drawing.SizeF(scale, scale);
                }
            }
            Editor.ScaleFactor = scaleFactor;


            // Imported HTML paragraphs get the Normal style; zeroing its spacing and setting Arial
            // 8 pt makes the memo match the font set on the editor above.
            var normalStyleDef = Editor.Document.StyleRepository["Normal"];
            normalStyleDef.ParagraphProperties.SpacingBefore = 0;
            normalStyleDef.ParagraphProperties.SpacingAfter = 0;
            normalStyleDef.ParagraphProperties.AutomaticSpacingAfter = false;
            normalStyleDef.ParagraphProperties.AutomaticSpacingBefore = false;
            SpanProperties spanProperties = normalStyleDef.SpanProperties;
            spanProperties.FontFamily = new Telerik.WinControls.RichTextEditor.UI.FontFamily("Arial");
            spanProperties.FontSize = 8;

            // NormalWeb exists only if the import created it, so it is looked up with
            // FirstOrDefault instead of the indexer used for Normal.
            var normalWebStyleDef = Editor.Document.StyleRepository.Where(o => o.Name.Equals("NormalWeb")).FirstOrDefault();
            if (normalWebStyleDef != null)
            {
                normalWebStyleDef.ParagraphProperties.SpacingBefore = 0;
                normalWebStyleDef.ParagraphProperties.SpacingAfter = 0;
                normalWebStyleDef.ParagraphProperties.AutomaticSpacingAfter = false;
                normalWebStyleDef.ParagraphProperties.AutomaticSpacingBefore = false;
                SpanProperties nmspanProperties = normalWebStyleDef.SpanProperties;
                nmspanProperties.FontFamily = new Telerik.WinControls.RichTextEditor.UI.FontFamily("Arial");
                nmspanProperties.FontSize = 8;
            }

            Editor.ChangeSectionPageMargin(new Telerik.WinForms.Documents.Layout.Padding(10, 10, 10, 10));

        }

        /// <summary>
        /// Fills _otaAttachmentFactory, _id and _attachPrefix from the OTA object the ALM helper
        /// holds for the current entity type. Steps take their id from the ST_ID field rather than
        /// Id. Unknown leaves all three unchanged.
        /// </summary>
        private void GetAttachmentFactory()
        {
            switch (_editorType)
            {
                case MemoEditorType.Requirement:
                    Req otaReq = ((AlmReqData)_almHelper.AlmReqData).GetOtaReq();
                    _otaAttachmentFactory = otaReq.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "REQ_" + _id + "_";
                    break;

                case MemoEditorType.Test:
                    Test otaTest = ((AlmTestData)_almHelper.AlmTestData).GetOtaTest();
                    _otaAttachmentFactory = otaTest.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "TEST_" + _id + "_";
                    break;

                case MemoEditorType.DesignStep:
                    DesignStep otaDesignStep = ((AlmTestData)_almHelper.AlmTestData).GetOtaDesignStep();
                    _otaAttachmentFactory = otaDesignStep.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "DESSTEPS_" + _id + "_";
                    break;

                case MemoEditorType.TestSet:
                    TestSet otaTestset = ((AlmTestSetData)_almHelper.AlmTestSetData).GetOtaTestSet();
                    _otaAttachmentFactory = otaTestset.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "TESTSET_" + _id + "_";
                    break;

                case MemoEditorType.Run:
                    Run otaRun = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun();
                    _otaAttachmentFactory = otaRun.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "RUN_" + _id + "_";
                    break;

                case MemoEditorType.Step:
                    Step otaStep = ((AlmRunData)_almHelper.AlmRunData).GetOtaStep();
                    _otaAttachmentFactory = otaStep.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.GetFieldValue("ST_ID").ToString();
                    _attachPrefix = "STEP_" + _id + "_";
                    break;

                case MemoEditorType.Defect:
                    Bug otaDefect = ((AlmDefectData)_almHelper.AlmDefectData).GetOtaDefect();
                    _otaAttachmentFactory = otaDefect.Attachments as AttachmentFactory;
                    _id = _systemEntitySupport.Id;
                    _attachPrefix = "BUG_" + _id + "_";
                    break;
                default:
                    break;
            }
        }


        private string AdjustAttachments(string txt)
        {
            LoadAllAttachments();

            if (!string.IsNullOrWhiteSpace(_entityPath))
            {
                txt = txt.Replace("file://[IMAGE_BASE_PATH_PLACEHOLDER]", _entityPath + "\\" + _attachPrefix);
            }

            return txt;
        }

        /// <summary>
        /// Rebuilds _attachInfos and downloads every attachment, setting _entityPath as a side
        /// effect. If the entity has none, the folder is built as root\FOLDER\id\ and created on
        /// disk. To find the root, it uses an attachment of the first requirement in the
        /// requirement factory; if that requirement also has no attachments, an exception is
        /// thrown.
        /// </summary>
        private void LoadAllAttachments()
        {
            _attachInfos.Clear();
            GetAttachmentFactory();


            // OTA lists are 1-based, so the loop runs from 1 to Count inclusive.
            List attachList = _otaAttachmentFactory.NewList("[force_refresh]");
            for (int i = 1; i <= attachList.Count; i++)
            {
                Attachment ot = (Attachment)attachList[i];
                string fileName = ((IAttachment3)ot)[0];

                // Load downloads the file and writes the folder it used into _entityPath, which
                // the next line reads the file from.
                ot.Load(true, ref _entityPath);

                _attachInfos.Add(new AttachInfo()
                {
                    FileName = fileName,
                    BaseName = fileName.GetTextAfter(_attachPrefix),
                    MD5 = Convert.ToBase64String(MD5Alg.ComputeHash(File.ReadAllBytes(_entityPath + "\\" + fileName)))
                });
                // The root is taken from the first downloaded attachment and kept for later Setup
                // calls on the same connection.
                if (string.IsNullOrEmpty(_attachmentRootPath))
                {
                    _attachmentRootPath = _entityPath.GetTextBefore("\\Attach") + "\\Attach";
                }
            }

            // It is possible there are no attachments for the entity the memo data is a part of;
            // find an existing attach directory through an attachment of the root requirement
            if (string.IsNullOrEmpty(_entityPath))
            {
                if (string.IsNullOrEmpty(_attachmentRootPath))
                {
                    ReqFactory otaReqFactory = (ReqFactory)_otaTDConn.ReqFactory;
                    Req req = (Req)otaReqFactory[0];

                    AttachmentFactory otaAttachmentFactory = (AttachmentFactory)req.Attachments;
                    List attachList2 = otaAttachmentFactory.NewList("[force_refresh]");
                    if (attachList2.Count > 0)
                    {
                        Attachment ot = (Attachment)attachList2[1];
                        string p = "";
                        ot.Load(true, ref p);
                        _attachmentRootPath = p.GetTextBefore("\\Attach") + "\\Attach";
                    }
                    else
                    {
                        throw new Exception("Error, requires atleast 1 attachment on root requirement");
                    }


                }
                // Built paths end in a backslash, and callers add one more before the file name.
                _entityPath = _attachmentRootPath + "\\" + GetEntityTypeFolderName() + "\\" + _id + "\\";
                if (!Directory.Exists(_entityPath)) Directory.CreateDirectory(_entityPath);
            }
        }
        /// <summary>
        /// Folder names mostly match the prefixes, except TestSet, which uses CYCLE here but
        /// TESTSET_ as its prefix.
        /// </summary>
        private string GetEntityTypeFolderName()
        {
            switch (_editorType)
            {
                case MemoEditorType.Requirement:
                    return "REQ";

                case MemoEditorType.Test:
                    return "TEST";

                case MemoEditorType.DesignStep:
                    return "DESSTEPS";

                case MemoEditorType.TestSet:
                    return "CYCLE";

                case MemoEditorType.Run:
                    return "RUN";

                case MemoEditorType.Step:
                    return "STEP";

                case MemoEditorType.Defect:
                    return "BUG";

                default:
                    return "UNKNOWN";
            }
        }


        /// <summary>
        /// Returns "" when the document holds only whitespace text. Otherwise it exports an HTML
        /// fragment with inline styles; the second StylesExportMode assignment (Inline) is the one
        /// in effect. Each image tag is cut out in turn, its data stored as an attachment, and the
        /// tag replaced by a placeholder form. Finally the quotes are stripped from font-family
        /// values and the attachment cache is reloaded so it includes any images just uploaded.
        /// </summary>
        public string GetAlmString()
        {
            var txtProvider = new TxtFormatProvider();

            var htmlProvider = new HtmlFormatProvider();

            /* http://docs.telerik.com/devtools/winforms/documents/indepth/formatproviders/htmlprovider/formatting/html-export-appearance-settings */

            htmlProvider.ExportSettings.StylesExportMode = StylesExportMode.Classes;
            htmlProvider.ExportSettings.ExportStyleMetadata = false;
            htmlProvider.ExportSettings.DocumentExportLevel = DocumentExportLevel.Fragment;
            htmlProvider.ExportSettings.ExportBoldAsStrong = true;
            htmlProvider.ExportSettings.ExportFontStylesAsTags = true;
            htmlProvider.ExportSettings.ExportItalicAsEm = true;
            htmlProvider.ExportSettings.ExportStyleMetadata = false;
            htmlProvider.ExportSettings.StyleRepositoryExportMode = StyleRepositoryExportMode.DontExportStyles;
            htmlProvider.ExportSettings.StylesExportMode = StylesExportMode.Inline;

            StringBuilder sb = new StringBuilder();

            string plainText = txtProvider.Export(Editor.Document);
            if (plainText.Trim().Length == 0) return "";
            string htmlText = htmlProvider.Export(Editor.Document);

            bool matchFound = true;
            while (matchFound)
            {
                // Finds the next tag opening; the second pattern then finds its end within the
                // text that starts at that tag, so m2.Index is relative to m.Index.
                Match m = Regex.Match(htmlText, @"<img (.*?) src=""");
                if (!m.Success)
                {
                    Console.WriteLine("No Match");
                    break;
                }
                Match m2 = Regex.Match(htmlText.Substring(m.Index), @""" />");
                if (!m2.Success)
                {
                    Console.WriteLine("No Match2");
                    break;
                }
                sb.Append(htmlText.Substring(0, m.Index));

                string imgTag = htmlText.Substring(m.Index, m2.Index + m2.Length);
                // The processed part is moved into sb and the search continues on the remainder,
                // so each image is handled once.
                htmlText = htmlText.Substring(m.Index + m2.Index + m2.Length);

                // The candidate name is built from the seconds and fractional seconds of the
                // current time; it is only used if the image is new.
                string fileNameUsed = ParseImage(imgTag, "RichContent_" + DateTime.Now.ToString("ssFFFFFF") + ".png");
                sb.Append(NewImageTag(imgTag, fileNameUsed));


            }
            sb.Append(htmlText ?? "");

            string innerHtml = ParseHTML(sb.ToString());
            LoadAllAttachments();


            return "<html>\r\n<body>\r\n" + innerHtml + "\r\n</body>\r\n</html>";

        }
        /// <summary>
        /// Removes the single quotes around font-family values, e.g. "font-family: 'Arial';"
        /// becomes "font-family: Arial;". Text outside those matches is copied unchanged.
        /// </summary>
        private string ParseHTML(string HTML)
        {
            int startIndex = 0;
            string searchString = @"font-family: '";
            string endSearchString = @"';";
            int searchStringLen = searchString.Length;
            int endSearchStringLen = endSearchString.Length;
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                int firstIndex = HTML.IndexOf(searchString, startIndex);
                if (firstIndex < 0)
                {
                    sb.Append(HTML.Substring(startIndex));
                    break;
                }
                sb.Append(HTML.Substring(startIndex, firstIndex - startIndex));
                sb.Append(@"font-family: ");
                startIndex = firstIndex + searchStringLen;
                firstIndex = HTML.IndexOf(endSearchString, startIndex);
                sb.Append(HTML.Substring(startIndex, firstIndex - startIndex));
                sb.Append(@";");
                startIndex = firstIndex + endSearchStringLen;
            }

            return sb.ToString();
        }

        public string GetRawText()
        {
            return Editor.Text;
        }

        /// <summary>
        /// Rebuilds an image tag pointing at the placeholder path plus the base name without the
        /// entity prefix, the inverse of AdjustAttachments. Attributes are found by splitting on
        /// spaces and keeping tokens with "="; width, height, border and alt values are copied with
        /// their quotes. A missing border becomes "0" and a missing alt becomes "graphic".
        /// </summary>
        private string NewImageTag(string oldTag, string baseName)
        {
            //<img src="memory-image-2.png" width="220" height="73" alt="Image description"/>
            string[] tags = oldTag.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string t in tags)
            {
                if (t.Contains("="))
                {
                    d.Add(t.GetTextBefore("="), t.GetTextAfter("="));
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.Append($"<img src=\"file://[IMAGE_BASE_PATH_PLACEHOLDER]{(baseName.Contains(_attachPrefix) ? baseName.GetTextAfter(_attachPrefix) : baseName)}\" ");
            if (d.ContainsKey("width")) sb.Append("width=" + d["width"] + " ");
            if (d.ContainsKey("height")) sb.Append("height=" + d["height"] + " ");
            if (d.ContainsKey("border")) sb.Append("border=" + d["border"] + " "); else sb.Append("border=\"0\" ");
            if (d.ContainsKey("alt")) sb.Append("alt=" + d["alt"] + "/>"); else sb.Append("alt=\"graphic\"/>");
            return sb.ToString();
        }
        /// <summary>
        /// Expects the src to be a data URI of the form prefix:type;encoding,payload and
        /// base64-decodes the text after the first comma. An image whose MD5 matches a loaded
        /// attachment reuses that attachment's base name. Otherwise the bytes are written into the
        /// entity folder and posted as a new file attachment. The returned name is the stored name
        /// minus the entity prefix.
        /// </summary>
        private string ParseImage(string imageTag, string fileName)
        {
            string imgData = imageTag.GetTextBetween("src=\"", "\"");
            string mimeType = imgData.GetTextBefore(":");
            imgData = imgData.GetTextAfter(":");
            string contentType = imgData.GetTextBefore(";");
            imgData = imgData.GetTextAfter(";");
            string encoding = imgData.GetTextBefore(",");
            imgData = imgData.GetTextAfter(",");
            byte[] newData = System.Convert.FromBase64String(imgData);
            String md5Text = Convert.ToBase64String(MD5Alg.ComputeHash(newData));
            AttachInfo ai = _attachInfos.Where(o => o.MD5.Equals(md5Text)).FirstOrDefault();
            if (ai != null)
            {
                return ai.BaseName;
            }
            else
            {
                string literalPath = $@"{_entityPath}\{fileName}";

                System.IO.File.WriteAllBytes(literalPath, newData);
                if (_otaAttachmentFactory == null)
                {
                    GetAttachmentFactory();
                }

                // AddItem with DBNull creates a new attachment; Post sends it to the server, and
                // Refresh reloads it so the stored name read below is current.
                Attachment nOtaAttachment = _otaAttachmentFactory.AddItem(DBNull.Value);
                nOtaAttachment.FileName = literalPath;
                // TDATT_FILE marks the attachment as a file.
                nOtaAttachment.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;

                nOtaAttachment.Post();
                nOtaAttachment.Refresh();
                return ((IAttachment3)nOtaAttachment)[0].GetTextAfter(_attachPrefix);
            }


        }

        /// <summary>
        /// Only top-level blocks of the first section are visited, so tables in other sections or
        /// nested inside other tables keep their layout. Each table gets a fixed layout with a
        /// fixed preferred width of NaN.
        /// </summary>
        public void MakeAllTablesFixed()
        {
            foreach (Telerik.WinForms.Documents.Model.Block block in Editor.Document.Sections.First().Blocks)
            {
                if (block is Telerik.WinForms.Documents.Model.Table)
                {
                    Telerik.WinForms.Documents.Model.Table t = block as Telerik.WinForms.Documents.Model.Table;
                    t.LayoutMode = Telerik.WinForms.Documents.Model.TableLayoutMode.Fixed;
                    t.PreferredWidth = new Telerik.WinForms.Documents.Model.TableWidthUnit(Telerik.WinForms.Documents.Model.TableWidthUnitType.Fixed, double.NaN);
                }
            }
        }

        /// <summary>
        /// Child controls are disposed through base.Dispose; components is only non-null if a
        /// designer adds components to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the ruler that hosts the editor and the ribbon bar bound to the same editor,
        /// stacking them as two docked controls. It also sets the toggle button at a fixed child
        /// path of the ribbon to On.
        /// </summary>
        private void InitializeComponent()
        {
            this.radRichTextEditorRuler1 = new RadRichTextEditorRuler();
            this.Editor = new RadRichTextEditor();
            this.customRibbonBar1 = new CustomRibbonBar();
            ((ISupportInitialize)(this.radRichTextEditorRuler1)).BeginInit();
            this.radRichTextEditorRuler1.SuspendLayout();
            ((ISupportInitialize)(this.Editor)).BeginInit();
            ((ISupportInitialize)(this.customRibbonBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // radRichTextEditorRuler1
            // 
            this.radRichTextEditorRuler1.AssociatedRichTextBox = this.Editor;
            this.radRichTextEditorRuler1.Controls.Add(this.Editor);
            this.radRichTextEditorRuler1.Dock = DockStyle.Fill;
            this.radRichTextEditorRuler1.Location = new System.Drawing.Point(0, 146);
            this.radRichTextEditorRuler1.Name = "radRichTextEditorRuler1";
            this.radRichTextEditorRuler1.Size = new System.Drawing.Size(881, 284);
            this.radRichTextEditorRuler1.TabIndex = 11;
            // 
            // Editor
            // 
            this.Editor.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.Editor.BorderColor = System.Drawing.Color.FromArgb(156, 189, 232);
            this.Editor.Location = new System.Drawing.Point(29, 29);
            this.Editor.Name = "Editor";
            this.Editor.SelectionFill = System.Drawing.Color.FromArgb(128, 78, 158, 255);
            this.Editor.Size = new System.Drawing.Size(851, 254);
            this.Editor.TabIndex = 2;
            // 
            // customRibbonBar1
            // 
            this.customRibbonBar1.ApplicationMenuStyle = ApplicationMenuStyle.BackstageView;
            this.customRibbonBar1.AssociatedRichTextEditor = this.Editor;
            this.customRibbonBar1.BuiltInStylesVersion = BuiltInStylesVersion.Office2013;
            this.customRibbonBar1.EnableKeyMap = false;
            this.customRibbonBar1.Location = new System.Drawing.Point(0, 0);
            this.customRibbonBar1.Name = "customRibbonBar1";
            this.customRibbonBar1.ShowLayoutModeButton = true;
            this.customRibbonBar1.Size = new System.Drawing.Size(881, 146);
            this.customRibbonBar1.StartButtonImage = null;
            this.customRibbonBar1.TabIndex = 10;
            this.customRibbonBar1.TabStop = false;
            this.customRibbonBar1.Text = "Form1";
            ((RadToggleButtonElement)(this.customRibbonBar1.GetChildAt(0).GetChildAt(6).GetChildAt(2))).ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            // 
            // ALMMemoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.radRichTextEditorRuler1);
            this.Controls.Add(this.customRibbonBar1);
            this.Name = "ALMMemoControl";
            this.Size = new System.Drawing.Size(881, 430);
            ((ISupportInitialize)(this.radRichTextEditorRuler1)).EndInit();
            this.radRichTextEditorRuler1.ResumeLayout(false);
            ((ISupportInitialize)(this.Editor)).EndInit();
            ((ISupportInitialize)(this.customRibbonBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /* General Memo Utilities */
        private class AttachInfo
        {
            /// <summary>
            /// Stored attachment name, including the entity prefix.
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// Stored name with the prefix removed; this is what image tags refer to.
            /// </summary>
            public string BaseName { get; set; }
            /// <summary>
            /// Base64 MD5 of the downloaded file bytes, compared with the hash of each exported
            /// image in ParseImage.
            /// </summary>
            public string MD5 { get; set; }
        }

    }
}
