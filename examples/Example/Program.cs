/*
 * Evaluates each command-line argument with Calculator and prints the result, then writes a
 * two-row, six-column table to example.pdf. Each column holds a template such as $(ART). For every
 * row the loop sets those variables on the print object before PrintRow fills the templates.
 * PrintTotals then stores the column totals as TOT_n variables, and one of them is read back after
 * Chiudi has written the file.
 */
using System;
using System.Drawing;
using System.IO;
using PdfFileWriter;
using TALVINIX;

class Program
{
	/// <summary>
	/// Evaluates the arguments, then prints a small table into example.pdf.
	/// </summary>
	static void Main(string[] args)
	{
		foreach (string e in args)
		{
			Console.WriteLine("{0} = {1}", e, Calculator.calcola(e).ToStringP());
		}

		ZalsalinPrintPDF pp = new ZalsalinPrintPDF("example.pdf");
		PrintTable pt = new PrintTable(pp);
		// Millimetres from the bottom left of the A4 page: columns span 20 to 190, and rows run
		// down from 277 (297 minus 20) to 20.
		pt.x1 = pt.x1a = 20;
		pt.x2 = 190;
		pt.cury = pt.y1b = 277;
		pt.y2 = 20;
		pt.Mask = ",,,277,20";
		pt.extraparam = "";
		pt.AddColumn("Article", "3", "$(ART)");
		pt.AddColumn("Qty", "1.0T", "$(QTY)");
		pt.AddColumn("Price", "1.2T", "$(PRICE)");
		pt.AddColumn("Picture", "2I2", "$(IMG)");
		pt.AddColumn("Code", "2B2.128.8", "$(CODE)");
		pt.AddColumn("QR", "2B2.QR", "$(CODE)");
		pt.SetStyle("AE_1_1_0");
		pt.PrintHeader();

		string[,] rows = { { "Red bolt M6", "12", "3.5", "RB-006" }, { "Blue nut M6 with a long description that wraps", "30", "0.2", "BN-006" } };
		for (int i = 0; i < rows.GetLength(0); i++)
		{
			pp.SetVariabile("ART", rows[i, 0]);
			pp.SetVariabile("QTY", rows[i, 1]);
			pp.SetVariabile("PRICE", rows[i, 2]);
			pp.SetVariabile("CODE", rows[i, 3]);
			pp.SetVariabile("IMG", Picture(i == 0 ? Color.Red : Color.Blue));
			pt.PrintRow(0);
		}
		pt.PrintTotals();
		pp.Chiudi();
		Console.WriteLine("example.pdf written; total quantity {0}", pp.Valuta("$(TOT_1)"));
	}

	static string Picture(Color c)
	{
		using (Bitmap b = new Bitmap(60, 40))
		using (MemoryStream ms = new MemoryStream())
		{
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.White);
				g.FillEllipse(new SolidBrush(c), 5, 5, 50, 30);
			}
			b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
		}
	}
}
