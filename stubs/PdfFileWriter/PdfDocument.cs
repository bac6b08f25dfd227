// Stand-in for the outside PdfFileWriter library (not served by any registry): a document whose
// pages are drawn in millimetres from the bottom left, handed on to PDFsharp, with every font
// family resolved to DejaVu Sans.
using System.IO;
using PdfSharp.Fonts;

namespace PdfFileWriter
{
    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Pdf = new PdfSharp.Pdf.PdfDocument();
        internal const double ScaleFactor = 72 / 25.4;
        private readonly double width, height;

        static PdfDocument()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new DejaVuResolver();
            }
        }

        public PdfDocument(double Width, double Height)
        {
            width = Width;
            height = Height;
        }

        public PdfContents AddPage()
        {
            PdfSharp.Pdf.PdfPage page = Pdf.AddPage();
            page.Width = PdfSharp.Drawing.XUnit.FromMillimeter(width);
            page.Height = PdfSharp.Drawing.XUnit.FromMillimeter(height);
            return new PdfContents(page);
        }

        public void CreateFile(string FileName)
        {
            Pdf.Save(FileName);
        }

        private class DejaVuResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
            }
        }
    }
}
