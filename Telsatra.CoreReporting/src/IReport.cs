using System.Collections.Generic;
using System.IO;

namespace Telsatra.CoreReporting.Interfaces
{
    /// <summary>A report document being written: body, header and footer, tables, images and attachments.
    /// Sizes are in inches.</summary>
    public interface IReport
    {
        void InitNewFile(string filePath, bool useTemplate = true);
        void Close(bool protect = false, string password = "Password");

        IParagraph AddParagraph();
        IParagraph AddParagraph(string textData, IFormatInfo formatInfo = null);
        IParagraph AddParagraphAfter(IParagraph para);
        IParagraph AddParagraphWithStyle(string textData, string styleName = "");
        void AddPageBreak();

        ITable CreateTable(int rowCount, int colCount, bool fixedLayout);
        ITable CreateTable(int rowCount, int colCount, bool fixedLayout, List<float> colWidths);
        void AddBodyTable(ITable tbl);

        IFormatInfo CreateFormatInfo();
        IFormatInfo CreateFormatInfo(string name, float size, bool bold, System.Drawing.Color color, HighlightColorValues highlightColor);
        void FormatAsStyle(string name, IFormatInfo formatInfo);

        IParagraph InitializeHeader(bool addDraftWatermark = false, bool addDraftHeader = false);
        IParagraph AddHeaderParagraph();
        void AddHeaderTable(ITable table);
        void InitializeFooter();
        IParagraph AddFooterParagraph();
        void AddFooterTable(ITable table);

        bool IsImageEmbeddable(string filePath);
        void AddMainDocumentImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false);
        void AddMainDocumentImage(IParagraph para, string fileName, Stream fileStream, double maxWidth = 0, bool force = false);
        void AddHeaderImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false);
        void AddHeaderImage(IParagraph para, string fileName, Stream fileStream, double maxWidth = 0, bool force = false);
        void AddFooterImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false);
        void AddFooterImage(IParagraph para, string fileName, Stream fileStream, double maxWidth = 0, bool force = false);

        void AddAttachment(IParagraph para, string realFileName, string displayFileName, bool ForceAsFileOnly = false);
        void AddAttachment(IParagraph para, Stream fileStream, string displayFileName, bool ForceAsFileOnly = false);
    }

    public interface IParagraph
    {
        IRun AddRun(IFormatInfo formatInfo = null);
        IRun AddRun(string textData, IFormatInfo formatInfo = null);
        IRun AddBreak();
        void SetLineSpacing(int value);
        IParagraph ParaJustification(enumJustificationValues value);
        void AddTabStop(float position, enumTabStopValues location);
        IParagraph AddBookmark(string name);
        void SetStyle(string styleName);
        void AppendHtml(IReport rpt, string htmlData);
    }

    public interface IRun
    {
        IRun AddText(string textData, IFormatInfo formatInfo = null);
        IRun AddTab();
        IRun SetBold();
        IRun AddBreak();
        IRun AddSimpleField(string instruction);
        IRun AddPageBreak();
        void SetStyle(string styleName);
    }

    public interface IFormatInfo
    {
        string Name { get; set; }
        float Size { get; set; }
        bool Bold { get; set; }
        System.Drawing.Color Color { get; set; }
        HighlightColorValues HighlightColor { get; set; }
    }
}
