// Stand-in for the outside PdfFileWriter library: one page's drawing, in millimetres from the
// bottom left, handed on to PDFsharp's XGraphics.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// This stub's PaintOp has only Fill, FillStroke and CloseFillStroke, while the library's enum
    /// also has members such as Stroke and CloseStroke, which do not exist here.
    /// </summary>
    public enum PaintOp
    {
        Fill,
        FillStroke,
        CloseFillStroke
    }

    public class PdfContents
    {
        private class State
        {
            public XGraphicsState Saved;
            public XColor Stroke = XColors.Black, Fill = XColors.Black;
            public double LineWidth = 0.1;
            public double[] Dash;
            public double DashPhase;
        }

        private readonly XGraphics g;
        private State st = new State();
        private readonly Stack<State> stack = new Stack<State>();

        internal PdfContents(PdfSharp.Pdf.PdfPage page)
        {
            g = XGraphics.FromPdfPage(page);
            g.TranslateTransform(0, page.Height.Point);
            g.ScaleTransform(PdfDocument.ScaleFactor, -PdfDocument.ScaleFactor);
        }

        public void SaveGraphicsState()
        {
            stack.Push(st);
            st = new State { Saved = g.Save(), Stroke = st.Stroke, Fill = st.Fill, LineWidth = st.LineWidth, Dash = st.Dash, DashPhase = st.DashPhase };
        }

        public void RestoreGraphicsState()
        {
            g.Restore(st.Saved);
            st = stack.Pop();
        }

        public void SetColorStroking(Color c)
        {
            st.Stroke = XColor.FromArgb(c.ToArgb());
        }

        public void SetColorNonStroking(Color c)
        {
            st.Fill = XColor.FromArgb(c.ToArgb());
        }

        public void SetLineWidth(double Width)
        {
            st.LineWidth = Width;
        }

        public void SetDashLine(double[] DashArray, double DashPhase)
        {
            st.Dash = DashArray;
            st.DashPhase = DashPhase;
        }

        private XPen Pen()
        {
            XPen pen = new XPen(st.Stroke, st.LineWidth);
            if (st.Dash != null)
            {
                // PDFsharp counts dashes in pen widths.
                pen.DashPattern = st.Dash.Select(d => d / st.LineWidth).ToArray();
                pen.DashOffset = st.DashPhase / st.LineWidth;
            }
            return pen;
        }

        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            g.DrawLine(Pen(), x1, y1, x2, y2);
        }

        public void DrawRectangle(double x, double y, double Width, double Height, PaintOp op)
        {
            g.DrawRectangle(op == PaintOp.Fill ? null : Pen(), new XSolidBrush(st.Fill), x, y, Width, Height);
        }

        /// <summary>
        /// Moves the origin to (x, y), then scales and rotates (radians) about it.
        /// </summary>
        public void TranslateScaleRotate(double x, double y, double Scale, double Rotate)
        {
            g.TranslateTransform(x, y);
            g.ScaleTransform(Scale);
            g.RotateTransform(Rotate * 180 / Math.PI);
        }

        public void DrawImage(PdfImage Image, double x, double y, double Width, double Height)
        {
            XGraphicsState s = g.Save();
            g.TranslateTransform(x, y + Height);
            g.ScaleTransform(1, -1);
            g.DrawImage(Image.Image, 0, 0, Width, Height);
            g.Restore(s);
        }

        public void DrawQRCode(PdfQRCode QRCode, double x, double y, double Size)
        {
            double m = Size / QRCode.Dimension;
            for (int r = 0; r < QRCode.Dimension; r++)
            {
                for (int c = 0; c < QRCode.Dimension; c++)
                {
                    if (QRCode.Dark[r, c])
                    {
                        g.DrawRectangle(XBrushes.Black, x + c * m, y + Size - (r + 1) * m, m, m);
                    }
                }
            }
        }

        /// <summary>
        /// Bars of BarWidth per unit and BarHeight, with the text centred under them when a font
        /// is given; Barcode.GetBarcodeBox places both.
        /// </summary>
        public void DrawBarcode(double x, double y, double BarWidth, double BarHeight, Barcode Barcode, PdfFont TextFont, double FontSize)
        {
            BarcodeBox box = Barcode.GetBarcodeBox(BarWidth, BarHeight, TextFont, FontSize);
            double bx = x + box.OriginX;
            for (int i = 0; i < Barcode.BarCount; i++)
            {
                double w = Barcode.BarWidth(i) * BarWidth;
                if (i % 2 == 0) g.DrawRectangle(XBrushes.Black, bx, y + box.OriginY, w, BarHeight);
                bx += w;
            }
            if (TextFont != null)
            {
                double tx = x + (box.TotalWidth - TextFont.TextWidth(FontSize, Barcode.Text)) / 2;
                DrawString(Barcode.Text, TextFont, FontSize, tx, y - TextFont.Descent(FontSize), XColors.Black);
            }
        }

        /// <summary>
        /// Draws the box's lines from line Start downward. Callers pass y as the box's top plus the
        /// font's (negative) descent. With MaxHeight above 0 it stops at the first line that would
        /// pass it and returns that line's index; 0 when all were drawn.
        /// </summary>
        public int DrawText(double x, double y, double MaxHeight, int Start, PdfTextBox Box)
        {
            double used = 0;
            for (int i = Start; i < Box.Lines.Count; i++)
            {
                PdfTextBox.Line l = Box.Lines[i];
                double h = l.Font.LineSpacing(l.FontSize);
                if (MaxHeight > 0 && used + h > MaxHeight + 1e-9) return i;
                used += h;
                double baseline = y - used - 2 * l.Font.Descent(l.FontSize);
                XColor color = XColor.FromArgb(255, l.Color.R, l.Color.G, l.Color.B);
                string[] words = l.Text.Split(' ');
                if (Box.Align == "J" && !l.EndOfParagraph && words.Length > 1)
                {
                    double gap = (Box.BoxWidth - words.Sum(w => l.Font.TextWidth(l.FontSize, w))) / (words.Length - 1);
                    double wx = x;
                    foreach (string w in words)
                    {
                        DrawString(w, l.Font, l.FontSize, wx, baseline, color);
                        wx += l.Font.TextWidth(l.FontSize, w) + gap;
                    }
                    continue;
                }
                double free = Box.BoxWidth - l.Font.TextWidth(l.FontSize, l.Text);
                double dx = Box.Align == "R" ? free : Box.Align == "C" ? free / 2 : 0;
                DrawString(l.Text, l.Font, l.FontSize, x + dx, baseline, color);
            }
            return 0;
        }

        private void DrawString(string Text, PdfFont Font, double FontSize, double x, double Baseline, XColor Color)
        {
            XGraphicsState s = g.Save();
            g.TranslateTransform(x, Baseline);
            g.ScaleTransform(1 / PdfDocument.ScaleFactor, -1 / PdfDocument.ScaleFactor);
            g.DrawString(Text, Font.XFont(FontSize), new XSolidBrush(Color), 0, 0, XStringFormats.BaseLineLeft);
            g.Restore(s);
        }
    }
}
