/*
 * Draws a table of rows on PDF pages through the ZalsalinPrintPDF instance held in pp. Callers add
 * columns, each with a relative width and a Data spec per level, optionally call SetStyle, then
 * call PrintHeader, PrintRow for each row (with closerow after a merged group) and PrintTotals at
 * the end. All drawing methods share the geometry fields: x1 and x2 bound the table horizontally,
 * cury is the current y and decreases as rows are drawn, and y2 is the lowest y a row may reach.
 * When a row does not fit, TableNextPage moves the table to the next side-by-side slot, or starts
 * a new page, and reprints the header. Numeric totals build up in Column.Tot while rows print, and
 * PrintTotals draws them and publishes them as variables.
 */
using TALVINIX;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// Exposed to COM with a fixed GUID. AutoDual builds a class interface from the public members,
    /// so changing public member order or signatures changes what COM clients bind to.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("FD91AD50-53FE-4EBD-ACD8-06F954809CC9")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class PrintTable : IDisposable
    {
        /// <summary>
        /// Index of the column whose level-0 cell spans several rows. A negative value turns
        /// merging off: closerow then returns at once, and the default DrawBack style draws each
        /// cell's bottom line.
        /// </summary>
        public int columnmerge = -1;
        /// <summary>
        /// Toggled by every level-0 PrintRow and reset to true by PrintHeader. The first data row
        /// after a header therefore runs with false, and DrawBack picks the alternating tint only
        /// on rows where it is true.
        /// </summary>
        public bool alternate = true;
        /// <summary>
        /// Height of the merged column's level-0 content, measured in PrintRow and compared with
        /// heighttot in closerow.
        /// </summary>
        public double heightmerge;
        /// <summary>
        /// Sum of the row heights drawn since the last level-0 row. It is reset there and after a
        /// page jump, so closerow knows how much of the merged cell the rows already cover.
        /// </summary>
        public double heighttot;
        /// <summary>
        /// Drawing target. Most public methods return early when it is null or its isOk is false.
        /// </summary>
        internal ZalsalinPrintPDF pp;
        /// <summary>
        /// One command string per level; index 0 is the main level. AddSubColumn derives the level
        /// from its count.
        /// </summary>
        internal List<string> sql = new List<string>();
        /// <summary>
        /// Two-character style code. The first character picks the header look and the second picks
        /// each cell's fill and grid lines. 'Z' in either position turns that part off. Azzera sets
        /// it to "BB".
        /// </summary>
        private string mStyle = "";
        /// <summary>
        /// Columns in left-to-right drawing order. Each takes w plus 2 * mBorderCellx of horizontal
        /// space.
        /// </summary>
        internal List<Column> cc = new List<Column>();
        public double x1;
        public double y1;
        public double x2;
        public double y2;
        public double y1n;
        /// <summary>
        /// Current y position. Rows are drawn from cury - height up to cury, and cury then drops by
        /// that height.
        /// </summary>
        public double cury;
        public double x1a;
        public double y1a;
        public double y1b;
        public double x1b;
        public double HFTxt;
        /// <summary>
        /// Comma-separated layout string. TableNextPage reads fields 5 and 4 to set the top row
        /// position and the lower limit on each new page.
        /// </summary>
        public string Mask;
        /// <summary>
        /// TableNextPage calls IndexOf on it, so it must be set before any row overflows a page. A
        /// value containing "X" switches overflow to side-by-side slots.
        /// </summary>
        public string extraparam;

        public string Script;
        /// <summary>
        /// Horizontal padding on each side of a cell. ComputeCol subtracts it twice from every
        /// column's share of the width.
        /// </summary>
        private double mBorderCellx;
        /// <summary>
        /// Vertical padding. PrintRow adds it twice to the row height, and once to a continuation
        /// row.
        /// </summary>
        private double mBorderCelly;
        /// <summary>
        /// Minimum space PrintTotals needs below the table; with less, it starts a new page.
        /// </summary>
        private double mSpazioDopo;
        /// <summary>
        /// Vertical alignment of text in cells: 0 centres, 1 leaves the text at the top, 2 aligns
        /// it to the bottom, and any other value centres.
        /// </summary>
        private int mVerticalAlign;
        /// <summary>
        /// When set, PrintTotals extends every column's background down to y2.
        /// </summary>
        private bool mTuttaAltezza;
        private double mDefPenWidth;
        private bool mDotLine;

        /// <summary>
        /// Each call adds a level whose index equals the previous count. It returns the table so
        /// calls can be chained.
        /// </summary>
        public PrintTable AddSubTable(string comandosql)
        {
            sql.Add(comandosql);
            return this;
        }

        /// <summary>
        /// Attaches the spec for the newest level to column cl. Nothing happens while only level 0
        /// exists, since level 0 data comes from AddColumn, and nothing happens for an out-of-range
        /// column.
        /// </summary>
        public PrintTable AddSubColumn(int cl, string Type, string Data)
        {
            int livello = sql.Count - 1;
            if (livello > 0 && cl >= 0 && cl < cols)
            {
                col(cl).AddData(Type, Data, livello);
            }

            return this;
        }

        /// <summary>
        /// A column is kept only when its w0 is positive. Widths are recomputed at once, so x1 and
        /// x2 should be set before columns are added.
        /// </summary>
        public PrintTable AddColumn(string Des, string Type, string Data)
        {
            Column column = new Column(Des, Type, Data);
            if (column.w0 > 0)
            {
                cc.Add(column);
                ComputeCol();
            }
            return this;
        }

        /// <summary>
        /// Splits x2 - x1 among the columns in proportion to w0. Example: with a width of 180, w0
        /// values 3 and 1 give a factor of 45; with padding 1 the widths are 135 - 2 = 133 and 45 -
        /// 2 = 43. If any column's share would go below twice the padding, the padding is first
        /// forced back to 1.
        /// </summary>
        private void ComputeCol()
        {
            double tot = cc.Sum(k => k.w0);
            tot = (x2 - x1) / tot;
            foreach (Column k in cc)
            {
                if (k.w0 * tot - mBorderCellx * 2 < 0)
                {
                    mBorderCellx = 1;
                }
            }

            foreach (Column k in cc)
            {
                k.w = k.w0 * tot - mBorderCellx * 2;
            }
        }

        private PrintTable()
        {
        }

        /// <summary>
        /// Azzera sets every field to its defaults before pp is stored; Azzera does not touch pp.
        /// </summary>
        public PrintTable(ZalsalinPrintPDF xff)
        {
            this.Azzera();
            this.pp = xff;
        }

        public int cols
        {
            get { return cc.Count; }
        }

        /// <summary>
        /// Returns null instead of throwing for an index outside 0..cols-1.
        /// </summary>
        public Column col(int id)
        {
            if (id >= 0 && id < cc.Count)
            {
                return cc[id];
            }
            return null;
        }

        /// <summary>
        /// Reads a style string made of "/L", "/A" and "/S" segments, each read up to the next '/',
        /// plus an underscore-separated segment. A string of digits only is read as an "/L" value.
        /// The underscore fields are applied first (style code, x padding, y padding, vertical
        /// alignment), so bits in the "/L" value can then override mStyle. Flags set here are never
        /// cleared here; only Azzera resets them.
        /// </summary>
        public void SetStyle(string s)
        {
            if (s.All(char.IsNumber))
            {
                s = "/L" + s;
            }
            int i = 0;
            string a1 = "";
            string a2 = "";
            string a3 = "";
            string a4 = "";
            i = s.IndexOf("/L");
            if (i != -1)
            {
                a1 = s.Mid(i + 2).Ex("/", 1);
            }

            i = s.IndexOf("/A");
            if (i != -1)
            {
                a2 = s.Mid(i + 2).Ex("/", 1);
            }
            i = s.IndexOf("/S");
            if (i != -1)
            {
                a3 = s.Mid(i + 2).Ex("/", 1);
            }
            i = s.IndexOf("_");
            if (i != -1)
            {
                a4 = s.Mid(i - 1).Ex("/", 1);
            }

            // The "00" padding keeps a one-character code long enough for Left(2). PrintHeader and
            // DrawBack read both mStyle[0] and mStyle[1].
            if (a4 != "")
            {
                string ss = a4.Ex("_", 1);
                if (!string.IsNullOrEmpty(ss))
                {
                    mStyle = (ss + "00").Left(2);
                }
                ss = a4.Ex("_", 2);
                if (!string.IsNullOrEmpty(ss))
                {
                    mBorderCellx = pp.CX(ss.Calcola());
                }
                ss = a4.Ex("_", 3);
                if (!string.IsNullOrEmpty(ss))
                {
                    mBorderCelly = pp.CY(ss.Calcola());
                }
                ss = a4.Ex("_", 4);
                if (!string.IsNullOrEmpty(ss))
                {
                    mVerticalAlign = (int)ss.Calcola();
                }
            }
            if (a1.Length > 1)
            {
                // Bit flags: bit 0 or bit 3 selects a boxed style, "BE" when bit 2 is also set and
                // "BX" otherwise; bit 3 also raises the pen width to 0.2. Bit 2 alone gives "BG",
                // bit 1 sets mTuttaAltezza and bit 4 sets dashed lines. Example: 5 gives "BE", 4
                // gives "BG", and 10 gives "BX" with pen 0.2 and full height.
                int w = (int)a1.Mid(2).Calcola();
                if ((w & 1) == 1 || (w & (1 << 3)) == (1 << 3))
                {
                    if ((w & (1 << 2)) == (1 << 2))
                    {
                        mStyle = "BE";
                    }
                    else
                    {
                        mStyle = "BX";
                    }

                    if ((w & (1 << 3)) == (1 << 3))
                    {
                        mDefPenWidth = 0.2;
                    }
                }
                else if ((w & (1 << 2)) == (1 << 2))
                {
                    mStyle = "BG";
                }
                if ((w & (1 << 1)) == (1 << 1))
                {
                    mTuttaAltezza = true;
                }
                if ((w & (1 << 4)) == (1 << 4))
                {
                    mDotLine = true;
                }
            }
            if (a2.Length > 1)
            {
                mSpazioDopo = a2.Mid(2).Calcola();
            }
            if (a3.Length > 1)
            {
                // "/S" adds to the vertical padding already set, and the result is clamped so it
                // never goes negative.
                mBorderCelly += a3.Mid(2).Calcola() * 0.0176;
                if (mBorderCelly < 0)
                {
                    mBorderCelly = 0;
                }
            }

            // The padding may have changed, so the column widths are recomputed.
            ComputeCol();
        }

        public void Azzera()
        {
            this.x1 = this.y1 = 0;
            // The two paddings are zeroed here and then set to 1 just below, so the values that
            // hold are the later ones.
            this.x2 = this.y2 = this.y1n = this.cury = this.mBorderCellx = this.mBorderCelly = this.x1a = this.y1a = 0;
            mStyle = "BB";
            mBorderCellx = 1;
            mBorderCelly = 1;
            mVerticalAlign = 1;
            mTuttaAltezza = false;
            mDotLine = false;
            mSpazioDopo = 0;
            mDefPenWidth = 0.1;
            sql.Clear();
            Script = "";
            cc.Clear();
        }

        /// <summary>
        /// A null BackColor makes DrawBack fall back to the style's own fill.
        /// </summary>
        public void ResetBackColor()
        {
            for (int k = 0; k < cc.Count; k++)
            {
                cc[k].BackColor = null;
            }
        }

        public void SetBackColor(int id, Color? c)
        {
            if (id >= 0 && id < cc.Count)
            {
                cc[id].BackColor = c;
            }
        }

        /// <summary>
        /// The default argument is default(Color), which is stored as a non-null value. A call
        /// without a color therefore still overrides the style fill.
        /// </summary>
        public void SetBackColorCom(int id, Color c = new Color())
        {
            if (id >= 0 && id < cc.Count)
            {
                cc[id].BackColor = c;
            }
        }

        /// <summary>
        /// Passes the level's command through ParseStampa. Returns "" for a level outside the list.
        /// </summary>
        public string GetSql(int Level)
        {
            if (Level >= 0 && Level < sql.Count)
            {
                return sql[Level].ParseStampa();
            }
            return "";
        }

        public int Levels
        {
            get { return sql.Count; }
        }

        /// <summary>
        /// Works in two passes. The first builds a bold text box for each column title at 0.7 of
        /// the default font size and keeps the tallest height. The second draws every title cell at
        /// that shared height, so all cells in the header line up. Style 'Z' leaves during the
        /// first pass without drawing, and only sets pp.curposy.
        /// </summary>
        public void PrintHeader()
        {
            if (pp == null || !pp.isOk)
            {
                return;
            }

            List<PdfTextBox> tb = new List<PdfTextBox>();
            PdfFont fx = pp.Font(pp.DefFont, "B");
            double hh = 0;

            // Calcolo l'altezza del testo
            double fnt = pp.DefFontSize * 0.7;
            foreach (Column k in cc)
            {
                PdfTextBox tb1;
                // 'C', 'D' and every other code fall to the default branch here, so their titles
                // are drawn in white.
                switch (mStyle[0])
                {
                    case 'A':
                        tb1 = pp.GetTextBox(k.w, "C", TALVINIX.B.DFormat("{0}B", fnt.ToStringP()), k.Des, Color.Black.ToArgb());
                        break;
                    case 'B':
                        tb1 = pp.GetTextBox(k.w, "C", TALVINIX.B.DFormat("{0}B", fnt.ToStringP()), k.Des, Color.Black.ToArgb());
                        break;
                    case 'Z':
                        alternate = true;
                        pp.curposy = cury;
                        return;
                    default:
                        tb1 = pp.GetTextBox(k.w, "C", TALVINIX.B.DFormat("{0}B", fnt.ToStringP()), k.Des, Color.White.ToArgb());
                        break;
                }

                if (tb1.BoxHeight > hh)
                {
                    hh = tb1.BoxHeight;
                }
                tb.Add(tb1);
            }

            // Disegno
            double xpos = x1;
            // Half a unit of extra height is added after measuring, and every cell is drawn at
            // this height.
            hh += 0.5;
            foreach (PdfTextBox k in tb)
            {
                // 'A' and 'B' fill each cell; 'B' also strokes its outline, while 'A' draws only a
                // bottom line. 'C' and 'D' fill and outline in a single colour. Any other code
                // draws a black cell with a gray outline.
                switch (mStyle[0])
                {
                    case 'A':
                    case 'B':
                        pp.Contents.SaveGraphicsState();
                        pp.Contents.SetColorStroking(Color.Black);
                        pp.Contents.SetColorNonStroking(Color.FromArgb(220, 220, 220));
                        if (mStyle[0] == 'B')
                        {
                            // Nero
                            pp.Contents.SetLineWidth(0.2);
                            pp.Contents.DrawRectangle(xpos, cury - hh, k.BoxWidth + mBorderCellx * 2, hh, PaintOp.FillStroke);
                        }
                        else
                        {
                            pp.Contents.SetLineWidth(0.2);
                            pp.Contents.DrawRectangle(xpos, cury - hh, k.BoxWidth + mBorderCellx * 2, hh, PaintOp.Fill);
                            pp.Contents.DrawLine(xpos, cury - hh, xpos + k.BoxWidth + mBorderCellx * 2, cury - hh);
                        }
                        pp.Contents.RestoreGraphicsState();
                        break;
                    case 'C':
                    case 'D':
                        Color c = Color.FromArgb(193, 193, 163, 121);
                        if (mStyle[0] == 'D')
                        {
                            c = Color.FromArgb(189, 79, 129, 189);
                        }
                        pp.Contents.SaveGraphicsState();
                        pp.Contents.SetLineWidth(mDefPenWidth);
                        pp.Contents.SetColorStroking(c);
                        pp.Contents.SetColorNonStroking(c);
                        pp.Contents.DrawRectangle(xpos, cury - hh, k.BoxWidth + mBorderCellx * 2, hh, PaintOp.CloseFillStroke);
                        pp.Contents.SetColorNonStroking(c);
                        pp.Contents.RestoreGraphicsState();
                        break;
                    default:
                        // Titolo bianco su Nero
                        pp.Contents.SaveGraphicsState();
                        pp.Contents.SetLineWidth(mDefPenWidth);
                        pp.Contents.SetColorStroking(Color.Gray);
                        pp.Contents.SetColorNonStroking(Color.Black);
                        pp.Contents.DrawRectangle(xpos, cury - hh, k.BoxWidth + mBorderCellx * 2, hh, PaintOp.CloseFillStroke);
                        pp.Contents.SetColorNonStroking(Color.Black);
                        pp.Contents.RestoreGraphicsState();
                        break;
                }

                // Shifts the text by the gap between its own height and the shared height, plus
                // the font descent, so shorter titles line up with the tallest.
                double ypos = cury + (k.BoxHeight - hh) + fx.Descent(fnt);

                pp.DrawTextBox_NoTran(k, xpos, ypos, hh);
                xpos += k.BoxWidth + mBorderCellx * 2;
            }
            // Resetting alternate here makes the first level-0 row after a header toggle it to
            // false. The header height plus a 0.2 gap is then taken off cury.
            alternate = true;
            cury -= hh + 0.2;
            pp.curposy = cury;
        }

        /// <summary>
        /// Called when a row does not fit. In "X" mode it first tries to move the table right into
        /// the next slot on the same page. Otherwise it closes the table with a "Continue" note,
        /// starts a new page, and sets the top and bottom limits from Mask. In both cases it
        /// reprints the header.
        /// </summary>
        private double TableNextPage()
        {
            int idx = extraparam.IndexOf("X");
            if (idx >= 0)
            {
                // Un solo foglio. 
                // es X100, XC, X100X600
                double c_width = x2 - x1;
                double c_limit = pp.CX(extraparam.Mid(idx + 2).Calcola());
                if (c_limit == 0)
                {
                    c_limit = pp.WX - x1a - pp.Margin;
                }
                // Calcolo quaste ne ho disponibli             
                int tcol = (int)(c_limit / c_width);
                if (tcol < 1)
                {
                    tcol = 1;
                }
                double giu = 0;
                if (tcol > 1)
                {
                    giu = (c_limit - tcol * c_width) / (tcol - 1);
                }
                double idel = c_width + giu; // nuove posizioni
                // The next slot is used only if its right edge stays within the limit plus the
                // margin, with a tolerance of 1.
                if (x1 + idel + c_width <= c_limit + pp.Margin + 1)
                {
                    DrawEndPage(false);
                    // Si va avanti
                    x1 += idel;
                    x2 = x1 + c_width;
                    // Only the first move to a new slot records its bottom y in LastTabley2.
                    // PrintTotals later uses that value to place following content.
                    if (pp.LastTabley2 == 0)
                    {
                        pp.LastTabley2 = cury;
                    }
                    cury = y1b;
                    PrintHeader();
                    return cury - y2;
                }

                DrawEndPage(true);
                x1 = x1a;
                x2 = x1 + c_width;
            }
            else
            {
                DrawEndPage(true);
            }
            pp.NewPage();
            y1n = pp.Y(Mask.Ex(',', 5).Calcola());
            y2 = pp.Y(Mask.Ex(',', 4).Calcola());

            // The lower limit from Mask is never allowed below the page margin.
            if (y2 < pp.Margin)
            {
                y2 = pp.Margin;
            }
            pp.LastTabley1 = y1n;
            pp.LastTabley2 = 0;
            cury = y1n;
            y1a = y1n;
            y1b = y1n;
            PrintHeader();
            // Returns the height available for rows below the header on the new page.
            return cury - y2;
        }

        /// <summary>
        /// Draws a gray closing line at cury across the table. With continua set, it also writes a
        /// right-aligned "** Continue **" text there. Style 'Z' draws nothing.
        /// </summary>
        private void DrawEndPage(bool continua)
        {
            if (mStyle.Left(1) == "Z")
            {
                return;
            }

            pp.Contents.SaveGraphicsState();
            pp.Contents.SetLineWidth(mDefPenWidth);
            pp.Contents.SetColorStroking(Color.Gray);
            pp.Contents.DrawLine(x1, cury, x2, cury);
            pp.Contents.RestoreGraphicsState();
            if (continua)
            {
                pp.DrawTextBox_NoTran(pp.GetTextBox(x2 - x1, "R", "9", "** Continue **", 0), x1, cury, 0);
            }
        }

        /// <summary>
        /// Draws one cell's background and grid lines according to mStyle[1]: w0 is the left x, y
        /// the bottom, w the width and h the height. A column's BackColor, when set, replaces the
        /// style fill. Only the last column gets a right-hand vertical line, so adjacent cells
        /// share their separators.
        /// </summary>
        private void DrawBack(int idCol, double w0, double y, double w, double h, int livello, bool firstColumn, bool LastColumn)
        {
            if (pp == null)
            {
                return;
            }
            double defP = mDefPenWidth;
            switch (mStyle[1])
            {
                case 'A':
                case 'D':
                case 'E':
                case 'F':
                case 'G':
                case 'H':
                    // In 'G' and 'H' the fill is not outlined; vertical separator lines are drawn
                    // instead, below.
                    bool drawAside = true;
                    if (mStyle[1] == 'G' || mStyle[1] == 'H')
                    {
                        drawAside = false;
                    }
                    pp.Contents.SaveGraphicsState();
                    pp.Contents.SetLineWidth(defP);
                    if (mDotLine)
                    {
                        pp.Contents.SetDashLine(new[] { defP * 2, defP * 2 }, 0);
                    }
                    if (idCol >= 0 && idCol < cc.Count && cc[idCol].BackColor != null)
                    {
                        pp.Contents.SetColorNonStroking((Color)cc[idCol].BackColor);
                    }
                    else
                    {
                        // With no column colour, rows alternate between a tint picked by the style
                        // letter and white, following the alternate flag.
                        if (alternate)
                        {
                            Color c = Color.FromArgb(250, 250, 250);
                            if (mStyle[1] == 'D')
                            {
                                c = Color.Gainsboro;
                            }
                            else if (mStyle[1] == 'E' || mStyle[1] == 'G')
                            {
                                c = Color.FromArgb(241, 220, 230, 241);
                            }
                            else if (mStyle[1] == 'F' || mStyle[1] == 'H')
                            {
                                c = Color.FromArgb(224, 242, 238, 227);
                            }
                            pp.Contents.SetColorNonStroking(c);
                        }
                        else
                        {
                            pp.Contents.SetColorNonStroking(Color.White);
                        }
                    }

                    // 'D', 'E' and 'F' outline the whole cell; 'A', 'G' and 'H' only fill it.
                    if (mStyle[1] == 'D' || mStyle[1] == 'E' || mStyle[1] == 'F')
                    {
                        pp.Contents.DrawRectangle(w0, y, w, h, PaintOp.FillStroke);
                        pp.Contents.SetColorStroking(Color.Gainsboro);
                    }
                    else
                    {
                        pp.Contents.DrawRectangle(w0, y, w, h, PaintOp.Fill);
                        pp.Contents.SetColorStroking(Color.LightGray);
                    }

                    if (drawAside == false)
                    {
                        pp.Contents.DrawLine(w0, y, w0, y + h);
                        if (LastColumn)
                        {
                            pp.Contents.DrawLine(w0 + w, y, w0 + w, y + h);
                        }
                    }
                    pp.Contents.RestoreGraphicsState();
                    break;
                case 'B':
                case 'C':
                    pp.Contents.SaveGraphicsState();
                    // 'C' uses a fixed 0.4 pen and draws only a bottom line. 'B' draws vertical
                    // lines only, so rows are separated by their fill and not by lines.
                    if (mStyle[1] == 'C')
                    {
                        defP = 0.4;
                    }
                    pp.Contents.SetLineWidth(defP);
                    if (mDotLine)
                    {
                        pp.Contents.SetDashLine(new[] { defP * 2, defP * 2 }, 0);
                    }

                    if (idCol >= 0 && idCol < cc.Count && cc[idCol].BackColor != null)
                    {
                        pp.Contents.SetColorNonStroking((Color)cc[idCol].BackColor);
                    }
                    else
                    {
                        pp.Contents.SetColorNonStroking(Color.White);
                    }
                    pp.Contents.DrawRectangle(w0, y, w, h, PaintOp.Fill);
                    pp.Contents.SetColorStroking(Color.Black);
                    if (mStyle[1] == 'C')
                    {
                        pp.Contents.DrawLine(w0, y, w0 + w, y);
                    }
                    else
                    {
                        pp.Contents.DrawLine(w0, y, w0, y + h);
                        if (LastColumn)
                        {
                            pp.Contents.DrawLine(w0 + w, y, w0 + w, y + h);
                        }
                    }

                    pp.Contents.RestoreGraphicsState();
                    break;
                case 'Z':
                    break;
                default:
                    pp.Contents.SaveGraphicsState();
                    pp.Contents.SetLineWidth(mDefPenWidth);
                    if (mDotLine)
                    {
                        pp.Contents.SetDashLine(new[] { mDefPenWidth * 2, mDefPenWidth * 2 }, 0);
                    }
                    // The default style fills only when the column has its own colour. It draws
                    // the bottom line only when no column is merged, so a merged cell shows no
                    // breaks.
                    if (idCol >= 0 && idCol < cc.Count && cc[idCol].BackColor != null)
                    {
                        pp.Contents.SetColorNonStroking((Color)cc[idCol].BackColor);
                        pp.Contents.DrawRectangle(w0, y, w, h, PaintOp.Fill);
                    }
                    pp.Contents.SetColorStroking(Color.Black);
                    if (columnmerge < 0)
                        pp.Contents.DrawLine(w0, y, w0 + w, y);
                    pp.Contents.DrawLine(w0, y, w0, y + h);
                    if (LastColumn)
                    {
                        pp.Contents.DrawLine(w0 + w, y, w0 + w, y + h);
                    }

                    pp.Contents.RestoreGraphicsState();
                    break;

            }
        }

        /// <summary>
        /// Ends a group of rows that shares a merged cell, and does nothing unless columnmerge is
        /// set. If the merged content is taller than the rows drawn under it, it pads the group
        /// with an extra band across all columns. Example: heightmerge 30 and heighttot 22 add a
        /// band of 8 and lower cury by 8. It then draws a black line across the table at cury.
        /// </summary>
        public void closerow()
        {
            if (pp == null || !pp.isOk)
            {
                return;
            }

            int cols = cc.Count;
            if (cols < 1)
            {
                return;
            }

            if (columnmerge < 0)
            {
                return;
            }
            if (heightmerge > heighttot)
            {
                double[] xpos = new double[cols];
                int k1 = 0;
                foreach (Column c1 in cc)
                {
                    xpos[k1] = c1.w;
                    k1++;
                }

                double hmg = heightmerge - heighttot; // Altezza del testo
                double cpos = x1;
                k1 = 0;
                while (k1 < cols)
                {
                    // Sfondo
                    DrawBack(k1, cpos, cury - hmg, xpos[k1] + mBorderCellx * 2, hmg, 0, k1 == 0, k1 == cols - 1);
                    cpos += xpos[k1] + mBorderCellx * 2;
                    k1++;

                }
                cury -= hmg;

            }

            pp.Contents.SaveGraphicsState();
            pp.Contents.SetLineWidth(mDefPenWidth);
            pp.Contents.SetColorStroking(Color.Black);
            pp.Contents.DrawLine(x1, cury, x2, cury);
            pp.Contents.RestoreGraphicsState();
        }
        /// <summary>
        /// Stampa la riga
        /// </summary>
        /// <param name="level"></param>
        /// <param name="JumpNextPage">Se impostato a falso, non effettua il salto pagina</param>
        /// <returns>Se impostato a falso, e JumpNextpage == false, e non ci sta nella pagina, ritorna falso</returns>
        public bool PrintRow(int level, bool JumpNextPage = true)
        {
            // A level-0 row starts a new record: the row tint flips and the merged-group height
            // count restarts. This happens even when pp cannot draw.
            if (level == 0)
            {
                alternate = !alternate;
                heighttot = 0;
            }

            if (pp == null || !pp.isOk)
            {
                return false;
            }

            int cols = cc.Count;
            if (cols < 1)
            {
                return false;
            }

            object[] print = new object[cols];
            int[] print_pos = new int[cols];  // < 0 , not printable. 0 min box, 1 max box
            // xheight is the height of the whole cell and xheight2 the height of the content after
            // its inset; xwidth and xwidth2 are the matching widths.
            double[] xheight = new double[cols];
            double[] xheight2 = new double[cols];
            double[] xwidth = new double[cols];
            double[] xwidth2 = new double[cols];

            PdfFont fx = pp.Font(pp.DefFont);
            double xheightrow = 0;
            double fnt = pp.DefFontSize;
            // Space left between the current position and the lower limit.
            double maxheight = cury - y2;
            int jj = 0;
            double maxheightImage2 = 0;
            System.Text.StringBuilder valori = new System.Text.StringBuilder();

            foreach (Column c1 in cc)
            {
                xwidth[jj] = c1.w; // Dimensione colonna
                valori.Clear();
                xheight[jj] = 0;
                xheight2[jj] = 0;
                print[jj] = null;
                // Columns with no spec at this level stay empty but still get a background below.
                if (level >= 0 && level < c1.dt.Count)
                {
                    Column.Data ydata = c1.dt[level];
                    string ss = "";
                    string sss = "";
                    foreach (string sd in ydata.s)
                    {
                        // Aggiungo il separatore
                        // 127 separatori interni alla stringa, non da davanti
                        if (ydata.isValuta)
                        {
                            string dollar = "";
                            string tocalc = "";
                            SeparaFont(sd, ref dollar, ref tocalc);
                            ss = pp.Valuta(tocalc);
                            sss = pp.Valuta(dollar);
                            double vv = 0;
                            if (ydata.isNumber)
                            {
                                vv = ss.Calcola();
                                if (vv != 0 || ydata.isZero)
                                    ss = vv.ToStringN(ydata.DecPlaces);
                                else
                                    ss = "";
                            }
                            if (sss != "")
                            {
                                ss = sss + " " + ss;
                            }
                            if (ydata.isTotal)
                            {
                                c1.Tot += vv;
                            }
                        }
                        else
                        {
                            ss = sd.Trim();
                        }

                        if (!string.IsNullOrEmpty(ss))
                        {

                            // Empty pieces are skipped, so the separator only appears between
                            // pieces that are actually shown.
                            valori.AppendSep(ss, Convert.ToChar(127));
                        }
                    }

                    string valore = valori.ToString();
                    if (ydata.Type[0] == 'S')
                    {
                        PdfTextBox tt = pp.GetTextBox(xwidth[jj], ydata.Align, fnt.ToStringP(), valore, 0);
                        xheight[jj] = tt.BoxHeight;
                        xheight2[jj] = tt.BoxHeight;
                        print[jj] = tt;
                    }
                    else if (ydata.Type[0] == 'I')
                    {
                        // The inset d comes from the spec and is clamped to 0..one third of the
                        // column width. Example: width 60 and d 25 give d 20.
                        double d = pp.CX(ydata.Type.Mid(2).Calcola());
                        if (d < 0)
                        {
                            d = 0;
                        }
                        if (d > xwidth[jj] / 3)
                        {
                            d = xwidth[jj] / 3;
                        }
                        PdfImage im = null;
                        // A base64 PNG data string or an existing file path becomes an image. Any
                        // exception leaves im null, so the cell stays empty with zero height.
                        try
                        {
                            if (valore.StartsWith("data:image/png;base64,"))
                            {
                                Image im2 = TALVINIX.B.ImageFromStringBase64(valore);
                                im = new PdfImage(pp.Document, im2);
                            }
                            else if (System.IO.File.Exists(valore))
                            {
                                im = new PdfImage(pp.Document, valore);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        if (im != null)
                        {
                            // The full height is measured at the column width and the content
                            // height at the inset width, with 1000 as the height bound.
                            PdfRectangle result = im.ImageSizePosition(xwidth[jj], 1000);
                            print[jj] = im;
                            xheight[jj] = result.Height;
                            result = im.ImageSizePosition(xwidth[jj] - d * 2, 1000);
                            xheight2[jj] = result.Height;
                            xwidth2[jj] = result.Width;
                        }

                    }
                    else if (ydata.Type[0] == 'B')
                    {
                        // Spazio z
                        double d = pp.CX(ydata.Type.Mid(2).Calcola());
                        if (d < 0)
                        {
                            d = 0;
                        }
                        if (d > xwidth[jj] / 3)
                        {
                            d = xwidth[jj] / 3;
                        }
                        xwidth2[jj] = xwidth[jj] - d * 2;
                        // Altezza del barcode.
                        double barcodeheight = TALVINIX.B.Calcola(TALVINIX.B.Ex(ydata.Type, '.', 3, false, false)); // In MM 
                        if (barcodeheight == 0)
                        {
                            barcodeheight = 10; // Default 10 mm
                        }
                        barcodeheight = pp.CY(barcodeheight);

                        string barcodetype = TALVINIX.B.Ex(ydata.Type, '.', 2, false, false);
                        if (barcodetype == "QR")
                        {
                            // A QR code is square, so its cell height is the column width and its
                            // content height is the inset width.
                            PdfQRCode c2 = new PdfQRCode(pp.Document, valore, ErrorCorrection.H, 4);
                            print[jj] = c2;
                            xheight[jj] = xwidth[jj];
                            xheight2[jj] = xwidth[jj] - d * 2;
                        }
                        else
                        {
                            Barcode barcode = null;
                            try
                            {
                                // "25" and "25V" use interleaved 2 of 5 on the MakeBarCode25
                                // result, "128" uses Code 128, "13" uses EAN-13, and any other
                                // kind uses Code 39. If construction throws, barcode stays null,
                                // but the heights below are still set, so a blank cell of barcode
                                // height is kept.
                                switch (barcodetype)
                                {
                                    case "25":
                                    case "25V":
                                        {
                                            barcode = new BarcodeInterleaved2of5(TALVINIX.B.MakeBarCode25(valore), false);
                                            break;
                                        }
                                    case "128":
                                        {
                                            barcode = new Barcode128(valore);
                                            break;
                                        }
                                    case "13":
                                        {
                                            barcode = new BarcodeEAN13(valore);
                                            break;
                                        }
                                    default:
                                        {
                                            barcode = new Barcode39(valore);
                                            break;
                                        }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            xheight2[jj] = barcodeheight;
                            // The cell also reserves the inset on both sides and one line spacing
                            // at size 6, the size later passed to DrawBarcode.
                            xheight[jj] = xheight2[jj] + d * 2 + fx.LineSpacing(6);
                            print[jj] = barcode;
                        }

                    }

                    // At level 0 the merged column's height goes into heightmerge and not into the
                    // row height, so one tall merged cell does not stretch every row of its group.
                    if (level == 0 && columnmerge == jj)
                    {
                        heightmerge = xheight[jj];
                    }
                    else
                    {
                        // The first column always sets the maximum, even with zero height, because
                        // of the equality test with 0.
                        if (xheight2[jj] > maxheightImage2 || (maxheightImage2 == 0))
                        {
                            maxheightImage2 = xheight2[jj];
                        }

                        if (xheight[jj] > xheightrow)
                        {
                            xheightrow = xheight[jj];
                        }
                    }
                }
                jj++;
            }

            // If the tallest content or the merged cell does not fit, the method returns false
            // without drawing when page jumps are off. Otherwise it jumps, and returns false if
            // the content is still too tall for the fresh space.
            if (maxheightImage2 > maxheight || heightmerge > maxheight)
            {
                // Nuovo Foglio
                if (JumpNextPage == false)
                {
                    return false;
                }
                maxheight = TableNextPage();
                heighttot = 0;
                if (maxheightImage2 > maxheight)
                {
                    return false;
                }
            }

            // Altezza riga
            xheightrow += mBorderCelly * 2;
            bool hasgoneover = false;
            if (xheightrow > maxheight)
            {
                xheightrow = maxheight;
            }

            // Disegno il background
            double xp = x1;
            jj = 0;
            while (jj < cols)
            {

                DrawBack(jj, xp, cury - xheightrow, xwidth[jj] + mBorderCellx * 2, xheightrow, level, jj == 0, jj == cols - 1);

                // Adesso posiziono
                double yy = xheight[jj];
                double yy2 = cury;
                print_pos[jj] = 0;
                double yy3 = yy2 - xheight2[jj];
                // Images and codes are centred vertically in the row. Example: cury 200, row 30
                // and content 20 give yy3 = 200 - 20 - 5 = 175, leaving 5 above and below. The
                // merged column is centred within its own full height, so it sits at the top of
                // its group.
                if (jj != columnmerge)
                    yy3 -= (xheightrow - xheight2[jj]) / 2;
                else
                    yy3 -= (xheight[jj] - xheight2[jj]) / 2;

                if (print[jj] is PdfTextBox)
                {
                    // Orizzontale
                    yy2 += fx.Descent(fnt);
                    // Example for centring: text 10 high in a row 20 high moves down by 5. For
                    // bottom alignment the top becomes cury - row + text height.
                    switch (mVerticalAlign)
                    {
                        case 0:
                            // Centrato
                            if (yy < xheightrow)
                            {
                                yy2 += (yy - xheightrow) / 2;
                            }
                            break;
                        case 2:
                            // Basso
                            yy2 = yy2 - xheightrow + yy;
                            break;
                        case 1:
                            break;
                        default:
                            // Default - Centrato
                            if (yy < xheightrow)
                            {
                                yy2 += (yy - xheightrow) / 2;
                            }
                            break;
                    }

                    // A positive result is stored in print_pos; it marks the text as overflowing
                    // and is later passed back to resume the text on the next page.
                    print_pos[jj] = pp.DrawTextBox_NoTran((PdfTextBox)print[jj], xp + mBorderCellx, yy2, maxheight);

                }
                else if (print[jj] is PdfImage)
                {
                    pp.Contents.SaveGraphicsState();
                    // The image is centred horizontally inside the column by half the width
                    // difference.
                    pp.Contents.DrawImage((PdfImage)print[jj], xp + mBorderCellx + (xwidth[jj] - xwidth2[jj]) / 2, yy3, xwidth2[jj], xheight2[jj]);
                    pp.Contents.RestoreGraphicsState();
                }
                else if (print[jj] is PdfQRCode)
                {
                    pp.Contents.SaveGraphicsState();
                    pp.Contents.TranslateScaleRotate(xp + mBorderCellx + (xwidth[jj] - xwidth2[jj]) / 2, yy3, 1, 0);
                    pp.Contents.DrawQRCode((PdfQRCode)print[jj], 0, 0, xwidth2[jj]);
                    pp.Contents.RestoreGraphicsState();
                }
                else if (print[jj] is Barcode)
                {
                    pp.Contents.SaveGraphicsState();
                    Barcode c1 = print[jj] as Barcode;
                    // Calcolo ratio della dimensione
                    double ratio = xwidth2[jj] / (c1.TotalWidth + 20);
                    pp.Contents.TranslateScaleRotate(xp + mBorderCellx + (xwidth[jj] - xwidth2[jj]) / 2 + ratio * 10, yy3, 1, 0);

                    pp.Contents.DrawBarcode(0, 0, ratio, xheight2[jj], c1, fx, 6);
                    pp.Contents.RestoreGraphicsState();
                }

                if (print_pos[jj] > 0)
                {
                    hasgoneover = true;
                }

                xp += xwidth[jj] + mBorderCellx * 2;
                jj++;
            }

            cury -= xheightrow;

            // For overflowing text the method returns false with the partial row left drawn when
            // jumps are off. Otherwise it opens a new page and draws a continuation row. Its
            // height is the tallest remaining text plus one vertical padding, and only text boxes
            // resume, from their saved positions.
            if (hasgoneover)
            {
                // Nuova pagina per i non pinrtati
                if (JumpNextPage == false)
                {
                    return false;
                }
                maxheight = TableNextPage();
                xp = x1;
                xheightrow = 0;
                jj = 0;
                while (jj < cols)
                {
                    xheight[jj] = 0;
                    if (print_pos[jj] > 0 && (print[jj] is PdfTextBox))
                    {
                        PdfTextBox ptb = print[jj] as PdfTextBox;
                        xheight[jj] = ptb.Height(print_pos[jj], -1);
                        if (xheight[jj] > xheightrow)
                        {
                            xheightrow = xheight[jj];
                        }
                    }
                    jj++;
                }

                // Altezza minima

                xheightrow += mBorderCelly;
                jj = 0;
                while (jj < cols)
                {

                    // Sfondo
                    DrawBack(jj, xp, cury - xheightrow, xwidth[jj] + mBorderCellx * 2, xheightrow, level, jj == 0, jj == cols - 1);
                    if (print_pos[jj] > 0 && (print[jj] is PdfTextBox))
                    {
                        double yy2 = cury + fx.Descent(fnt);
                        pp.DrawTextBox_NoTran((PdfTextBox)print[jj], xp + mBorderCellx, yy2, maxheight, print_pos[jj]);
                    }

                    xp += xwidth[jj] + mBorderCellx * 2;
                    jj++;
                }
                cury -= xheightrow;
            }
            // Adds to heighttot for closerow and hands the final position to pp so that later
            // output follows the table.
            heighttot += xheightrow;
            pp.curposy = cury;
            pp.curposx = x1;

            return true;
        }

        /// <summary>
        /// Splits a value at "$(" or at ") $". '[' counts as '(' only for the search; the parts are
        /// cut from the original string, and a match at index 0 is ignored. Example: "ab$(cd)"
        /// gives "ab" and "$(cd)"; "(ab) $cd" gives "(ab) " and "$cd". With no match the prefix is
        /// empty and the whole value is computed.
        /// </summary>
        private void SeparaFont(string a, ref string sfont, ref string tocalc)
        {
            // Toglie parti fra parentesi iniziali (a sinistra)
            string b = a.Replace("[", "(");
            sfont = "";
            int p = b.IndexOf("$(");
            if (p > 0)
            {
                sfont = a.Substring(0, p);
                tocalc = a.Substring(p);
                return;
            }
            int p1 = b.IndexOf(") $");
            if (p1 > 0)
            {
                sfont = a.Substring(0, p1 + 2);
                tocalc = a.Substring(p1 + 2);
                return;
            }

            tocalc = a;
        }

        /// <summary>
        /// Closes the table. It can extend the columns to the bottom, draws a closing line when the
        /// style has no row lines, and then draws the total row. After that it returns to the
        /// position stored by side-by-side overflow and checks the space left after the table. When
        /// ForcePrint is false, totals are still published as variables but not drawn, and cury
        /// does not move.
        /// </summary>
        public void PrintTotals(bool ForcePrint = true)
        {
            if (pp == null || !pp.isOk)
            {
                return;
            }

            int cols = cc.Count;
            if (cols < 1)
            {
                return;
            }

            // Totale

            bool hasTotal = false;
            foreach (Column k in cc)
            {
                if (k.isTotal == true)
                {
                    hasTotal = true;
                }
            }

            double cpos = x1;
            if (mTuttaAltezza)
            {
                // Fills every column from cury down to y2 so the grid reaches the lower limit,
                // then moves the position there.
                double hmg = cury - y2; // Altezza del testo
                for (int i = 0; i < cc.Count; i++)
                {
                    // Sfondo
                    DrawBack(i, cpos, y2, cc[i].w + mBorderCellx * 2, hmg, 0, i == 0, i == cc.Count - 1);
                    cpos += cc[i].w + mBorderCellx * 2;

                }
                cury = y2;
                pp.curposy = cury;
            }

            // Styles without per-row horizontal lines get a single black line under the last row
            // here.
            if (HoLineeOrizzontali() == false)
            {
                pp.Contents.SaveGraphicsState();
                pp.Contents.SetLineWidth(mDefPenWidth);
                if (mDotLine)
                {
                    pp.Contents.SetDashLine(new[] { mDefPenWidth * 2, mDefPenWidth * 2 }, 0);
                }
                pp.Contents.SetColorStroking(Color.Black);
                pp.Contents.DrawLine(x1, cury, x2, cury);
                pp.Contents.RestoreGraphicsState();
            }

            if (mStyle.Left(1) != "Z" & hasTotal)
            {
                // Haall eventulai totali 
                object[] print = new object[cols];
                double[] xheight = new double[cols];
                double[] xwidth = new double[cols];
                PdfFont fx = pp.Font(pp.DefFont, "B");
                double xheightrow = 0;
                double fnt = pp.DefFontSize;

                int jj = 0;
                foreach (Column c1 in cc)
                {
                    xwidth[jj] = c1.w; // Dimensione colonna
                    xheight[jj] = 0;
                    print[jj] = null;
                    if (c1.isTotal == true)
                    {

                        // Every column gets a variable named from "TOT_{0}" and its index, holding
                        // the formatted total or "" for columns without totals. This happens only
                        // when the style is not 'Z' and at least one column has a total.
                        pp.SetVariabile(TALVINIX.B.DFormat("TOT_{0}", jj), c1.Tot.ToStringN(c1.DecPlaces));

                        string valore = c1.Tot.ToStringN(c1.DecPlaces);
                        PdfTextBox tt = pp.GetTextBox(xwidth[jj], "R", fnt.ToStringP(), valore, 0);
                        xheight[jj] = tt.BoxHeight;
                        print[jj] = tt;
                        if (xheight[jj] > xheightrow)
                        {
                            xheightrow = xheight[jj];
                        }
                    }
                    else
                    {
                        pp.SetVariabile(TALVINIX.B.DFormat("TOT_{0}", jj), "");
                    }
                    jj++;
                }

                // Lascio un po spazio
                double xp = x1;
                // The total row adds 2 units of extra space plus the top and bottom padding to the
                // tallest total.
                xheightrow += 2;
                xheightrow += mBorderCelly * 2;

                if (ForcePrint)
                {
                    jj = 0;
                    while (jj < cols)
                    {
                        if (print[jj] is PdfTextBox)
                        {
                            pp.Contents.SaveGraphicsState();
                            pp.Contents.SetLineWidth(mDefPenWidth);
                            pp.Contents.SetColorStroking(Color.LightGray);
                            pp.Contents.SetColorNonStroking(Color.WhiteSmoke);
                            pp.Contents.DrawRectangle(xp, cury - xheightrow, xwidth[jj] + mBorderCellx * 2, xheightrow, PaintOp.CloseFillStroke);
                            double r = xheight[jj];
                            pp.Contents.RestoreGraphicsState();

                            double yy2 = cury;
                            yy2 += fx.Descent(fnt);
                            // Total text is centred vertically, like text in the default row
                            // alignment.
                            if (r < xheightrow)
                            {
                                yy2 += (r - xheightrow) / 2;
                            }
                            pp.DrawTextBox_NoTran((PdfTextBox)print[jj], xp + mBorderCellx, yy2, 0);

                        }
                        xp += xwidth[jj] + mBorderCellx * 2;
                        jj++;
                    }
                    cury -= xheightrow;
                }
                pp.curposy = cury;
                pp.curposx = x1;
            }

            // After side-by-side overflow, pp.curposy goes back to the bottom of the first slot so
            // later content follows it. The stored value is then cleared.
            if (pp.LastTabley2 > 0)
            {
                cury = pp.LastTabley2;
                pp.curposy = pp.LastTabley2;
                cury = pp.LastTabley2 = 0;
            }

            if (mSpazioDopo > 0)
            {
                // When the space below the current position is less than mSpazioDopo, a new page
                // starts and the position resets to y1n.
                if (pp.WY - pp.Margin - pp.Y(pp.curposy) < mSpazioDopo)
                {
                    // Nuova pagina
                    this.pp.NewPage();
                    pp.curposy = y1n;
                }
            }
        }

        /// <summary>
        /// Returns true for second-letter styles whose cells draw their own horizontal lines, and
        /// false for 'A', 'B', 'G', 'H' and 'Z'.
        /// </summary>
        private bool HoLineeOrizzontali()
        {
            switch (mStyle[1])
            {
                case 'A':
                    return false;
                case 'B':
                    return false;
                case 'G':
                    return false;
                case 'H':
                    return false;
                case 'Z':
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// One table column. w0 is its relative width, w the width computed by ComputeCol, Tot the
        /// running total, Des the header text, and dt holds one Data spec per level.
        /// </summary>
        public class Column
        {
            public int LineNo;

            public double w0;

            public double w;

            public double Tot;

            public string Des;

            /// <summary>
            /// Parsed spec for one level of a column; s holds the value pieces that PrintRow reads
            /// for the cell.
            /// </summary>
            public class Data
            {
                public string Align = "L";

                public string Type = "S";

                /// <summary>
                /// Values go through SeparaFont and pp.Valuta unless the spec contains 'Q', in
                /// which case they are only trimmed.
                /// </summary>
                public bool isValuta = true;

                public bool isNumber;

                public bool isTotal;

                public bool isZero;

                public int DecPlaces;

                public List<string> s = new List<string>();

                /// <summary>
                /// Scans the normalized spec one character at a time. At the first 'B' or 'I' the
                /// rest of the string becomes Type and scanning stops; otherwise Type stays "S"
                /// (text). Later letters override earlier ones. For example, "ZT" ends with isZero
                /// false because 'T' clears it, while "TZ" keeps zeros.
                /// </summary>
                public Data(string xType)
                {
                    xType = TALVINIX.B.MakeKey(xType);
                    for (int i = 0; i < xType.Length; i++)
                    {
                        char ch = xType[i];
                        if (ch == 'B' || ch == 'I')
                        {
                            // Il resto della stringa e' il tipo
                            Type = TALVINIX.B.Mid(xType, i + 1, -1);
                            break;
                        }

                        switch (ch)
                        {
                            // '.' marks a number and takes the decimal places from the digits
                            // after it.
                            case '.':
                                isNumber = true;
                                Align = "R";
                                DecPlaces = TALVINIX.B.ToInt(TALVINIX.B.Mid(xType, i + 2, -1));
                                break;
                            case 'T':
                                isNumber = true;
                                isTotal = true;
                                isZero = false;
                                Align = "R";
                                break;
                            case 'Z':
                                isZero = true;
                                isNumber = true;
                                Align = "R";
                                break;
                            case 'N':
                                isNumber = true;
                                Align = "R";
                                break;
                            case 'Q':
                                isValuta = false;
                                break;
                            case 'C':
                            case 'J':
                            case 'L':
                            case 'R':
                                // The alignment letter itself becomes Align, so the last one in
                                // the spec wins.
                                Align = TALVINIX.B.Mid(xType, i + 1, 1);
                                break;
                        }
                    }
                }
            }

            public Color? BackColor;

            /// <summary>
            /// True if any level's spec is a total; PrintTotals uses this to decide which columns
            /// get a total cell.
            /// </summary>
            public bool isTotal
            {
                get
                {
                    foreach (Data k in dt)
                    {
                        if (k.isTotal == true)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Decimal places of the first total spec, or 0 when the column has none.
            /// </summary>
            public int DecPlaces
            {
                get
                {
                    foreach (Data k in dt)
                    {
                        if (k.isTotal == true)
                        {
                            return k.DecPlaces;
                        }
                    }
                    return 0;
                }
            }

            public List<Data> dt = new List<Data>();

            private Column()
            {
            }
        
            /// <summary>
            /// The width is the first dot-separated field of the type, raised to at least 1. The
            /// level-0 spec is then added at index 0.
            /// </summary>
            public Column(string xDes, string xType, string xData)
            {
                w0 = xType.Ex('.', 1).Calcola();
                if (w0 < 1)
                {
                    w0 = 1;
                }

                Des = xDes;
                dt.Clear();
                AddData(xType, xData);
                Tot = 0;
                LineNo = 0;
                BackColor = null;
            }

            /// <summary>
            /// Splits xData on ',', passes each piece through ParseStampa(true), trims it and drops
            /// empty results. A negative or out-of-range level appends the spec, while an existing
            /// level is replaced. Example: with one spec, level 1 appends at index 1 and level 0
            /// replaces index 0.
            /// </summary>
            public void AddData(string xType, string xData, int livello = -1)
            {
                Data dd = new Data(xType);
                foreach (string k in xData.Dividi(','))
                {
                    string a1 = k.ParseStampa(true).Trim();
                    if (!string.IsNullOrEmpty(a1))
                    {
                        dd.s.Add(a1);
                    }
                }

                if (livello < 0 || livello >= dt.Count)
                {
                    dt.Add(dd);
                }
                else
                {
                    dt[livello] = dd;
                }
            }
        }

        /// <summary>
        /// Only forces a garbage collection; the columns, levels and pp stay as they are.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }
    }
}
