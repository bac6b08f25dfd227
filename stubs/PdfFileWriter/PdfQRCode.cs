// Stand-in for the outside PdfFileWriter library: a QR code's modules, encoded by ZXing.Net.
using ZXing.QrCode.Internal;

namespace PdfFileWriter
{
    public enum ErrorCorrection
    {
        L,
        M,
        Q,
        H
    }

    public class PdfQRCode
    {
        internal readonly bool[,] Dark;
        internal readonly int Dimension;

        /// <summary>
        /// QuietZone is the white border, in modules.
        /// </summary>
        public PdfQRCode(PdfDocument Document, string Text, ErrorCorrection ErrorCorrection, int QuietZone)
        {
            ErrorCorrectionLevel[] levels = { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H };
            ByteMatrix m = Encoder.encode(Text, levels[(int)ErrorCorrection]).Matrix;
            Dimension = m.Width + 2 * QuietZone;
            Dark = new bool[Dimension, Dimension];
            for (int r = 0; r < m.Height; r++)
            {
                for (int c = 0; c < m.Width; c++)
                {
                    Dark[r + QuietZone, c + QuietZone] = m[c, r] == 1;
                }
            }
        }
    }
}
