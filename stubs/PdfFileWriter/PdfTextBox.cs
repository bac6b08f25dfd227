// Stand-in for the outside PdfFileWriter library: text wrapped into lines at a width, drawn by
// PdfContents.DrawText.
using System.Collections.Generic;
using System.Drawing;

namespace PdfFileWriter
{
    public class PdfTextBox
    {
        internal class Line
        {
            public PdfFont Font;
            public double FontSize;
            public Color Color;
            public string Text;
            public bool EndOfParagraph;
        }

        internal readonly List<Line> Lines = new List<Line>();
        internal readonly string Align;
        public double BoxWidth { get; private set; }

        /// <summary>
        /// Align: L, C, R or J (justified).
        /// </summary>
        public PdfTextBox(double BoxWidth, string Align)
        {
            this.BoxWidth = BoxWidth;
            this.Align = Align;
        }

        public double BoxHeight
        {
            get { return Height(0, -1); }
        }

        /// <summary>
        /// The height of lines start to end; end -1 is the last line.
        /// </summary>
        public double Height(int Start, int End)
        {
            if (End < 0 || End >= Lines.Count) End = Lines.Count - 1;
            double h = 0;
            for (int i = Start; i <= End; i++) h += Lines[i].Font.LineSpacing(Lines[i].FontSize);
            return h;
        }

        /// <summary>
        /// Each '\n' starts a new paragraph; words wrap at BoxWidth, and a word wider than the box
        /// is broken.
        /// </summary>
        public void AddText(PdfFont Font, double FontSize, Color Color, string Text)
        {
            if (string.IsNullOrEmpty(Text)) return;
            foreach (string paragraph in Text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Font.TextWidth(FontSize, next) > BoxWidth)
                    {
                        AddLine(Font, FontSize, Color, line, false);
                        next = word;
                    }
                    while (next.Length > 1 && Font.TextWidth(FontSize, next) > BoxWidth)
                    {
                        int n = next.Length - 1;
                        while (n > 1 && Font.TextWidth(FontSize, next.Substring(0, n)) > BoxWidth) n--;
                        AddLine(Font, FontSize, Color, next.Substring(0, n), false);
                        next = next.Substring(n);
                    }
                    line = next;
                }
                AddLine(Font, FontSize, Color, line, true);
            }
        }

        private void AddLine(PdfFont Font, double FontSize, Color Color, string Text, bool EndOfParagraph)
        {
            Lines.Add(new Line { Font = Font, FontSize = FontSize, Color = Color, Text = Text, EndOfParagraph = EndOfParagraph });
        }
    }
}
