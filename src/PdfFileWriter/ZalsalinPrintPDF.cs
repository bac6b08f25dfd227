using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PdfFileWriter
{
    /// <summary>
    /// The application's print class: one PDF document on A4 portrait pages, measured in
    /// millimetres from the bottom left of the page.
    /// </summary>
    public class ZalsalinPrintPDF
    {
        public PdfDocument Document;
        public PdfContents Contents;
        public bool isOk;
        public double WX = 210;
        public double WY = 297;
        public double Margin = 10;
        public double curposx;
        public double curposy;
        public double LastTabley1;
        public double LastTabley2;
        public string DefFont = "DejaVu Sans";
        public double DefFontSize = 9;
        private readonly string fileName;
        private readonly Dictionary<string, PdfFont> fonts = new Dictionary<string, PdfFont>();
        private readonly Dictionary<string, string> variabili = new Dictionary<string, string>();

        public ZalsalinPrintPDF(string fileName)
        {
            this.fileName = fileName;
            Document = new PdfDocument(WX, WY);
            NewPage();
            isOk = true;
        }

        public void NewPage()
        {
            Contents = Document.AddPage();
            curposx = Margin;
            curposy = WY - Margin;
        }

        /// <summary>
        /// Writes the file and ends the document.
        /// </summary>
        public void Chiudi()
        {
            if (!isOk)
            {
                return;
            }
            Document.CreateFile(fileName);
            isOk = false;
        }

        public double CX(double v)
        {
            return v;
        }

        public double CY(double v)
        {
            return v;
        }

        /// <summary>
        /// A distance from the top of the page as a document y.
        /// </summary>
        public double Y(double v)
        {
            return WY - CY(v);
        }

        /// <summary>
        /// Style "B" is bold.
        /// </summary>
        public PdfFont Font(string name, string style = "")
        {
            string key = name + "|" + style;
            if (!fonts.ContainsKey(key))
            {
                fonts[key] = new PdfFont(name, style.Contains("B"));
            }
            return fonts[key];
        }

        /// <summary>
        /// font is a size in points followed by style letters, as "9" or "6.3B". Character 127
        /// separates the values of one cell and starts a new line.
        /// </summary>
        public PdfTextBox GetTextBox(double width, string align, string font, string text, int argb)
        {
            string size = new string(font.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            PdfTextBox box = new PdfTextBox(width, align);
            box.AddText(Font(DefFont, font.Substring(size.Length)), double.Parse(size, CultureInfo.InvariantCulture), Color.FromArgb(argb), text.Replace((char)127, '\n'));
            return box;
        }

        /// <summary>
        /// Draws the box from line start, y being its top plus the font's (negative) descent;
        /// maxheight 0 is no limit. Returns the first line that did not fit, 0 when all were drawn.
        /// </summary>
        public int DrawTextBox_NoTran(PdfTextBox box, double x, double y, double maxheight, int start = 0)
        {
            return Contents.DrawText(x, y, maxheight, start, box);
        }

        public void SetVariabile(string name, string value)
        {
            variabili[name] = value;
        }

        /// <summary>
        /// Replaces each $(NAME) with the variable's value, "" when it is not set.
        /// </summary>
        public string Valuta(string text)
        {
            return Regex.Replace(text, @"\$\(([^)]*)\)", m => variabili.TryGetValue(m.Groups[1].Value, out string v) ? v : "");
        }
    }
}
