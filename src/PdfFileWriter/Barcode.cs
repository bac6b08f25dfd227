/*
 * Computes the page area a bar code needs. Derived classes fill Text, TotalWidth and the code
 * array and override BarWidth. GetBarcodeBox scales TotalWidth by the width of one unit and
 * returns a BarcodeBox holding the drawing offset and the total size. That box is widened to fit
 * the caption and raised by one text line when a font is given.
 */
using System;

namespace PdfFileWriter
{
	public class BarcodeBox
	{
		public double OriginX, OriginY, TotalWidth, TotalHeight;

		public BarcodeBox(double TotalWidth, double TotalHeight)
		{
			this.TotalWidth = TotalWidth;
			this.TotalHeight = TotalHeight;
		}

		public BarcodeBox(double OriginX, double OriginY, double TotalWidth, double TotalHeight)
		{
			this.OriginX = OriginX;
			this.OriginY = OriginY;
			this.TotalWidth = TotalWidth;
			this.TotalHeight = TotalHeight;
		}
	}

	//======================================================================================

	public class Barcode
	{
		internal int[] _CodeArray;
		/// <summary>
		/// Returns a copy, so callers cannot alter the stored array.
		/// </summary>
		public int[] CodeArray { get { return (int[])_CodeArray.Clone(); } }
		public string Text { get; protected set; }
		public int BarCount { get; protected set; }
		public int TotalWidth { get; protected set; }

		protected Barcode() { }

		public virtual int BarWidth(int Index)
		{
			throw new System.ApplicationException("Barcode.BarWidth: Not defined in derived class");
		}

		public virtual BarcodeBox GetBarcodeBox(double BarWidth, double BarcodeHeight, PdfFont TextFont, double FontSize)
		{
			if (TextFont == null) return new BarcodeBox(BarWidth * TotalWidth, BarcodeHeight); //no text defined
			double barWidth = BarWidth * TotalWidth;
			double textWidth = TextFont.TextWidth(FontSize, Text);
			double originX = 0;
			if (textWidth > barWidth) //text wider than bar code: centre bar code and extend canvas
			{
				// Example: 95 units at 1.0 give 95, and a caption 100 wide sets originX to 2.5 and
				// the box width to 100.
				originX = 0.5 * (textWidth - barWidth);
				barWidth = textWidth;
			}

			double lineSpacing = TextFont.LineSpacing(FontSize);
			//centre bar code above text 
			return new BarcodeBox(originX, lineSpacing, barWidth, BarcodeHeight + lineSpacing);
		}
	}

}
