// Stand-in for the outside PdfFileWriter library: an image for the PDF, read through
// System.Drawing and handed to PDFsharp as PNG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    public class PdfRectangle
    {
        public double Left, Bottom, Right, Top;

        public PdfRectangle(double Left, double Bottom, double Right, double Top)
        {
            this.Left = Left;
            this.Bottom = Bottom;
            this.Right = Right;
            this.Top = Top;
        }

        public double Width
        {
            get { return Right - Left; }
        }

        public double Height
        {
            get { return Top - Bottom; }
        }
    }

    public class PdfImage
    {
        internal readonly XImage Image;

        public PdfImage(PdfDocument Document, Image Image)
        {
            MemoryStream ms = new MemoryStream();
            Image.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            this.Image = XImage.FromStream(ms);
        }

        public PdfImage(PdfDocument Document, string FileName) : this(Document, System.Drawing.Image.FromFile(FileName))
        {
        }

        /// <summary>
        /// The largest size with the image's proportions that fits Width x Height, centred in it.
        /// </summary>
        public PdfRectangle ImageSizePosition(double Width, double Height)
        {
            double scale = Math.Min(Width / Image.PixelWidth, Height / Image.PixelHeight);
            double w = Image.PixelWidth * scale, h = Image.PixelHeight * scale;
            return new PdfRectangle((Width - w) / 2, (Height - h) / 2, (Width + w) / 2, (Height + h) / 2);
        }
    }
}
