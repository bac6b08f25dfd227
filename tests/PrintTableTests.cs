/*
 * Drives PrintTable through a print object whose PDF goes to a temporary file. The result is
 * checked three ways: the page count through PdfReader, the text through pdftotext, and the pixels
 * through pdftoppm. Each reading helper first calls Chiudi, which writes the file. Later calls to
 * Chiudi do nothing, so a test can read the file twice, but nothing printed after the first read
 * reaches it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfFileWriter;
using PdfSharp.Pdf.IO;
using Xunit;

public class PrintTableTests : IDisposable
{
    /// <summary>
    /// A fresh name per instance; xUnit builds a new instance for each test, so tests share neither
    /// a file nor a document.
    /// </summary>
    private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
    private readonly ZalsalinPrintPDF pp;

    public PrintTableTests()
    {
        pp = new ZalsalinPrintPDF(file);
    }

    public void Dispose()
    {
        File.Delete(file);
        // Render leaves a PNG beside the PDF; File.Delete does not throw for a file that was never
        // made.
        File.Delete(file + ".png");
    }

    /// <summary>
    /// Frame used by every table: columns from 20 mm to x2, rows from 277 down to 20, with Mask
    /// giving the same top and bottom.
    /// </summary>
    private PrintTable Table(double x2 = 190)
    {
        PrintTable pt = new PrintTable(pp);
        pt.x1 = pt.x1a = 20;
        pt.x2 = x2;
        pt.cury = pt.y1b = 277;
        pt.y2 = 20;
        pt.Mask = ",,,277,20";
        pt.extraparam = "";
        return pt;
    }

    private int Pages()
    {
        pp.Chiudi();
        return PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount;
    }

    private string Text()
    {
        pp.Chiudi();
        Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + file + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }

    /// <summary>
    /// Page 1 at 5 pixels a millimetre.
    /// </summary>
    private Bitmap Render()
    {
        pp.Chiudi();
        // 127 dpi is 5 pixels per millimetre (127 / 25.4); -singlefile names the output as the
        // file name plus .png.
        Process.Start("pdftoppm", "-r 127 -png -singlefile -l 1 \"" + file + "\" \"" + file + "\"").WaitForExit();
        return new Bitmap(file + ".png");
    }

    private static Color At(Bitmap b, double x, double y)
    {
        // Document y counts up from the bottom and bitmap rows count down from the top: y = 277 mm
        // gives row (297 - 277) * 5 = 100.
        return b.GetPixel((int)(x * 5), (int)((297 - y) * 5));
    }

    private static int DarkPixels(Bitmap b, double x1, double y1, double x2, double y2)
    {
        int n = 0;
        for (double x = x1; x < x2; x += 0.2)
        {
            for (double y = y1; y < y2; y += 0.2)
            {
                if (At(b, x, y).GetBrightness() < 0.3) n++;
            }
        }
        return n;
    }

    [Fact]
    public void TableWithHeaderAndTotals()
    {
        PrintTable pt = Table();
        pt.AddColumn("Article", "3", "$(ART)");
        pt.AddColumn("Qty", "1.0T", "$(QTY)");
        // The expectations pin the format letters. A zero Qty (1.0T) prints blank, but a zero
        // Price (1.2TZ) prints 0.00. Raw (1QT) prints its template unreplaced and totals 0.
        // Article has no T and leaves TOT_0 empty.
        pt.AddColumn("Price", "1.2TZ", "$(PRICE)*2");
        pt.AddColumn("Raw", "1QT", "$(QTY)");
        pt.PrintHeader();
        string[,] rows = { { "Bolt", "12", "1,5" }, { "Nut", "0", "0" } };
        for (int i = 0; i < 2; i++)
        {
            pp.SetVariabile("ART", rows[i, 0]);
            pp.SetVariabile("QTY", rows[i, 1]);
            pp.SetVariabile("PRICE", rows[i, 2]);
            Assert.True(pt.PrintRow(0));
        }
        pt.PrintTotals();
        Assert.Equal("", pp.Valuta("$(TOT_0)"));
        Assert.Equal("12", pp.Valuta("$(TOT_1)"));
        Assert.Equal("3.00", pp.Valuta("$(TOT_2)"));
        Assert.Equal("0", pp.Valuta("$(TOT_3)"));
        string text = Text();
        Assert.Matches(@"Article\s+Qty\s+Price\s+Raw", text);
        Assert.Matches(@"Bolt\s+12\s+3\.00\s+\$\(QTY\)", text);
        Assert.Matches(@"Nut\s+0\.00\s+\$\(QTY\)", text);
        Assert.Matches(@"12\s+3\.00\s+0\s*$", text.TrimEnd());
    }

    [Fact]
    public void Styles()
    {
        Func<string, double> rowHeight = style =>
        {
            PrintTable t = Table();
            t.AddColumn("A", "1", "x");
            t.SetStyle(style);
            double top = t.cury;
            t.PrintRow(0);
            return top - t.cury;
        };
        // Raising the third style field from 1 to 3 adds 4 mm; /S100 adds 2 * 100 * 0.0176 = 3.52
        // mm.
        Assert.Equal(rowHeight("BB_1_1") + 4, rowHeight("BB_1_3"), 6);
        Assert.Equal(rowHeight("BB_1_1") + 2 * 100 * 0.0176, rowHeight("BB_1_1/S100"), 6);

        foreach (char header in "ABCDZX")
        {
            foreach (char body in "ABCDEFGHZX")
            {
                PrintTable pt = Table();
                pt.cury = pp.curposy;
                pt.AddColumn("Name", "1", "x");
                pt.AddColumn("Sum", "1T", "1");
                pt.SetStyle(header.ToString() + body + "_1_1_2/L16");
                double top = pt.cury;
                pt.PrintHeader();
                // Only header letter Z prints no header, so the cursor stays put exactly then.
                Assert.True((header == 'Z') == (pp.curposy == top), header + " " + body + " " + top + " " + pp.curposy);
                pt.PrintRow(0);
                pt.PrintTotals();
            }
        }

        PrintTable full = Table();
        full.AddColumn("A", "1", "x");
        full.SetStyle("2");
        full.PrintRow(0);
        full.PrintTotals();
        // Style 2 is expected to leave the cursor at the bottom edge, y2 = 20, after the totals.
        Assert.Equal(20, pp.curposy);

        PrintTable after = Table();
        after.AddColumn("A", "1", "x");
        after.SetStyle("/A300");
        after.PrintRow(0);
        PdfContents page = pp.Contents;
        after.PrintTotals();
        // /A300 makes the totals start a new page, seen as a new Contents object.
        Assert.NotSame(page, pp.Contents);
    }

    [Fact]
    public void PageFlow()
    {
        PrintTable pt = Table();
        pt.AddColumn("Text", "1", "row");
        pt.PrintHeader();
        int rows = 0;
        // PrintRow(0, false) reports false instead of breaking the page once a row no longer fits.
        // The 257 mm frame holds between 30 and 60 one-line rows.
        while (pt.PrintRow(0, false))
        {
            rows++;
        }
        Assert.InRange(rows, 30, 60);
        // With the default argument the row breaks the page instead, the table keeps 277 as its
        // top, and the row prints below it.
        Assert.True(pt.PrintRow(0));
        Assert.Equal(277, pp.LastTabley1);
        Assert.True(pt.cury < 277);

        // Character 127 splits the text into four one-line paragraphs: a, b, c and d. A limit of
        // 2.5 lines draws two and returns index 2. A second call resumes there with no limit and
        // returns 0.
        PdfTextBox box = pp.GetTextBox(50, "J", "9", "a\u007fb\u007fc\u007fd", 0);
        double line = box.Height(0, 0);
        Assert.Equal(2, pp.DrawTextBox_NoTran(box, 20, 200, line * 2.5));
        Assert.Equal(line * 2, box.Height(2, -1), 6);
        Assert.Equal(0, pp.DrawTextBox_NoTran(box, 20, 100, 0, 2));
        Assert.Equal(2, Pages());
        Assert.Contains("** Continue **", Text());
    }

    [Fact]
    public void SideBySideColumns()
    {
        // A 40 mm wide table with extraparam X continues in a further column to the right instead
        // of on a new page, so after 100 rows its left edge is past 100 mm.
        PrintTable pt = Table(60);
        pt.extraparam = "X";
        pt.AddColumn("Text", "1", "row");
        pt.PrintHeader();
        for (int i = 0; i < 100; i++)
        {
            pt.PrintRow(0);
        }
        Assert.True(pt.x1 > 100);
        pt.PrintTotals();
        Assert.InRange(pp.curposy, 20, 30);

        PrintTable tall = Table(60);
        tall.extraparam = "X";
        tall.AddColumn("Code", "1B.39.30", "X");
        while (tall.PrintRow(0, false))
        {
        }
        Assert.True(tall.PrintRow(0));
        Assert.Equal(1, Pages());
    }

    [Fact]
    public void LevelsAndMergedCells()
    {
        PrintTable pt = Table();
        pt.AddSubTable("SELECT * FROM ordini").AddSubTable("SELECT * FROM righe WHERE ordine = \"$(ID)\"");
        pt.AddColumn("Order", "1", "$(ID),$(N1),$(N2),$(N3)");
        pt.AddColumn("Line", "2", "$(ID)");
        pt.AddSubColumn(1, "2", "$(RIGA)");
        // Two chained sub-tables give two levels; GetSql for a level past the last gives an empty
        // string.
        Assert.Equal(2, pt.Levels);
        Assert.Equal("SELECT * FROM righe WHERE ordine = \"$(ID)\"", pt.GetSql(1));
        Assert.Equal("", pt.GetSql(2));
        pt.columnmerge = 0;
        pp.SetVariabile("ID", "A1");
        pp.SetVariabile("N1", "first");
        pp.SetVariabile("N2", "second");
        pp.SetVariabile("N3", "third");
        pp.SetVariabile("RIGA", "line one");
        double top = pt.cury;
        pt.PrintRow(0);
        pt.PrintRow(1);
        pt.closerow();
        // The Order cell holds four comma-separated values, one per line, so the merged row is
        // four default line spacings high.
        Assert.Equal(top - 4 * pp.Font(pp.DefFont).LineSpacing(pp.DefFontSize), pt.cury, 6);
        Assert.Matches(@"A1\s+A1", Text());
        Assert.Contains("line one", Text());
    }

    [Fact]
    public void BackgroundColours()
    {
        PrintTable pt = Table();
        pt.AddColumn("A", "1", "x");
        pt.AddColumn("B", "1", "x");
        pt.SetBackColor(0, Color.Red);
        pt.SetBackColorCom(1, Color.Lime);
        pt.PrintRow(0);
        // This point is 1 mm above the first row's bottom edge. Two weight-1 columns split 170 mm,
        // so x 80 lies in A (20 to 105) and x 180 in B (105 to 190).
        double middle = pt.cury + 1;
        pt.ResetBackColor();
        pt.PrintRow(0);
        Bitmap b = Render();
        Assert.Equal(Color.Red.ToArgb(), At(b, 80, middle).ToArgb());
        Assert.Equal(Color.Lime.ToArgb(), At(b, 180, middle).ToArgb());
        Assert.Equal(Color.White.ToArgb(), At(b, 80, pt.cury + 1).ToArgb());
    }

    [Fact]
    public void ImageCells()
    {
        string png = Path.ChangeExtension(file, ".blue.png");
        using (Bitmap blue = new Bitmap(20, 10))
        using (Graphics g = Graphics.FromImage(blue))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.Blue);
            blue.Save(png);
            // One bitmap gives both sources: blue on disk, then red in the data URI, so each
            // colour shows which source a cell drew.
            g.Clear(Color.Red);
            blue.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            pp.SetVariabile("DATA", "data:image/png;base64," + Convert.ToBase64String(ms.ToArray()));
        }
        pp.SetVariabile("FILE", png);
        PrintTable pt = Table();
        pt.AddColumn("Data", "1I", "$(DATA)");
        pt.AddColumn("File", "1I", "$(FILE)");
        pt.PrintRow(0);
        double middle = (277 + pt.cury) / 2;
        Bitmap b = Render();
        File.Delete(png);
        Assert.Equal(Color.Red.ToArgb(), At(b, 62, middle).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), At(b, 148, middle).ToArgb());
    }

    [Fact]
    public void BarcodeCells()
    {
        PrintTable pt = Table();
        string[] types = { "1B", "1B.128", "1B.13", "1B.25", "1B.QR", "1B.13" };
        string[] values = { "ABC-12", "Abc-12", "4006381333931", "12345", "hello", "ABC" };
        for (int i = 0; i < types.Length; i++)
        {
            pt.AddColumn("C" + i, types[i], "$(V" + i + ")");
            pp.SetVariabile("V" + i, values[i]);
        }
        pt.SetStyle("BZ_");
        pt.PrintRow(0);
        // Six weight-1 columns share 170 mm. Samples stay 1 mm inside each column and run from 1
        // mm above the row bottom to 276.
        double width = 170.0 / types.Length;
        Bitmap b = Render();
        for (int i = 0; i < types.Length; i++)
        {
            int dark = DarkPixels(b, 21 + i * width, pt.cury + 1, 19 + (i + 1) * width, 276);
            // ABC is not a valid EAN-13 value, so the last cell is expected to stay blank while
            // the other five draw bars.
            Assert.True(i < 5 ? dark > 100 : dark == 0, types[i] + ": " + dark);
        }
        string text = Text();
        Assert.Contains("ABC-12", text);
        Assert.Contains("4006381333931", text);
        // 12345 has five digits, and interleaved 2 of 5 encodes digits in pairs, so the printed
        // text gains a leading 0.
        Assert.Contains("012345", text);
    }

    [Fact]
    public void RowsThatCannotPrint()
    {
        // A table with no columns prints no row.
        Assert.False(Table().PrintRow(0));
        PrintTable tall = Table();
        tall.AddColumn("Code", "1B.39.300", "X");
        // The third barcode field, 300 rather than the 30 used above, makes the row too tall to
        // print, yet the attempt still leaves a second page.
        Assert.False(tall.PrintRow(0));
        Assert.Equal(2, Pages());
        PrintTable closed = Table();
        closed.AddColumn("A", "1", "x");
        // Pages has already closed the document, so this row fails.
        Assert.False(closed.PrintRow(0));
    }
}
