// Stand-in for the outside PdfFileWriter library: the bar codes, encoded by ZXing.Net. A value
// that ZXing refuses throws.
using System.Collections.Generic;
using System.Linq;
using ZXing.OneD;

namespace PdfFileWriter
{
    /// <summary>
    /// _CodeArray holds the run lengths of bars and spaces, starting with a bar.
    /// </summary>
    public abstract class BarcodeModules : Barcode
    {
        protected BarcodeModules(string Text, bool[] Modules)
        {
            List<int> runs = new List<int>();
            int first = System.Array.IndexOf(Modules, true), last = System.Array.LastIndexOf(Modules, true);
            for (int i = first; i <= last; i++)
            {
                if (i > first && Modules[i] == Modules[i - 1]) runs[runs.Count - 1]++;
                else runs.Add(1);
            }
            _CodeArray = runs.ToArray();
            this.Text = Text;
            BarCount = runs.Count;
            TotalWidth = runs.Sum();
        }

        public override int BarWidth(int Index)
        {
            return _CodeArray[Index];
        }
    }

    public class Barcode39 : BarcodeModules
    {
        public Barcode39(string Text) : base(Text, new Code39Writer().encode(Text))
        {
        }
    }

    public class Barcode128 : BarcodeModules
    {
        public Barcode128(string Text) : base(Text, new Code128Writer().encode(Text))
        {
        }
    }

    public class BarcodeEAN13 : BarcodeModules
    {
        public BarcodeEAN13(string Text) : base(Text, new EAN13Writer().encode(Text))
        {
        }
    }

    public class BarcodeInterleaved2of5 : BarcodeModules
    {
        public BarcodeInterleaved2of5(string Text, bool AddChecksum) : this(AddChecksum ? Text + CheckDigit(Text) : Text)
        {
        }

        private BarcodeInterleaved2of5(string Text) : base(Text, new ITFWriter().encode(Text))
        {
        }

        /// <summary>
        /// Weights 3 and 1 from the rightmost digit.
        /// </summary>
        private static int CheckDigit(string Text)
        {
            int sum = Text.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return (10 - sum % 10) % 10;
        }
    }
}
