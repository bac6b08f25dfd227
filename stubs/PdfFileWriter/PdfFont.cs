// Stand-in for the outside PdfFileWriter library: a font whose measures are in millimetres,
// taken from PDFsharp's font metrics.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// Measures text in millimetres for one font family and weight: each size's PDFsharp font is
    /// made once and cached, and point measures are divided by the points-per-millimetre factor.
    /// </summary>
    public class PdfFont
    {
        private static readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards, null);
        private readonly string family;
        private readonly bool bold;
        private readonly Dictionary<double, XFont> sizes = new Dictionary<double, XFont>();

        public PdfFont(string FontFamily, bool Bold)
        {
            family = FontFamily;
            bold = Bold;
        }

        internal XFont XFont(double FontSize)
        {
            if (!sizes.TryGetValue(FontSize, out XFont f))
            {
                sizes[FontSize] = f = new XFont(family, FontSize, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            }
            return f;
        }

        public double TextWidth(double FontSize, string Text)
        {
            return measure.MeasureString(Text, XFont(FontSize)).Width / PdfDocument.ScaleFactor;
        }

        public double LineSpacing(double FontSize)
        {
            return XFont(FontSize).GetHeight() / PdfDocument.ScaleFactor;
        }

        /// <summary>
        /// Negative: how far the letters reach below the baseline.
        /// </summary>
        public double Descent(double FontSize)
        {
            XFontMetrics m = XFont(FontSize).Metrics;
            return -FontSize * m.Descent / m.UnitsPerEm / PdfDocument.ScaleFactor;
        }
    }
}
