using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Vml.Office;
using DocumentFormat.OpenXml.Wordprocessing;

using HtmlToOpenXml;

using Drawing = DocumentFormat.OpenXml.Drawing;
using DrawingGraphic = DocumentFormat.OpenXml.Drawing.Graphic;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

using Telsatra.CoreReporting.Interfaces;

//! @defgroup OpenXmlGroup Reporting using the OpenXml 2.0 Framework
//! @brief This module implements the @ref Telsatra.CoreReporting interface using Microsoft's OpenXml 2.0 reporting libraries.
namespace Telsatra.OpenXmlReporting
{
	internal class WordReport : IReport
    {
        private string _FilePath = null;
        private WordprocessingDocument _WPDocument = null;
        private Document _Doc = null;

        HeaderPart _HeaderPart = null;
        FooterPart _FooterPart = null;

        private bool _UseTemplate = true;

        /// <summary>Init New Word Document</summary>
        /// <param name="filePath">path to new file</param>
        /// <param name="useTemplate">True: apply Telsatra.OpenXmlReporting.Default.dotx: If not found apply embedded Default.dotx to new document</param>
        public void InitNewFile(string filePath, bool useTemplate = true)
        {
            this._FilePath = filePath;
            this._UseTemplate = useTemplate;
            string topDirectory = filePath.GetTextBeforeLast("\\");
            if (useTemplate)
            {
                //Look for the default document template distributed with this 
                //step library and use it if it is available.
                Assembly objAssembly = Assembly.GetExecutingAssembly();
                String[] mManifestResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                string pathToDefaultTemplateDotx = Assembly.GetExecutingAssembly().Location.GetTextBeforeLast("\\") + "\\" + "Default.dotx";
                bool templateExists = File.Exists(pathToDefaultTemplateDotx);
                if (templateExists)
                {
                    CreateWordDocumentUsingTemplateFile(pathToDefaultTemplateDotx, _FilePath);
                }
                else
                {
                    //See if the assembling contains the the Default.dotx file
                    bool embeddedDefaultDotxFound = Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("Telsatra.OpenXmlReporting.Default.dotx");
                    if (embeddedDefaultDotxFound)
                    {
                        CreateWordDocumentUsingEmbeddedTemplate(_FilePath);
                    }
                    else
                        throw new Exception("Couldn't find a valid 'Default.dotx'");
                }
            }
            else
            {
                // Without a template, the package, extended properties, main part and settings
                // part are built by hand. The settings part is needed later by AddTOC.
                this._WPDocument = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document);
                ExtendedFilePropertiesPart extendedFilePropertiesPart1 = _WPDocument.AddNewPart<ExtendedFilePropertiesPart>();
                GenerateExtendedFilePropertiesPart1Content(extendedFilePropertiesPart1);

                MainDocumentPart mainDocumentPart1 = _WPDocument.AddMainDocumentPart();
                GenerateMainDocumentPart1Content(mainDocumentPart1);

                DocumentSettingsPart documentSettingsPart = mainDocumentPart1.AddNewPart<DocumentSettingsPart>();
                // This Compatibility Setting is REQUIRED for Word 2007 To Make use of this library
                documentSettingsPart.Settings = new Settings(
                             new Compatibility(
                             new CompatibilitySetting()
                             {
                                 Name = CompatSettingNameValues.CompatibilityMode,
                                 Val = "14",
                                 Uri = "http://schemas.microsoft.com/office/word"
                             }));
            }

            //initial metadata
            _WPDocument.PackageProperties.Creator = "eApprove Reporting";
            // Applies to both creation paths, so a template's creator and dates are replaced.
            _WPDocument.PackageProperties.Modified = DateTime.Now;
            _WPDocument.PackageProperties.Created = DateTime.Now;
        }

        public bool IsActive { get { return _WPDocument != null; } }

        /// <summary>Closes Word Document</summary>
        /// <param name="protect">True: protect the document from editing</param>
        /// <param name="password">Password to protect document with. Only used when protect is True</param>
        public void Close(bool protect = false, string password = "Password")
        {
            if (protect)
            {
                // Protection must happen before Close, while the package is still writable.
                Security.ProtectWordDoc(this._WPDocument, password);
            }
            // Content is appended after the body's section properties, which must come last.
            SectionProperties bodySection = _Doc.Body.GetFirstChild<SectionProperties>();
            if (bodySection != null)
            {
                bodySection.Remove();
                _Doc.Body.Append(bodySection);
            }
            // After closing, the field is nulled so IsActive reports false. Any further call on
            // this instance fails.
            this._WPDocument.Close();
            this._WPDocument = null;
        }

        /// <summary>Add new paragraph to Word Document and insert a Page Break</summary>
        public void AddPageBreak()
        {
            IParagraph para = AddParagraph();
            para.AddRun().AddPageBreak();
        }

        /// <summary>Parses HTML Text into Table, Paragraph, Text.  Uses Html Snippet creator</summary>
        /// <param name="htmlText">text of html</param>
        /// <returns>IList of OpenXmlCompisiteElements</returns>
        internal IList<OpenXmlCompositeElement> ParseHtmlText(string htmlText)
        {
            HtmlConverter htmlConverter = new HtmlConverter(_WPDocument.MainDocumentPart);
            htmlConverter.ConsiderDivAsParagraph = true;
            return htmlConverter.Parse(htmlText);
        }

        /// <summary>Appends a new empty paragraph to the document body. </summary>
        /// <returns>IParagraph</returns>
        public IParagraph AddParagraph()
        {
            DocumentFormat.OpenXml.Wordprocessing.Paragraph para = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            _Doc.Body.Append(para);
            return new Paragraph(para);
        }
        
        /// <summary>Inserts and returns a new empty paragraph after the given paragraph. </summary>
        /// <returns>IParagraph</returns>
        public IParagraph AddParagraphAfter(IParagraph para)
        {
            DocumentFormat.OpenXml.Wordprocessing.Paragraph newPara = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            // The cast requires the paragraph to belong to this library's Paragraph type and to be
            // a direct child of the body.
            _Doc.Body.InsertAfter(newPara, ((Paragraph)para).WPPara);
            return new Paragraph(newPara);
        }

        /// <summary> Add a paragraph to a Word Document. </summary>
        /// <param name="textData">Text to be added to document.</param>
        /// <param name="formatInfo">Formatting of the text.</param>
        /// <returns>IParagraph</returns>
        public IParagraph AddParagraph(string textData, IFormatInfo formatInfo = null)
        {
            Paragraph para = (Paragraph)AddParagraph();
            para.AddRun(textData, formatInfo);
            return para;
        }

        /// <summary>Add a paragraph to a Word Document with a style applied.  This style should already exist. Styles are imported into word document when Default.dotx is copied into $ENGINEDIR$\bin</summary>
        /// <param name="textData">Text to be added to document.</param>
        /// <param name="styleName">String name of style to be applied to Paragraph.</param>
        /// <returns>IParagraph</returns>
        public IParagraph AddParagraphWithStyle(string textData, string styleName = "")
        {
            Paragraph para = (Paragraph)AddParagraph();
            // A null or empty style name leaves the paragraph unstyled. A named style that is not
            // defined in the document is shown by Word as the default style.
            if (styleName != null && styleName.Length>0)
            {
                ParagraphProperties paraProps = new ParagraphProperties();
                ParagraphStyleId style = new ParagraphStyleId() { Val = styleName };
                paraProps.Append(style);
                para.WPPara.Append(paraProps);
            }
            para.AddRun(textData);
            return para;
        }

        /// <summary>Generates the table and appends it to the document body.</summary>
        /// <param name="tbl">Table to add</param>
        public void AddBodyTable(ITable tbl)
        {
            ((Table)tbl).Generate();
            // Generate must run before WPTable is read, so that the table's rows exist when it is
            // appended.
            _Doc.Body.Append(((Table)tbl).WPTable);
        }

        /// <summary>Sets the page size of the last section of the document.</summary>
        /// <param name="widthInches">Width of page</param>
        /// <param name="heightInches">Height of page</param>
        /// <param name="Landscape">Landscape or no</param>
        public void SetPageSize(float widthInches, float heightInches, bool Landscape = false)
        {
            // Gets the Last SectionProperties
            DocumentFormat.OpenXml.OpenXmlElementList list = _Doc.Body.ChildElements;
            IEnumerable<SectionProperties> sectionPropertiesElements = list.OfType<SectionProperties>();
            // The body-level sectPr describes the last section. Last() throws if the body has
            // none.
            SectionProperties sectionProps = sectionPropertiesElements.Last();

            // Removes all PageSize Descendents...since there should be just one
            sectionProps.RemoveAllChildren<PageSize>();

            //replaces setting PageSize
            sectionProps.Append(new PageSize() { Width = (UInt32)(widthInches * 1440), Height = (UInt32)(heightInches * 1440), Orient = Landscape ? DocumentFormat.OpenXml.Wordprocessing.PageOrientationValues.Landscape : DocumentFormat.OpenXml.Wordprocessing.PageOrientationValues.Portrait });
        }

        /// <summary>Add a section break to the document for a particular Page Size.</summary>
        /// <param name="widthInches">Width of section</param>
        /// <param name="heightInches">Height of section</param>
        /// <param name="Landscape">Landscape or no</param>
        public void AddSectionBreak(float widthInches, float heightInches, bool Landscape = false)
        {
            //setup a paragraph to end the orginal section
            //Sets up a New SectionProperties to start a new section row new settings
            SectionProperties sectionProps = _Doc.Body.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>();

            // Requires at least one paragraph in the body; Last() throws on an empty sequence. The
            // break is placed at the most recent paragraph.
            DocumentFormat.OpenXml.Wordprocessing.Paragraph para =_Doc.Body.ChildElements.OfType<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Last();// we will use an existing paragraph to end the orginal section

            // Clone first so the copy keeps the original page settings. That copy ends the earlier
            // section, while the body-level section properties, resized below, govern everything
            // added afterwards.
            SectionProperties newSectionProps = (SectionProperties)sectionProps.Clone();

            //set the page size on the sectionProp
            sectionProps.RemoveAllChildren<PageSize>();
            // Inches to twips at 1440 per inch. Example: 11 in becomes 15840.
            sectionProps.Append(new PageSize() { Width = (UInt32)(widthInches * 1440), Height = (UInt32)(heightInches * 1440), Orient = Landscape ? DocumentFormat.OpenXml.Wordprocessing.PageOrientationValues.Landscape : DocumentFormat.OpenXml.Wordprocessing.PageOrientationValues.Portrait });
            
            //Sets the SectionProperties on a paragraph
            if(para.ParagraphProperties==null)
                para.ParagraphProperties = new ParagraphProperties();

            // A sectPr inside a paragraph's properties marks the end of a section; the section
            // carries the settings of the clone.
            para.ParagraphProperties.Append(newSectionProps); 
        }

        /// <summary>Adds a table of contents with a heading. The contents are updated when the document is opened.</summary>
        /// <param name="heading">Heading text of the table of contents</param>
        public void AddTOC(string heading)
        {
            IParagraph headingPara = AddParagraphWithStyle(heading, "TOCHeading");

            // The begin and end paragraphs must be added in this order with nothing between them,
            // or other content lands inside the field result.
            Paragraph beginPara = (Paragraph)AddParagraph();
            doParaTOCBegin(beginPara.WPPara);

            Paragraph endPara = (Paragraph)AddParagraph();
            doParaTOCEnd(endPara.WPPara);

            // let Word fill in the field when the document is opened
            Settings settings = _WPDocument.MainDocumentPart.DocumentSettingsPart.Settings;
            // Word recalculates fields on open, which fills the TOC in; until then the field has
            // no result. Relies on a DocumentSettingsPart, which both creation paths provide.
            settings.Append(new UpdateFieldsOnOpen() { Val = true });
        }

        private void doParaTOCEnd(DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara)
        {
            DocumentFormat.OpenXml.Wordprocessing.Run endRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            RunProperties endRunProps = new RunProperties();
            endRunProps.Append(new Bold());
            endRunProps.Append(new BoldComplexScript());
            endRunProps.Append(new NoProof());

            endRun.Append(endRunProps);
            // Closes the field opened by doParaTOCBegin. Without it the document has an
            // unterminated field.
            endRun.Append(new FieldChar() { FieldCharType = FieldCharValues.End });
            wpPara.Append(endRun);
        }

        private void doParaTOCBegin(DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara)
        {
            setupTOCBeginProperties(wpPara);

            // start of the field
            DocumentFormat.OpenXml.Wordprocessing.Run beginRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            RunProperties beginRunProps = new RunProperties();
            beginRunProps.Append(new Bold());
            beginRunProps.Append(new BoldComplexScript());
            beginRunProps.Append(new NoProof());
            beginRun.Append(beginRunProps);
            beginRun.Append(new FieldChar() { FieldCharType = FieldCharValues.Begin });

            // field instruction
            DocumentFormat.OpenXml.Wordprocessing.Run codeRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            RunProperties codeRunProps = new RunProperties();
            codeRunProps.Append(new Bold());
            codeRunProps.Append(new BoldComplexScript());
            codeRunProps.Append(new NoProof());
            FieldCode fieldCode = new FieldCode() { Space = SpaceProcessingModeValues.Preserve };
            fieldCode.Text = " TOC \\o \"1-3\" \\h \\z \\u ";
            codeRun.Append(codeRunProps);
            codeRun.Append(fieldCode);

            // separator between instruction and result
            DocumentFormat.OpenXml.Wordprocessing.Run separateRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            RunProperties separateRunProps = new RunProperties();
            separateRunProps.Append(new Bold());
            separateRunProps.Append(new BoldComplexScript());
            separateRunProps.Append(new NoProof());
            separateRun.Append(separateRunProps);
            separateRun.Append(new FieldChar() { FieldCharType = FieldCharValues.Separate });

            // A complex field must appear as begin, instruction, separate, then end. The end char
            // is added in a later paragraph, so the TOC result lies between these two paragraphs.
            wpPara.Append(beginRun);
            wpPara.Append(codeRun);
            wpPara.Append(separateRun);
        }

        private void setupTOCBeginProperties(DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara)
        {
            ParagraphProperties paraProps = new ParagraphProperties();
            ParagraphStyleId styleId = new ParagraphStyleId() { Val = "TOC1" };

            Tabs tabs = new Tabs();
            // A right tab at 9350 twips is about 6.49 in. That lines dot leaders and page numbers
            // up with the right edge of 6.5 in of text (8.5 in page minus two 1 in margins).
            tabs.Append(new TabStop() { Val = TabStopValues.Right, Leader = TabStopLeaderCharValues.Dot, Position = 9350 });

            ParagraphMarkRunProperties markRunProps = new ParagraphMarkRunProperties();
            markRunProps.Append(new NoProof());

            paraProps.Append(styleId);
            paraProps.Append(tabs);
            paraProps.Append(markRunProps);
            wpPara.Append(paraProps);
        }

        private void GenerateMainDocumentPart1Content(MainDocumentPart mainDocumentPart1)
        {
            // The listed prefixes are marked ignorable, so readers that do not know the 2010/2012
            // namespaces can still open the file.
            _Doc = new Document() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 w15 wp14" } };
            _Doc.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            _Doc.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            _Doc.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            _Doc.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            _Doc.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            _Doc.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            _Doc.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            _Doc.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            _Doc.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            _Doc.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            _Doc.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            _Doc.AddNamespaceDeclaration("w15", "http://schemas.microsoft.com/office/word/2012/wordml"); 
            _Doc.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            _Doc.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            _Doc.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
            _Doc.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            SectionProperties sectionProperties1 = new SectionProperties();
            // 12240 × 15840 twips is 8.5 × 11 in portrait. The margins of 1440 are 1 in each;
            // header and footer sit 720 (0.5 in) from the page edge.
            PageSize pageSize1 = new PageSize() { Width = (UInt32Value)12240U, Height = (UInt32Value)15840U, Orient = PageOrientationValues.Portrait };
            PageMargin pageMargin1 = new PageMargin() { Top = 1440, Right = (UInt32Value)1440U, Bottom = 1440, Left = (UInt32Value)1440U, Header = (UInt32Value)720U, Footer = (UInt32Value)720U, Gutter = (UInt32Value)0U };
            Columns columns1 = new Columns() { Space = "720" };
            DocGrid docGrid1 = new DocGrid() { LinePitch = 360 };
            sectionProperties1.Append(pageSize1);
            sectionProperties1.Append(pageMargin1);
            sectionProperties1.Append(columns1);
            sectionProperties1.Append(docGrid1);
            Body body = new Body();
            body.Append(sectionProperties1);
            _Doc.Append(body);

            mainDocumentPart1.Document = _Doc;
        }

        private void GenerateExtendedFilePropertiesPart1Content(ExtendedFilePropertiesPart extendedFilePropertiesPart1)
        {
            DocumentFormat.OpenXml.ExtendedProperties.Properties properties1 = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
            properties1.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
            Template template1 = new Template();
            template1.Text = "Normal.dotm";
            TotalTime totalTime1 = new TotalTime();
            totalTime1.Text = "1";
            Pages pages1 = new Pages();
            pages1.Text = "1";
            Words words1 = new Words();
            words1.Text = "0";
            Characters characters1 = new Characters();
            characters1.Text = "1";
            Application application1 = new Application();
            application1.Text = "Microsoft Office Word";
            DocumentSecurity documentSecurity1 = new DocumentSecurity();
            documentSecurity1.Text = "0";
            Lines lines1 = new Lines();
            lines1.Text = "1";
            Paragraphs paragraphs1 = new Paragraphs();
            paragraphs1.Text = "1";
            ScaleCrop scaleCrop1 = new ScaleCrop();
            scaleCrop1.Text = "false";

            HeadingPairs headingPairs1 = new HeadingPairs();

            // The Size attribute must equal the number of variants appended: 2 here and 1 in
            // vTVector2.
            DocumentFormat.OpenXml.VariantTypes.VTVector vTVector1 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Variant, Size = (UInt32Value)2U };

            DocumentFormat.OpenXml.VariantTypes.Variant variant1 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR1 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR1.Text = "Title";

            variant1.Append(vTLPSTR1);

            DocumentFormat.OpenXml.VariantTypes.Variant variant2 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTInt32 vTInt321 = new DocumentFormat.OpenXml.VariantTypes.VTInt32();
            vTInt321.Text = "1";

            variant2.Append(vTInt321);

            vTVector1.Append(variant1);
            vTVector1.Append(variant2);

            headingPairs1.Append(vTVector1);

            TitlesOfParts titlesOfParts1 = new TitlesOfParts();

            DocumentFormat.OpenXml.VariantTypes.VTVector vTVector2 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Lpstr, Size = (UInt32Value)1U };
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR2 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR2.Text = "";

            vTVector2.Append(vTLPSTR2);

            titlesOfParts1.Append(vTVector2);
            Company company1 = new Company();
            company1.Text = "Example Company";
            LinksUpToDate linksUpToDate1 = new LinksUpToDate();
            linksUpToDate1.Text = "false";
            CharactersWithSpaces charactersWithSpaces1 = new CharactersWithSpaces();
            charactersWithSpaces1.Text = "1";
            SharedDocument sharedDocument1 = new SharedDocument();
            sharedDocument1.Text = "false";
            HyperlinksChanged hyperlinksChanged1 = new HyperlinksChanged();
            hyperlinksChanged1.Text = "false";
            ApplicationVersion applicationVersion1 = new ApplicationVersion();
            applicationVersion1.Text = "15.0000";

            properties1.Append(template1);
            properties1.Append(totalTime1);
            properties1.Append(pages1);
            properties1.Append(words1);
            properties1.Append(characters1);
            properties1.Append(application1);
            properties1.Append(documentSecurity1);
            properties1.Append(lines1);
            properties1.Append(paragraphs1);
            properties1.Append(scaleCrop1);
            properties1.Append(headingPairs1);
            properties1.Append(titlesOfParts1);
            properties1.Append(company1);
            properties1.Append(linksUpToDate1);
            properties1.Append(charactersWithSpaces1);
            properties1.Append(sharedDocument1);
            properties1.Append(hyperlinksChanged1);
            properties1.Append(applicationVersion1);

            extendedFilePropertiesPart1.Properties = properties1;
        }
        
        /// <summary>Return Image Element</summary>
        /// <param name="relationshipId">Relationship Id</param>
        /// <param name="imageWidthEMU">Image Width</param>
        /// <param name="imageHeightEMU">Image Height</param>
        /// <returns>Drawing</returns>
        private DocumentFormat.OpenXml.Wordprocessing.Drawing GetImageElement(string relationshipId, long imageWidthEMU, long imageHeightEMU)
        {
            var element =
                 new DocumentFormat.OpenXml.Wordprocessing.Drawing(
                     new DW.Inline(
                         new DW.Extent() { Cx = imageWidthEMU, Cy = imageHeightEMU },
                         new DW.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DW.DocProperties()
                         {
                             Id = (UInt32Value)1U,
                             Name = "Picture 1"
                         },
                         new DW.NonVisualGraphicFrameDrawingProperties(
                             new Drawing.GraphicFrameLocks() { NoChangeAspect = true }),
                         new DrawingGraphic(
                             new Drawing.GraphicData(
                                 new PIC.Picture(
                                     new PIC.NonVisualPictureProperties(
                                         new PIC.NonVisualDrawingProperties()
                                         {
                                             Id = (UInt32Value)0U,
                                             Name = "New Bitmap Image.jpg"
                                         },
                                         new PIC.NonVisualPictureDrawingProperties()),
                                     new PIC.BlipFill(
                                         new Drawing.Blip(
                                             new Drawing.BlipExtensionList(
                                                 new Drawing.BlipExtension()
                                                 {
                                                     Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                 })
                                         )
                                         {
                                             Embed = relationshipId,
                                             CompressionState =
                                             Drawing.BlipCompressionValues.Print
                                         },
                                         new Drawing.Stretch(
                                             new Drawing.FillRectangle()
                                             )
                                     ),
                                     new PIC.ShapeProperties(
                                         new Drawing.Transform2D(
                                             new Drawing.Offset() { X = 0L, Y = 0L },
                                             new Drawing.Extents() { Cx = imageWidthEMU, Cy = imageHeightEMU }),
                                             new Drawing.PresetGeometry(
                                                 new Drawing.AdjustValueList()
                                                     )
                                             { Preset = Drawing.ShapeTypeValues.Rectangle }
                                         )
                                 )
                             )
                             { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }
                         )
                     )
                     {
                         DistanceFromTop = (UInt32Value)0U,
                         DistanceFromBottom = (UInt32Value)0U,
                         DistanceFromLeft = (UInt32Value)0U,
                         DistanceFromRight = (UInt32Value)0U,
                         EditId = "50D07946"
                     });
            return element;
        }

        private void AddDraftWatermark(Header header1, IParagraph para)
        {
            SdtBlock sdtBlock1 = new SdtBlock();

            SdtProperties sdtProperties1 = new SdtProperties();
            // The SDT block built here is never appended; only run1 reaches the paragraph.
            SdtId sdtId1 = new SdtId() { Val = -643433309 };

            SdtContentDocPartObject sdtContentDocPartObject1 = new SdtContentDocPartObject();
            DocPartGallery docPartGallery1 = new DocPartGallery() { Val = "Watermarks" };
            DocPartUnique docPartUnique1 = new DocPartUnique();

            sdtContentDocPartObject1.Append(docPartGallery1);
            sdtContentDocPartObject1.Append(docPartUnique1);

            sdtProperties1.Append(sdtId1);
            sdtProperties1.Append(sdtContentDocPartObject1);

            SdtContentBlock sdtContentBlock1 = new SdtContentBlock();

            DocumentFormat.OpenXml.Wordprocessing.Run run1 = new DocumentFormat.OpenXml.Wordprocessing.Run();

            RunProperties runProperties1 = new RunProperties();
            NoProof noProof1 = new NoProof();

            runProperties1.Append(noProof1);

            Picture picture1 = new Picture();

            // Shapetype 136 is the VML text-path shape; shape1 refers to it through Type
            // "#_x0000_t136".
            DocumentFormat.OpenXml.Vml.Shapetype shapetype1 = new DocumentFormat.OpenXml.Vml.Shapetype() { Id = "_x0000_t136", CoordinateSize = "21600,21600", OptionalNumber = 136, Adjustment = "10800", EdgePath = "m@7,l@8,m@5,21600l@6,21600e" };

            DocumentFormat.OpenXml.Vml.Formulas formulas1 = new DocumentFormat.OpenXml.Vml.Formulas();
            DocumentFormat.OpenXml.Vml.Formula formula1 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum #0 0 10800" };
            DocumentFormat.OpenXml.Vml.Formula formula2 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod #0 2 1" };
            DocumentFormat.OpenXml.Vml.Formula formula3 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum 21600 0 @1" };
            DocumentFormat.OpenXml.Vml.Formula formula4 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum 0 0 @2" };
            DocumentFormat.OpenXml.Vml.Formula formula5 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum 21600 0 @3" };
            DocumentFormat.OpenXml.Vml.Formula formula6 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "if @0 @3 0" };
            DocumentFormat.OpenXml.Vml.Formula formula7 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "if @0 21600 @1" };
            DocumentFormat.OpenXml.Vml.Formula formula8 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "if @0 0 @2" };
            DocumentFormat.OpenXml.Vml.Formula formula9 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "if @0 @4 21600" };
            DocumentFormat.OpenXml.Vml.Formula formula10 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "mid @5 @6" };
            DocumentFormat.OpenXml.Vml.Formula formula11 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "mid @8 @5" };
            DocumentFormat.OpenXml.Vml.Formula formula12 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "mid @7 @8" };
            DocumentFormat.OpenXml.Vml.Formula formula13 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "mid @6 @7" };
            DocumentFormat.OpenXml.Vml.Formula formula14 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum @6 0 @5" };

            formulas1.Append(formula1);
            formulas1.Append(formula2);
            formulas1.Append(formula3);
            formulas1.Append(formula4);
            formulas1.Append(formula5);
            formulas1.Append(formula6);
            formulas1.Append(formula7);
            formulas1.Append(formula8);
            formulas1.Append(formula9);
            formulas1.Append(formula10);
            formulas1.Append(formula11);
            formulas1.Append(formula12);
            formulas1.Append(formula13);
            formulas1.Append(formula14);
            DocumentFormat.OpenXml.Vml.Path path1 = new DocumentFormat.OpenXml.Vml.Path() { AllowTextPath = true, ConnectionPointType = ConnectValues.Custom, ConnectionPoints = "@9,0;@10,10800;@11,21600;@12,10800", ConnectAngles = "270,180,90,0" };
            DocumentFormat.OpenXml.Vml.TextPath textPath1 = new DocumentFormat.OpenXml.Vml.TextPath() { On = true, FitShape = true };

            DocumentFormat.OpenXml.Vml.ShapeHandles shapeHandles1 = new DocumentFormat.OpenXml.Vml.ShapeHandles();
            DocumentFormat.OpenXml.Vml.ShapeHandle shapeHandle1 = new DocumentFormat.OpenXml.Vml.ShapeHandle() { Position = "#0,bottomRight", XRange = "6629,14971" };

            shapeHandles1.Append(shapeHandle1);
            DocumentFormat.OpenXml.Vml.Office.Lock lock1 = new DocumentFormat.OpenXml.Vml.Office.Lock() { Extension = DocumentFormat.OpenXml.Vml.ExtensionHandlingBehaviorValues.Edit, TextLock = true, ShapeType = true };

            shapetype1.Append(formulas1);
            shapetype1.Append(path1);
            shapetype1.Append(textPath1);
            shapetype1.Append(shapeHandles1);
            shapetype1.Append(lock1);

            // rotation 315 draws the text diagonally, and the negative z-index puts it behind the
            // page text. It is centered on the margin area both ways.
            DocumentFormat.OpenXml.Vml.Shape shape1 = new DocumentFormat.OpenXml.Vml.Shape() { Id = "PowerPlusWaterMarkObject357831064", Style = "position:absolute;margin-left:0;margin-top:0;width:412.4pt;height:247.45pt;rotation:315;z-index:-251657216;mso-position-horizontal:center;mso-position-horizontal-relative:margin;mso-position-vertical:center;mso-position-vertical-relative:margin", OptionalString = "_x0000_s2049", AllowInCell = false, FillColor = "silver", Stroked = false, Type = "#_x0000_t136" };
            DocumentFormat.OpenXml.Vml.Fill fill1 =
                   new DocumentFormat.OpenXml.Vml.Fill()
                   {
                       Opacity = ".5"
                   };
            // With FitShape on, the 1pt size is scaled up to fill the 412.4pt × 247.45pt shape.
            DocumentFormat.OpenXml.Vml.TextPath textPath2 = new DocumentFormat.OpenXml.Vml.TextPath() { Style = "font-family:\"Calibri\";font-size:1pt", String = "DRAFT" };
            DocumentFormat.OpenXml.Vml.Wordprocessing.TextWrap textWrap1 = new DocumentFormat.OpenXml.Vml.Wordprocessing.TextWrap() { AnchorX = DocumentFormat.OpenXml.Vml.Wordprocessing.HorizontalAnchorValues.Margin, AnchorY = DocumentFormat.OpenXml.Vml.Wordprocessing.VerticalAnchorValues.Margin };

            shape1.Append(fill1);
            shape1.Append(textPath2);
            shape1.Append(textWrap1);

            picture1.Append(shapetype1);
            picture1.Append(shape1);

            run1.Append(runProperties1);
            run1.Append(picture1);

            ((Paragraph)para).WPPara.Append(run1);
        }
        

        /// <summary>Initializes the document with an embbeded template Document.</summary>
        /// <param name="outputPath">Output location for the new document</param> 
        private void CreateWordDocumentUsingEmbeddedTemplate(string outputPath)
        {
            using (Stream defaultDotxStream = System.Reflection.Assembly.GetExecutingAssembly().
                                              GetManifestResourceStream("Telsatra.OpenXmlReporting.Default.dotx"))
            {
                using (FileStream destStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    defaultDotxStream.CopyTo(destStream);
                }
            }

            // Opened only after the copy stream is disposed, so the file is complete and unlocked.
            this._WPDocument = WordprocessingDocument.Open(outputPath, true);

            // Change the document type to Document from Template.
            _WPDocument.ChangeDocumentType(WordprocessingDocumentType.Document);

            // Attach a template to the document.
            MainDocumentPart mainPart = _WPDocument.MainDocumentPart;   // assumes there is one MainDocumentPart
            DocumentSettingsPart settingPart
                = mainPart.DocumentSettingsPart;
            AttachedTemplate attachedTemplate
                = new AttachedTemplate() { Id = "relationId1" };
            settingPart.Settings.Append(attachedTemplate);
            Uri uri = new Uri("c:\\anything.dotx", UriKind.Absolute);
            // The relationship id must equal AttachedTemplate.Id, or the settings element points
            // at nothing.
            settingPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", uri, attachedTemplate.Id);
            _Doc = mainPart.Document;

            //Removes all childElements from the Body
            foreach (DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara in _Doc.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().ToList())
            {
                wpPara.RemoveAllChildren();
                wpPara.Remove();
            }

        }

        /// <summary>Initializes the document with an existing template Document.</summary>
        /// <param name="templatePath">Path to Template</param>
        /// <param name="outputPath">Output location for the new document</param>
        private void CreateWordDocumentUsingTemplateFile(string templatePath, string outputPath)
        {
            //create a copy of the template and open the copy 
            System.IO.File.Copy(templatePath, outputPath, true);
            this._WPDocument = WordprocessingDocument.Open(outputPath, true);

            // Change the document type to Document from Template.
            _WPDocument.ChangeDocumentType(WordprocessingDocumentType.Document);

            // Attach a template to the document.
            MainDocumentPart mainPart = _WPDocument.MainDocumentPart;   // assumes there is one MainDocumentPart
            DocumentSettingsPart settingPart = mainPart.DocumentSettingsPart;
            AttachedTemplate attachedTemplate
                = new AttachedTemplate() { Id = "relationId1" };
            settingPart.Settings.Append(attachedTemplate);
            Uri uri = new Uri("c:\\anything.dotx", UriKind.Absolute);
            settingPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", uri, attachedTemplate.Id);
            _Doc = mainPart.Document;

            //Removes all childElements from the Body
            foreach (DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara in _Doc.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().ToList())
            {
                wpPara.RemoveAllChildren();
                wpPara.Remove();
            }
        }


        /// <summary>Writes a few characters items to the document.</summary>
        private void DoSpecial()
        {
            Paragraph wordPara = (Paragraph)AddParagraph();
            DocumentFormat.OpenXml.Wordprocessing.Paragraph wpPara = wordPara.WPPara;
            wpPara.Append(
                // Write the opening bookmark tag. 
                    new DocumentFormat.OpenXml.Wordprocessing.BookmarkStart()
                    {
                        Name = "SampleBookmark",
                        Id = "0"
                    });

            // Write the text that is "Bookmarked". 
            DocumentFormat.OpenXml.Wordprocessing.Run wpRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            DocumentFormat.OpenXml.Wordprocessing.Text table = new DocumentFormat.OpenXml.Wordprocessing.Text()
            {
                Text = "I'm Bookmarked"
            };

            wpRun.Append(table);
            wpPara.Append(wpRun);

            // Write the closing bookmark tag. 
            wpPara.Append(
                new DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd()
                {
                    Id = "0"
                }
            );
        }

        public void AddAttachment(IParagraph para, string realFileName, string displayFileName, bool ForceAsFileOnly = false)
        {
            string fileName = realFileName;
            string extension = System.IO.Path.GetExtension(fileName);  
            DocumentFormat.OpenXml.Wordprocessing.Run objectRun = null;

            if (File.Exists(fileName))
            {
                //specific for creating a PDF...note the .zip reason below
                if (extension.Equals(".pdf"))
                {
                    AddObjectPdf(para, realFileName, displayFileName, ForceAsFileOnly);
                }
                else
                {
                    DocumentFormat.OpenXml.Packaging.MainDocumentPart mainPart = _Doc.MainDocumentPart;
                    // Each attachment gets its own generated PNG icon part, drawn with
                    // displayFileName.
                    ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
                    GenerateImage(imagePart, displayFileName);

                    string contentType = GetContentType(extension, ForceAsFileOnly);

                    // Office Open XML files are stored as embedded packages, binary Office formats
                    // as embedded objects. Every other extension, or ForceAsFileOnly, goes through
                    // the OLE wrapper below.
                    if (officeXmlExtensions.Contains(extension) && !ForceAsFileOnly)
                    {
                        EmbeddedPackagePart embedPackagePart = _Doc.MainDocumentPart.AddEmbeddedPackagePart(contentType);
                        using (FileStream embeddedPackageStream = new FileStream(fileName, FileMode.Open))
                        {
                            embedPackagePart.FeedData(embeddedPackageStream);
                        }

                        // Add Link to embedded package
                        objectRun = GetObjectRun(mainPart.GetIdOfPart(imagePart), mainPart.GetIdOfPart(embedPackagePart), extension, ForceAsFileOnly);
                    }
                    else if (officeBasicExtensions.Contains(extension) && !ForceAsFileOnly)
                    {
                        EmbeddedObjectPart embedObjectPart = _Doc.MainDocumentPart.AddEmbeddedObjectPart(contentType);                 
                        using (FileStream embeddedObjectStream = new FileStream(fileName, FileMode.Open))
                        {
                            embedObjectPart.FeedData(embeddedObjectStream);
                        }

                        // Add Link to embedded package
                        objectRun = GetObjectRun(mainPart.GetIdOfPart(imagePart), mainPart.GetIdOfPart(embedObjectPart), extension, ForceAsFileOnly);                        
                    }
                    else
                    {
                        StringBuilder errorMessages = null;
   
                        // if pdf...then create a zip file instead...
                        // from there on out treat it like a .zip file
                        if (extension.Equals(".pdf"))
                        {
                            string zipFileName = fileName + ".zip";

                            ZipArchive newFile = ZipFile.Open(zipFileName, ZipArchiveMode.Create);
                            newFile.CreateEntryFromFile(fileName, displayFileName);
                            newFile.Dispose();

                            contentType = GetContentType(zipFileName, ForceAsFileOnly);

                            fileName = zipFileName;
                        }

                        EmbeddedObjectPart embedObjectPart = _Doc.MainDocumentPart.AddEmbeddedObjectPart(contentType);
                        string binaryName = GetBinaryName(fileName);
                        // Builds an OLE binary at binaryName. Its content feeds the part only on
                        // success.
                        bool success = GenerateOleObject(fileName, binaryName, out errorMessages);

                        if (success)
                        {
                            using (FileStream embeddedObjectStream = new FileStream(binaryName, FileMode.Open))
                            {
                                embedObjectPart.FeedData(embeddedObjectStream);
                            }
                            try
                            {
                                // The binary has already been copied into the part, so the temp
                                // file is no longer needed.
                                File.Delete(binaryName);
                                // Add link for Ole Object
                                objectRun = GetObjectRun(mainPart.GetIdOfPart(imagePart), mainPart.GetIdOfPart(embedObjectPart), extension, ForceAsFileOnly);
                            }
                            catch (Exception ex)
                            {
                                //no action
                            }
                        }

                        //specific for creating a PDF...note the .zip reason below
                        if (fileName.EndsWith(".zip") && realFileName.EndsWith(".pdf"))
                        {   //don't want this one anymore...
                            File.Delete(fileName);
                        }
                    }

                    ((Paragraph)para).WPPara.AppendChild<DocumentFormat.OpenXml.Wordprocessing.Run>(objectRun);
                }
            }
        }

        private void AddObjectPdf(IParagraph para, string realFileName, string displayFileName, bool ForceAsFileOnly = false)
        {
            string fileName = realFileName;
            string extension = System.IO.Path.GetExtension(fileName);

            string zipFileName = GetZipName(fileName);
            DocumentFormat.OpenXml.Wordprocessing.Run objectRun = null;


            DocumentFormat.OpenXml.Packaging.MainDocumentPart mainPart = _Doc.MainDocumentPart;
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
            GenerateImage(imagePart, displayFileName);

            string contentType = GetContentType(extension, ForceAsFileOnly);

            // Add Ole Object for pdf
            // if pdf...then create a zip file instead...
            // from there on out treat it like a .zip file


            ZipArchive newFile = ZipFile.Open(zipFileName, ZipArchiveMode.Create);
            // The zip entry is named with displayFileName, so that name is what a reader sees when
            // the embedded package is opened.
            newFile.CreateEntryFromFile(fileName, displayFileName);
            newFile.Dispose();

            contentType = GetContentType(zipFileName, ForceAsFileOnly);

            EmbeddedObjectPart embedObjectPart2 = _Doc.MainDocumentPart.AddEmbeddedObjectPart(contentType);
            StringBuilder errorMessages;
            string binaryName = GetBinaryName(fileName);
            // The OLE payload is built from the zip, not from the pdf itself, while the icon and
            // ProgId are still chosen from the ".pdf" extension.
            bool success = GenerateOleObject(zipFileName, binaryName, out errorMessages);

            if (success)
            {
                using (FileStream embeddedObjectStream = new FileStream(binaryName, FileMode.Open))
                {
                    embedObjectPart2.FeedData(embeddedObjectStream);
                }
                try
                {
                    File.Delete(binaryName);
                    // Add link for Ole Object
                    objectRun = GetObjectRun(mainPart.GetIdOfPart(imagePart), mainPart.GetIdOfPart(embedObjectPart2), extension, ForceAsFileOnly);
                }
                catch (Exception ex)
                {
                    //no action
                }
            }

            ((Paragraph)para).WPPara.AppendChild<DocumentFormat.OpenXml.Wordprocessing.Run>(objectRun);

            // The zip exists only to feed GenerateOleObject and is removed after the part is
            // filled. If OLE creation failed, objectRun is null.
            File.Delete(zipFileName);
        }

        public void AddAttachment(IParagraph para, System.IO.Stream fileStream, string displayFileName, bool ForceAsFileOnly = false)
        {
            string tempDirectory = System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString();
            string tempFileName = tempDirectory + "\\" + displayFileName;

            string fullTempDirectory = System.IO.Path.GetFullPath(tempDirectory) + "\\";
            // Resolves the combined path and requires it to stay inside the new temp folder. A
            // name containing directory parts or ".." is rejected before anything is written.
            if (!System.IO.Path.GetFullPath(tempFileName).StartsWith(fullTempDirectory, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The attachment name must be a plain file name", nameof(displayFileName));

            // Each call gets its own GUID-named folder, so the file can keep its display name
            // without clashing with other attachments.
            System.IO.Directory.CreateDirectory(tempDirectory);
            System.IO.FileStream file = System.IO.File.Create(tempFileName);
            fileStream.CopyTo(file);
            file.Close();

            // The temporary copy must exist until the embedding reads it; it is removed only
            // afterwards.
            AddAttachment(para, tempFileName, displayFileName, ForceAsFileOnly);

            try
            {
                System.IO.File.Delete(tempFileName);
                // Directory.Delete without recursion succeeds only once the folder is empty, which
                // is why the file is deleted first.
                System.IO.Directory.Delete(tempDirectory);
            }
            catch (Exception ex)
            {
                //ignore...probably can't find file to delete
            }
        }

        private void GenerateImage(ImagePart imagePart, string fileName)
        {
            int w = 1200;
            int h = 800;

            Bitmap image = new Bitmap(w, h);
            // At 600 DPI the 1200 × 800 bitmap measures 2 × 1.33 in.
            image.SetResolution(600, 600);
            using (MemoryStream imageStream = new MemoryStream())
            {
                System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;
                // The first save writes a blank image. The second save after drawing starts again
                // at position 0 and overwrites it with at least as many bytes.
                image.Save(imageStream, format);
                imageStream.Position = 0;
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    // 0.3 in text at 600 DPI is about 180 px high.
                    using (System.Drawing.Font font = new System.Drawing.Font("Arial", 0.3f, FontStyle.Regular, GraphicsUnit.Inch))
                    {
                        // Rendering quality
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

                        // define the border around the image and where the icon and text will preside
                        int xOffset1 = w / 4;

                        // The icon fills x 300 to 900 and y 0 to 600, which is the middle half of
                        // the width and the top three quarters of the height.
                        graphics.DrawIcon(GetIcon(System.IO.Path.GetExtension(fileName)), new System.Drawing.Rectangle(new Point(xOffset1, 0), new System.Drawing.Size(w * 2 / 4, h * 3 / 4)));

                        // Draw the file name, centered in the image
                        StringFormat format2 = new StringFormat();
                        format2.Alignment = StringAlignment.Center;
                        // Center alignment about x = 600 centers the name horizontally. Its top
                        // edge starts at the vertical middle, y = 400.
                        graphics.DrawString(fileName, font, new SolidBrush(System.Drawing.Color.Black), new Point(image.Width / 2, image.Height / 2), format2);

                        // Save image to image part
                        image.Save(imageStream, format);
                        imageStream.Position = 0;
                        imagePart.FeedData(imageStream);
                    }
                }
            }
        }

        private string GetContentType(string extension, bool ForceAsFileOnly = false)
        {
            // ForceAsFileOnly always yields the generic OLE object type, matching the "Package"
            // ProgId.
            if (ForceAsFileOnly)
                return "application/vnd.openxmlformats-officedocument.oleObject";

            string type = null;
            // Matching is exact and case-sensitive; unlisted extensions fall back to the generic
            // OLE object type.
            switch (extension)
            {
                case ".doc":
                    type = "application/msword";
                    break;
                case ".docx":
                    type = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                    break;
                case ".xls":
                    type = "application/vnd.ms-excel";
                    break;
                case ".xlsx":
                    type = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    break;
                case ".vsd":
                    type = "application/vnd.visio";
                    break;
                case ".pptx":
                    type = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                    break;
                default:
                    type = "application/vnd.openxmlformats-officedocument.oleObject";
                    break;
            }
            return type;
        }

        /// <summary>Gets the Object Run</summary>
        /// <param name="imagePartId">Image Part Identifier. To allow image to be referenced in detailview.</param>
        /// <param name="objectPartId">Object part identifier. To allow object to be referenced in detailview.</param>
        /// <param name="extension">Type of object. (Can be .docx, .xlsx, .pptx, .doc, .xls, .vsd) Selects the ProgId.</param>
        /// <param name="ForceAsFileOnly">True: Return file in Embedded Object as file/object Only.  Like it was ZIPed up</param>
        /// <returns>Run</returns>
        private DocumentFormat.OpenXml.Wordprocessing.Run GetObjectRun(string imagePartId, string objectPartId, string extension, bool ForceAsFileOnly)
        {
            string shapeType = "_x0000_i";
            // Post-increment gives every object in the document its own shape and object id. The
            // counters are per instance, so they start again at 1025 and 1457162041 for each
            // report.
            int shapeIdNumber = shapeId++;
            int objectIdNumber = objectId++;

            EmbeddedObject embeddedObject = new EmbeddedObject() { DxaOriginal = "1531", DyaOriginal = "990" };
            // The _x0000_t75 shapetype is emitted only with the first embedded object; later
            // shapes refer to it by type. Emitting it twice produces an invalid document.
            if (!objectsPresent)
            {
                embeddedObject.Append(EmbeddedObjectInit());
                objectsPresent = true;
            }

            // The shape id must equal OleObject.ShapeId below so the OLE object is drawn with this
            // icon. 76.35pt × 49.45pt matches DxaOriginal/DyaOriginal (1531 × 990 twips ÷ 20).
            Shape shape = new Shape() { Id = shapeType + (shapeIdNumber).ToString(), Style = "width:76.35pt;height:49.45pt", Ole = null, Type = "#_x0000_t75" };
            ImageData imageData = new ImageData() { Title = "", RelationshipId = imagePartId };
            shape.Append(imageData);
            embeddedObject.Append(shape);

            string progId = GetProgId(extension, ForceAsFileOnly);

            OleObject oleObject = new OleObject()
            {
                Type = DocumentFormat.OpenXml.Vml.Office.OleValues.Embed,
                ProgId = progId,
                ShapeId = shapeType + (shapeIdNumber).ToString(),
                DrawAspect = DocumentFormat.OpenXml.Vml.Office.OleDrawAspectValues.Icon,
                ObjectId = "_" + (objectIdNumber).ToString(),
                Id = objectPartId
            };
            embeddedObject.Append(oleObject);

            DocumentFormat.OpenXml.Wordprocessing.Run embeddedObjectRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            embeddedObjectRun.Append(embeddedObject);

            return embeddedObjectRun;
        }

        /// <summary>Return Full Path to temp binary dir with a new Guid for uniqueness</summary>
        /// <param name="filePath">full path to file</param>
        /// <returns>string</returns>
        private string GetBinaryName(string filePath)
        {
            // The GUID prefix keeps concurrent or repeated calls on the same file name from
            // colliding in the temp folder.
            return System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString() + System.IO.Path.GetFileNameWithoutExtension(filePath) + ".bin";
        }

        /// <summary>Return Full Path to zip</summary>
        /// <param name="filePath">full path to file</param>
        /// <returns>string</returns>
        private string GetZipName(string filePath)
        {
            // The GUID prefix keeps each zip unique in the temp folder. The original extension is
            // kept, so "a.pdf" becomes "<guid>a.pdf.zip".
            return System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString() + System.IO.Path.GetFileName(filePath) + ".zip";
        }

        /// <summary>Generates the binary data which will be used to construct the embedded OLE object. Could be a pdf or office type file.</summary>
        /// <param name="filePath">Source file to inspect for creation of OleOject</param>
        /// <param name="outputBinaryName">Output filepath for destination bin file</param>
        /// <param name="errorMessages">Error messages to report if OLE object could not be created</param>
        /// <returns>False: failed to create OleObject</returns>
        private bool GenerateOleObject(string filePath, string outputBinaryName, out StringBuilder errorMessages)
        {
            bool success = false;
            // errorMessages is filled by the helper but not read here.
            success = OleObjectHelper.ExportOleFile(filePath, outputBinaryName, out errorMessages);
            if (showErrors)
            {
            }
            return success;
        }

        /// <summary>Returns the correct file icon Resource based on extension string</summary>
        /// <param name="extension">'.docx', '.jpg', etc</param>
        /// <returns>Icon</returns>
        private Icon GetIcon(string extension)
        {
            Icon icon = Telsatra.OpenXmlReporting.Properties.Resources.GeneratedFileIcon;
            switch(extension)            
            {
                case ".docx":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.docx;
                    break;
                case ".xlsx":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.xlsx;
                    break;
                case ".pptx":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.pptx;
                    break;
                case ".doc":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.doc;
                    break;
                case ".xls":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.xls;
                    break;
                case ".vsd":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.vsd;
                    break;
                case ".xml":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.xml;
                    break;
                case ".txt":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.txt;
                    break;
                case ".zip":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.zip;
                    break;
                case ".pdf":
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.pdf;
                    break; 
                default:
                    icon = Telsatra.OpenXmlReporting.Properties.Resources.GeneratedFileIcon;
                    break;
            }
            return icon;
        }

        // Creates VML for an embedded object which will be displayed as an icon or rendered in the docuemnt
        // This is only necessary to do once for each document.
        // Repeated calls for different icons do not require this step, and will result in an invalid document.
        private Shapetype EmbeddedObjectInit()
        {
            // The _x0000_t75 picture frame shapetype; the formulas below compute its edge path.
            DocumentFormat.OpenXml.Vml.Shapetype shapetype1 = new DocumentFormat.OpenXml.Vml.Shapetype() { Id = "_x0000_t75", CoordinateSize = "21600,21600", Filled = false, Stroked = false, OptionalNumber = 75, PreferRelative = true, EdgePath = "m@4@5l@4@11@9@11@9@5xe" };
            DocumentFormat.OpenXml.Vml.Stroke stroke1 = new DocumentFormat.OpenXml.Vml.Stroke() { JoinStyle = StrokeJoinStyleValues.Miter };

            DocumentFormat.OpenXml.Vml.Path path1 = new DocumentFormat.OpenXml.Vml.Path() { AllowGradientShape = true, ConnectionPointType = ConnectValues.Rectangle, AllowExtrusion = false };
            DocumentFormat.OpenXml.Vml.Office.Lock lock1 = new DocumentFormat.OpenXml.Vml.Office.Lock() { Extension = DocumentFormat.OpenXml.Vml.ExtensionHandlingBehaviorValues.Edit, AspectRatio = true };

            shapetype1.Append(stroke1);
            shapetype1.Append(GenerateFormulas());
            shapetype1.Append(path1);
            shapetype1.Append(lock1);
            return shapetype1;
        }

        //Creates formulas to be applied to Icon shape in Vml
        private Formulas GenerateFormulas()
        {
            DocumentFormat.OpenXml.Vml.Formulas formulas1 = new DocumentFormat.OpenXml.Vml.Formulas();
            DocumentFormat.OpenXml.Vml.Formula formula1 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "if lineDrawn pixelLineWidth 0" };
            DocumentFormat.OpenXml.Vml.Formula formula2 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum @0 1 0" };
            DocumentFormat.OpenXml.Vml.Formula formula3 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum 0 0 @1" };
            DocumentFormat.OpenXml.Vml.Formula formula4 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @2 1 2" };
            DocumentFormat.OpenXml.Vml.Formula formula5 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @3 21600 pixelWidth" };
            DocumentFormat.OpenXml.Vml.Formula formula6 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @3 21600 pixelHeight" };
            DocumentFormat.OpenXml.Vml.Formula formula7 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum @0 0 1" };
            DocumentFormat.OpenXml.Vml.Formula formula8 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @6 1 2" };
            DocumentFormat.OpenXml.Vml.Formula formula9 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @7 21600 pixelWidth" };
            DocumentFormat.OpenXml.Vml.Formula formula10 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum @8 21600 0" };
            DocumentFormat.OpenXml.Vml.Formula formula11 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "prod @7 21600 pixelHeight" };
            DocumentFormat.OpenXml.Vml.Formula formula12 = new DocumentFormat.OpenXml.Vml.Formula() { Equation = "sum @10 21600 0" };

            formulas1.Append(formula1);
            formulas1.Append(formula2);
            formulas1.Append(formula3);
            formulas1.Append(formula4);
            formulas1.Append(formula5);
            formulas1.Append(formula6);
            formulas1.Append(formula7);
            formulas1.Append(formula8);
            formulas1.Append(formula9);
            formulas1.Append(formula10);
            formulas1.Append(formula11);
            formulas1.Append(formula12);
            return formulas1;
        }

        // Gets the software that the presentation reader will use to interpret the opened embedded object.
        // Most commonly Microsoft Office products, but could be Adobe or Visio applications or any other which
        // are supported by Windows OLE.
        //
        // For more information check out the Object Linking and Embedding Windows-based applications documentation.
        // http://msdn.microsoft.com/en-us/library/ms686346(v=vs.85).aspx
        private string GetProgId(string extension, bool ForceAsFileOnly = false)
        {
            // "Package" is the OLE packager, which shows the file as an icon and opens it with its
            // own program.
            if (ForceAsFileOnly)
                return "Package";

            string extensionFilter = null;
            // Case-sensitive match. The ProgId decides which application a reader uses to open the
            // embedded object.
            switch (extension)
            {
                case ".doc":
                    extensionFilter = "Word.Document.8";
                    break;
                case ".docx":
                    extensionFilter = "Word.Document.12";
                    break;
                case ".xls":
                    extensionFilter = "Excel.Sheet.8";
                    break;
                case ".xlsx":
                    extensionFilter = "Excel.Sheet.12";
                    break;
                case ".vsd":
                    extensionFilter = "Visio.Drawing.11";
                    break;
                case ".pdf":
                    extensionFilter = "AcroExch.Document.DC";
                    break;

                case ".pptx":
                    extensionFilter = "PowerPoint.Show.12";
                    break;
                default:
                    extensionFilter = "Package";
                    break;
            }
            return extensionFilter;
        }
                
        /// <summary>Creates a word table.</summary>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="colCount">Number of columns</param>
        /// <param name="fixedLayout">Is this a fixed layout</param>
        /// <param name="colWidths">List of colWidths in inches where the number of colWidthds is equal to the col count.</param>
        /// <returns>Table object</returns>
        public ITable CreateTable(int rowCount, int colCount, bool fixedLayout, List<float> colWidths)
        {
            return new Table(rowCount,colCount,colWidths);
        }

        /// <summary>Creates a word table.</summary>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="colCount">Number of columns</param>
        /// <param name="fixedLayout">Is this a fixed layout</param>
        /// <returns>Table object</returns>
        public ITable CreateTable(int rowCount, int colCount, bool fixedLayout)
        {
            // Uses a fixed 6.5 in total width, which is the text width of a Letter page with 1 in
            // margins.
            return new Table(rowCount, colCount,6.5f);// inches default should not be used
        }

        /// <summary>Creates FormatInfo.</summary>
        /// <returns>IFormatInfo</returns>
        public IFormatInfo CreateFormatInfo()
        {
            return new FormatInfo();
        }

        /// <summary>Creates FormatInfo with the given settings.</summary>
        /// <returns>IFormatInfo</returns>
        public IFormatInfo CreateFormatInfo(string name, float size, bool bold, System.Drawing.Color color, Telsatra.CoreReporting.Interfaces.HighlightColorValues highlightColor)
        {
            return new FormatInfo() { Name = name, Size = size, Bold = bold, Color = color, HighlightColor = highlightColor };
        }

        /// <summary>[NOT USED WITH OpenXmlReporting] Copys formatting to a fomatInfo with a styleName.</summary>
        public void FormatAsStyle(string name, IFormatInfo formatInfo)
        {
        }

        private static readonly List<string> validImageExtensions =
            new List<string> { ".jpg", ".gif", ".png", ".tif", ".bmp", ".ico" };

        private static readonly List<string> officeXmlExtensions =
            new List<string> { ".docx", ".xlsx", ".pptx" };

        private static readonly List<string> officeBasicExtensions =
            new List<string> { ".doc", ".xls", ".vsd" };

        private static readonly List<string> validObjectExtensions =
            new List<string> { ".xml", ".txt", ".zip", ".pdf" };

        // initialize some counters with arbitrary values to simplify each image/object creation
        private int shapeId = 1025;
        private int objectId = 1457162041;

        // flag to indicate that an embedded object element has been created.
        // on first object, true will trigger EmbeddedObjectInit method
        private bool objectsPresent = false;
        private bool showErrors = false;

        /// <summary>Initialize Header Page Head/Empty Paragraph.</summary>
        /// <param name="addDraftWatermark">True: Add 'Draft' Watermark</param>
        /// <param name="addDraftHeader">True: Add 'Draft' Header</param>
        /// <returns></returns>
        public IParagraph InitializeHeader(bool addDraftWatermark = false, bool addDraftHeader = false)
        {
            //ensure there is only one HeaderPart
            if (_HeaderPart == null)
            {
                // On the first initialisation, header parts already in the document, such as those
                // from a template, are deleted. Later calls add a further header part and another
                // reference.
                _WPDocument.MainDocumentPart.DeleteParts(_WPDocument.MainDocumentPart.GetPartsOfType<HeaderPart>());
                foreach (HeaderReference oldHeaderReference in _Doc.Body.Descendants<HeaderReference>().ToList())
                    oldHeaderReference.Remove();
            }
            _HeaderPart = _WPDocument.MainDocumentPart.AddNewPart<HeaderPart>();
            Header header1 = new Header() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 w15 wp14" } };
            header1.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            header1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            header1.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            header1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            header1.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            header1.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            header1.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            header1.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            header1.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            header1.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            header1.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            header1.AddNamespaceDeclaration("w15", "http://schemas.microsoft.com/office/word/2012/wordml");
            header1.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            header1.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            header1.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
            header1.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            _HeaderPart.Header = header1;

            // Add Reference to Headerpart from SectionProps
            HeaderReference headerReference = new HeaderReference() { Type = HeaderFooterValues.Default, Id = _WPDocument.MainDocumentPart.GetIdOfPart(_HeaderPart) };
            // Attached to the first sectPr in the body, ahead of its page settings as the schema
            // orders them. Section breaks cloned before this call do
            // not get this header.
            _Doc.Body.GetFirstChild<SectionProperties>().PrependChild(headerReference);

            //create a first paragraph to return
            IParagraph paragraph = AddHeaderParagraph();

            if (addDraftHeader)
            {
                // The draft text is right-justified with fixed spacing between the marks.
                paragraph.AddRun("-- Draft --                    -- Draft --                    -- Draft --");
                paragraph.ParaJustification(enumJustificationValues.Right);
            }

            if (addDraftWatermark)
                AddDraftWatermark(header1, paragraph);

            return paragraph;
        }

        /// <summary>Add paragraph to header page.</summary>
        /// <returns>IParagraph</returns>
        public IParagraph AddHeaderParagraph()
        {
            if (_HeaderPart == null)
                throw new InvalidOperationException("The Header was not initialized");

            DocumentFormat.OpenXml.Wordprocessing.Paragraph para = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            IParagraph paragraph = new Paragraph(para);
            _HeaderPart.Header.Append(para);
            return paragraph;
        }

        /// <summary>Add a Table to the header.</summary>
        public void AddHeaderTable(ITable table)
        {
            if (_HeaderPart == null)
                throw new InvalidOperationException("The Header was not initialized");

            ((Table)table).Generate();
            // The table is generated before it is appended, as in the body.
            _HeaderPart.Header.Append(((Table)table).WPTable);
        }

        /// <summary>Enables the footer for this document. and Resets Footer to empty</summary>
        public void InitializeFooter()
        {
            _FooterPart = _WPDocument.MainDocumentPart.AddNewPart<FooterPart>();
            Footer footer1 = new Footer() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 w15 wp14" } };
            footer1.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            footer1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            footer1.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            footer1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            footer1.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            footer1.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            footer1.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            footer1.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            footer1.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            footer1.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            footer1.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            footer1.AddNamespaceDeclaration("w15", "http://schemas.microsoft.com/office/word/2012/wordml");
            footer1.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            footer1.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            footer1.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
            footer1.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            _FooterPart.Footer = footer1;

            // Add Reference to Footerpart from SectionProps
            FooterReference footerReference = new FooterReference() { Type = HeaderFooterValues.Default, Id = _WPDocument.MainDocumentPart.GetIdOfPart(_FooterPart) };
            // Earlier footer references are dropped, so only the newest footer part is used. Older
            // footer parts stay in the package.
            _Doc.Body.GetFirstChild<SectionProperties>().RemoveAllChildren<FooterReference>();
            _Doc.Body.GetFirstChild<SectionProperties>().PrependChild(footerReference);
        }

        /// <summary>Returns a Footer Paragraph.  This should be available from the InitializeFooter Call</summary>
        /// <returns>IParagraph</returns>
        public IParagraph AddFooterParagraph()
        {
            if (_FooterPart == null)
                throw new InvalidOperationException("The Footer was not initialized");

            DocumentFormat.OpenXml.Wordprocessing.Paragraph para = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            _FooterPart.Footer.Append(para);
            return new Paragraph(para);
        }

        /// <summary>Add table to the Footer. InitializeFooter must be called before this method is available.</summary>
        public void AddFooterTable(ITable table)
        {
            if (_FooterPart == null)
                throw new InvalidOperationException("The Footer was not initialized");

            ((Table)table).Generate();  
            _FooterPart.Footer.Append(((Table)table).WPTable);
        }

        /// <summary>Checks to see if embedded image can be in word doc based on the extension given in filename. </summary>
        /// <param name="filePath">File Path</param>
        public bool IsImageEmbeddable(string filePath)
        {
            string extension = filePath.GetTextAfterLast(".");
            // Comparison is case-insensitive, but only these spellings count; ".tif" is not
            // accepted here.
            switch (extension.ToUpper())
            {
                case "BMP":
                    return true;
                case "GIF":
                    return true;
                case "PNG":
                    return true;
                case "TIFF":
                    return true;
                case "JPG":
                    return true;
                case "JPEG":
                    return true;
                default:
                    return false;
            };
        }

        /// <summary>Gets the image extension type for the file path given</summary>
        /// <param name="filePath">File Path</param>
        ImagePartType GetImagePartType(string filePath)
        {
            string extension = filePath.GetTextAfterLast(".");
            // Only these extensions map to a part type; anything else throws before a part is
            // created.
            switch (extension.ToUpper())
            {
                case "BMP":
                    return ImagePartType.Bmp;
                case "GIF":
                    return ImagePartType.Gif;  
                case "PNG":
                    return ImagePartType.Png;
                case "TIFF":
                    return ImagePartType.Tiff;  
                case "JPG":
                    return ImagePartType.Jpeg;
                case "JPEG":
                    return ImagePartType.Jpeg;
                default:
                    throw new System.IO.InvalidDataException("File " + filePath + " has an unsupported image type extension");
            };
        }
       
        /// <summary>Adds an image from a file path to the document main content with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="filePath">The image file path to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddMainDocumentImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            // The file stream is handed on and disposed once the image has been added.
            using (FileStream imageFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                AddMainDocumentImage(para, filePath, imageFileStream, maxWidth, force);
            }
        }

        /// <summary>Adds an image from a Stream to the document main content with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="fileName">Name of the image</param>
        /// <param name="fileStream">Stream to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddMainDocumentImage(IParagraph para, string fileName, Stream fileStream, double maxWidth = 0, bool force = false)
        {
            // Resolved before any part is added, so an unsupported extension throws without
            // leaving an empty image part behind.
            ImagePartType imagePartType = GetImagePartType(fileName);

            MainDocumentPart mainPart = _WPDocument.MainDocumentPart;
            ImagePart imagePart = mainPart.AddImagePart(imagePartType);

            byte[] data;
            System.Drawing.Bitmap image = null;
            data = new byte[fileStream.Length];
            // Reads Length bytes from the stream's current position. The stream is expected to be
            // at its start, and a single Read call is assumed to fill the whole buffer.
            fileStream.Read(data, 0, data.Length);
            using (MemoryStream stream = new MemoryStream(data))
            {
                image = new System.Drawing.Bitmap(stream);
            }
            // Natural size in inches is pixels divided by DPI. Example: 1920 px at 96 DPI gives 20
            // in.
            double imageWidth = image.Width / image.HorizontalResolution;
            double imageHeight = image.Height / image.VerticalResolution;

            // if we exceed maximum image width preferred, scale it down and proportionately scale the image height
            if (force || (maxWidth != 0 && imageWidth > maxWidth))
            {
                // Ratio of natural width to maximum width; height is divided by the same ratio to
                // keep the aspect. Example: an 8 in × 6 in image with maxWidth 4 gives scale 2, so
                // it becomes 4 in × 3 in. With force set the image is also enlarged when it is
                // narrower than maxWidth.
                double scale = imageWidth / maxWidth;   // compute scale from width of pic to maximum image width

                imageWidth = maxWidth;                  // scale image width
                imageHeight /= scale;                   // scale image height
            }
        
            // image measurements are in English Metric Units
            // convert image width and height in inches to EMU
            const double emuPerInch = 914400.0;

            // EMU are 914400 per inch, so 2 in becomes 1828800. The cast truncates any fraction of
            // an EMU.
            long imageWidthEMU = (long)(imageWidth * emuPerInch);
            long imageHeightEMU = (long)(imageHeight * emuPerInch);

            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(imagePart.GetStream()))
            {
                writer.Write(data);
                writer.Flush();
            }
            ((Paragraph)para).AddWpDrawing(GetImageElement(mainPart.GetIdOfPart(imagePart), imageWidthEMU, imageHeightEMU));
        }

        /// <summary>Adds an image from a file path to the header with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="filePath">The image file path to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddHeaderImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            using (FileStream imageFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                AddHeaderImage(para,filePath, imageFileStream, maxWidth, force);
            }
        }

        /// <summary>Adds an image from a Stream to the header with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="fileName">Name of the image</param>
        /// <param name="fileStream">Stream to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddHeaderImage(IParagraph para, string fileName, Stream fileStream, double maxWidth = 0, bool force = false)
        {
            ImagePartType imagePartType = GetImagePartType(fileName);

            HeaderPart headerPart = _HeaderPart;
            ImagePart imagePart = headerPart.AddImagePart(imagePartType);

            byte[] data;
            System.Drawing.Bitmap image = null;
            data = new byte[fileStream.Length];
            fileStream.Read(data, 0, data.Length);
            // Rewinds the caller's stream after the copy so the caller can read it again.
            fileStream.Seek(0, System.IO.SeekOrigin.Begin);

            using (MemoryStream stream = new MemoryStream(data))
            {
                image = new System.Drawing.Bitmap(stream);
            }
            double imageWidth = image.Width / image.HorizontalResolution;
            double imageHeight = image.Height / image.VerticalResolution;

            // if we exceed maximum image width preferred, scale it down and proportionately scale the image height
            if (force || (maxWidth != 0 && imageWidth > maxWidth))
            {
                // Same proportional scaling as the main document image. Example: 10 in wide with
                // maxWidth 5 gives scale 2, so height is halved.
                double scale = imageWidth / maxWidth;   // compute scale from width of pic to maximum image width

                imageWidth = maxWidth;                  // scale image width
                imageHeight /= scale;                   // scale image height
            }

            // image measurements are in English Metric Units
            // convert image width and height in inches to EMU
            const double emuPerInch = 914400.0;

            // 914400 EMU per inch; 1.5 in becomes 1371600.
            long imageWidthEMU = (long)(imageWidth * emuPerInch);
            long imageHeightEMU = (long)(imageHeight * emuPerInch);

            using (BinaryWriter writer = new System.IO.BinaryWriter(imagePart.GetStream()))
            {
                writer.Write(data);
                writer.Flush();
            }
            ((Paragraph)para).AddWpDrawing(GetImageElement(headerPart.GetIdOfPart(imagePart), imageWidthEMU, imageHeightEMU));
        }

        /// <summary>Adds an image from a file path to the footer with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="filePath">The image file path to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddFooterImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            using (FileStream imageFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                AddFooterImage(para, filePath, imageFileStream, maxWidth, force);
            }
        }

        /// <summary>Adds an image from a Stream to the footer with maximum image size in inches.</summary>
        /// <param name="para">Paragraph to add parts/references to</param>
        /// <param name="filePath">Name of the image</param>
        /// <param name="fileStream">Stream to add to the document.</param>
        /// <param name="maxWidth">Maximum image size in inches.Image default height will be proportionately scaled.  If not given default is the image's size</param>
        public void AddFooterImage(IParagraph para, string filePath, System.IO.Stream fileStream, double maxWidth = 0, bool force = false)
        {
            ImagePartType imagePartType = GetImagePartType(filePath);

            FooterPart footerPart = _FooterPart;
            ImagePart imagePart = footerPart.AddImagePart(imagePartType);

            byte[] data; 
            System.Drawing.Bitmap image = null;
            data = new byte[fileStream.Length];
            fileStream.Read(data, 0, data.Length);
            // Rewinds the caller's stream after the copy so the caller can read it again.
            fileStream.Seek(0, System.IO.SeekOrigin.Begin);

            using (MemoryStream stream = new MemoryStream(data))
            {
                image = new System.Drawing.Bitmap(stream);
            }
            double imageWidth = image.Width / image.HorizontalResolution;
            double imageHeight = image.Height / image.VerticalResolution;

            // if we exceed maximum image width preferred, scale it down and proportionately scale the image height
            if (force || (maxWidth != 0 && imageWidth > maxWidth))
            {
                // Same proportional scaling. Example: 6 in wide with maxWidth 3 gives scale 2, so
                // 2 in of height becomes 1 in.
                double scale = imageWidth / maxWidth;   // compute scale from width of pic to maximum image width

                imageWidth = maxWidth;                  // scale image width
                imageHeight /= scale;                   // scale image height
            }

            // image measurements are in English Metric Units
            // convert image width and height in inches to EMU
            const double emuPerInch = 914400.0;

            // 914400 EMU per inch; 0.5 in becomes 457200.
            long imageWidthEMU = (long)(imageWidth * emuPerInch);
            long imageHeightEMU = (long)(imageHeight * emuPerInch);

            using (BinaryWriter writer = new System.IO.BinaryWriter(imagePart.GetStream()))
            {
                writer.Write(data);
                writer.Flush();
            }
            ((Paragraph)para).AddWpDrawing(GetImageElement(footerPart.GetIdOfPart(imagePart), imageWidthEMU, imageHeightEMU));
        }
    }
}
