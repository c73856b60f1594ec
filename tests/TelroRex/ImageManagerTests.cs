using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using FenvoBex.Graphics;

namespace Tests.TelroRex
{
    // Each test makes doc.tif, a three-page grey TIFF. Split, join, page removal, compression
    // change and a successful Start/Next/StopSaveTiff are not tested: libgdiplus 6.1 has no
    // SaveAdd (NotImplemented) and saves every frame of a multi-page image (README, Examples).
    public class ImageManagerTests : IDisposable
    {
        static readonly Color[] Grey = { Color.FromArgb(64, 64, 64), Color.FromArgb(128, 128, 128), Color.FromArgb(192, 192, 192) };
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string doc;

        public ImageManagerTests()
        {
            doc = Path.Combine(dir, "doc.tif");
            File.WriteAllBytes(doc, GreyTiff(Grey.Select(c => c.R).ToArray()));
        }

        // A baseline multi-page TIFF, one uncompressed 8-bit grey 16x8 page per shade, written by
        // hand because libgdiplus cannot write a second page.
        static byte[] GreyTiff(byte[] shades)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(new byte[] { 0x49, 0x49, 42, 0 });
            w.Write(8);
            foreach (byte shade in shades)
            {
                long strip = ms.Position + 2 + 8 * 12 + 4;
                ushort[,] tags = { { 256, 16 }, { 257, 8 }, { 258, 8 }, { 259, 1 }, { 262, 1 }, { 273, 0 }, { 277, 1 }, { 279, 128 } };
                w.Write((ushort)8);
                for (int i = 0; i < 8; i++)
                {
                    w.Write(tags[i, 0]); w.Write((ushort)4); w.Write(1);
                    w.Write(tags[i, 0] == 273 ? (int)strip : tags[i, 1]);
                }
                bool last = shade == shades[shades.Length - 1];
                w.Write(last ? 0 : (int)(strip + 128));
                w.Write(Enumerable.Repeat(shade, 128).ToArray());
            }
            return ms.ToArray();
        }

        public void Dispose() { Directory.Delete(dir, true); }

        // One single-page file per shade, page0.tif .. page2.tif.
        string[] OnePageFiles()
        {
            return Enumerable.Range(0, 3).Select(i =>
            {
                string f = Path.Combine(dir, "page" + i + ".tif");
                File.WriteAllBytes(f, GreyTiff(new[] { Grey[i].R }));
                return f;
            }).ToArray();
        }
    }
}
