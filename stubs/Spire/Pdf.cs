// Stand-in for Spire.Pdf (the members that 010 calls): open a PDF, walk and remove its bookmarks,
// pin file attachment annotations on its pages and save it, with PDFsharp. Positions are in points
// from the page's top left corner.
using System;
using System.Drawing;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace Spire.Pdf.License
{
    public static class LicenseProvider
    {
        public static void SetLicenseKey(string key) { }
    }
}

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private PdfSharp.Pdf.PdfDocument _pdf;

        public Bookmarks.PdfBookmarkCollection Bookmarks { get; private set; }

        public void LoadFromFile(string fileName)
        {
            // Read into memory, so the same file can be saved over.
            _pdf = PdfReader.Open(new MemoryStream(File.ReadAllBytes(fileName)), PdfDocumentOpenMode.Modify);
            Bookmarks = new Bookmarks.PdfBookmarkCollection(_pdf.Outlines);
        }

        public void SaveToFile(string fileName) => _pdf.Save(fileName);
    }

    public class PdfPageBase
    {
        internal PdfPageBase(PdfPage page) { Annotations = new Annotations.PdfAnnotationCollection(page); }
        public Annotations.PdfAnnotationCollection Annotations { get; }
    }
}

namespace Spire.Pdf.Bookmarks
{
    public class PdfBookmarkCollection
    {
        private readonly PdfOutlineCollection _outlines;
        internal PdfBookmarkCollection(PdfOutlineCollection outlines) { _outlines = outlines; }

        public int Count => _outlines.Count;
        public PdfBookmark this[int index] => new PdfBookmark(_outlines[index]);
        public void RemoveAt(int index) => _outlines.RemoveAt(index);
    }

    public class PdfBookmark : PdfBookmarkCollection
    {
        internal PdfBookmark(PdfOutline outline) : base(outline.Outlines)
        {
            Title = outline.Title;
            PdfPage page = outline.DestinationPage;
            double height = page?.Height.Point ?? 0;
            Destination = new PdfDestination
            {
                Page = page == null ? null : new PdfPageBase(page),
                Location = new PointF((float)(outline.Left ?? 0), (float)(height - (outline.Top ?? height)))
            };
        }

        public string Title { get; }
        public PdfDestination Destination { get; }
    }

    public class PdfDestination
    {
        public PdfPageBase Page { get; set; }
        public PointF Location { get; set; }
    }
}

namespace Spire.Pdf.Graphics
{
    public class PdfRGBColor
    {
        public PdfRGBColor(Color color) { Color = color; }
        internal Color Color { get; }
    }
}

namespace Spire.Pdf.Annotations
{
    [Flags]
    public enum PdfAnnotationFlags { Default = 0, Invisible = 1, Hidden = 2, Print = 4, NoZoom = 8, NoRotate = 16, NoView = 32, ReadOnly = 64 }
    public enum PdfAttachmentIcon { Graph, PushPin, Paperclip, Tag }

    /// <summary>A file attached at a spot of a page, shown as an icon; the file is embedded in the PDF.</summary>
    public class PdfAttachmentAnnotation
    {
        private readonly string _fileName;
        private readonly Stream _data;

        public PdfAttachmentAnnotation(RectangleF rectangle, string fileName, Stream data) { Rectangle = rectangle; _fileName = fileName; _data = data; }
        public PdfAttachmentAnnotation(RectangleF rectangle, string fileName) : this(rectangle, fileName, null) { }

        public RectangleF Rectangle { get; }
        public Graphics.PdfRGBColor Color { get; set; }
        public PdfAnnotationFlags Flags { get; set; }
        public PdfAttachmentIcon Icon { get; set; }
        public string Text { get; set; }

        internal PdfDictionary Write(PdfPage page)
        {
            PdfSharp.Pdf.PdfDocument pdf = page.Owner;
            byte[] bytes;
            if (_data == null) bytes = File.ReadAllBytes(_fileName);
            else { MemoryStream copy = new MemoryStream(); _data.CopyTo(copy); bytes = copy.ToArray(); }

            PdfDictionary file = new PdfDictionary(pdf);
            file.Elements["/Type"] = new PdfName("/EmbeddedFile");
            file.CreateStream(bytes);
            pdf.Internals.AddObject(file);
            PdfDictionary embedded = new PdfDictionary(pdf);
            embedded.Elements["/F"] = file.Reference;
            PdfDictionary spec = new PdfDictionary(pdf);
            spec.Elements["/Type"] = new PdfName("/Filespec");
            spec.Elements["/F"] = new PdfString(Path.GetFileName(_fileName));
            spec.Elements["/UF"] = new PdfString(Path.GetFileName(_fileName), PdfStringEncoding.Unicode);
            spec.Elements["/EF"] = embedded;
            pdf.Internals.AddObject(spec);

            double height = page.Height.Point;
            PdfDictionary annot = new PdfDictionary(pdf);
            annot.Elements["/Type"] = new PdfName("/Annot");
            annot.Elements["/Subtype"] = new PdfName("/FileAttachment");
            annot.Elements["/Rect"] = new PdfArray(pdf, new PdfReal(Rectangle.Left), new PdfReal(height - Rectangle.Bottom), new PdfReal(Rectangle.Right), new PdfReal(height - Rectangle.Top));
            annot.Elements["/FS"] = spec.Reference;
            annot.Elements["/Name"] = new PdfName("/" + Icon);
            annot.Elements["/F"] = new PdfInteger((int)Flags);
            if (Text != null) annot.Elements["/Contents"] = new PdfString(Text, PdfStringEncoding.Unicode);
            if (Color != null) annot.Elements["/C"] = new PdfArray(pdf, new PdfReal(Color.Color.R / 255.0), new PdfReal(Color.Color.G / 255.0), new PdfReal(Color.Color.B / 255.0));
            pdf.Internals.AddObject(annot);
            return annot;
        }
    }

    public class PdfAnnotationCollection
    {
        private readonly PdfPage _page;
        internal PdfAnnotationCollection(PdfPage page) { _page = page; }

        public void Add(PdfAttachmentAnnotation annotation)
        {
            PdfArray annots = _page.Elements.GetArray("/Annots");
            if (annots == null) _page.Elements["/Annots"] = annots = new PdfArray(_page.Owner);
            annots.Elements.Add(annotation.Write(_page).Reference);
        }
    }
}
