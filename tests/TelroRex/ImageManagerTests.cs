using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using FenvoBex.Graphics;

namespace Tests.TelroRex
{
    // Each test makes doc.tif, a three-page TIFF with a red, a green and a blue page.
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
        // hand because libgdiplus cannot write a second page (see the join tests below).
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

        static Color[] Colours(string file)
        {
            using (Image image = Image.FromFile(file))
            {
                FrameDimension pages = new FrameDimension(image.FrameDimensionsList[0]);
                return Enumerable.Range(0, image.GetFrameCount(pages)).Select(i =>
                {
                    image.SelectActiveFrame(pages, i);
                    return ((Bitmap)image).GetPixel(1, 1);
                }).ToArray();
            }
        }

        static void SameColours(Color[] expected, string file)
        {
            Assert.Equal(expected.Select(c => c.ToArgb()), Colours(file).Select(c => c.ToArgb()));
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

        // libgdiplus 6.1 (Debian 12) has no GdipSaveAdd/GdipSaveAddImage (NotImplemented) and its
        // TIFF encoder writes every frame whatever frame is active, so on this machine split pages
        // hold all pages and no page can be appended. This test states those jobs for a GDI+ that can.
        [Fact(Skip = "libgdiplus: SaveAdd not implemented, Save writes all frames")]
        public void SplitsJoinsRemovesConvertsAndSavesPageByPage()
        {
            string[] one = OnePageFiles();
            string joined = Path.Combine(dir, "joined.tif"), removed = Path.Combine(dir, "removed.tif"), saved = Path.Combine(dir, "saved.tif");
            using (ImageManager m = new ImageManager(doc) { TempWorkingDir = dir })
            {
                ArrayList files = m.SplitTiffImage(dir, EncoderValue.CompressionNone);
                Assert.Equal(Path.Combine(dir, "doc1.TIF"), files[1]);
                SameColours(new[] { Grey[1] }, (string)files[1]);
                m.RemoveAPage(1, EncoderValue.CompressionLZW, removed);
                SameColours(new[] { Grey[0], Grey[2] }, removed);
                m.ConvertTiffFormat(joined, EncoderValue.CompressionLZW);
                SameColours(Grey, joined);
            }
            ImageManager saver = new ImageManager();
            saver.JoinTiffImages(new[] { one[2], one[0] }, joined, EncoderValue.CompressionLZW);
            SameColours(new[] { Grey[2], Grey[0] }, joined);
            saver.JoinTiffImages(new ArrayList(one), joined, EncoderValue.CompressionNone);
            SameColours(Grey, joined);
            Assert.True(saver.StartSaveTiff(one[2], saved, EncoderValue.CompressionLZW) && saver.NextSaveTiff(one[1]) && saver.StopSaveTiff());
            SameColours(new[] { Grey[2], Grey[1] }, saved);
            Bitmap[] pages = one.Select(f => (Bitmap)Image.FromFile(f)).ToArray();
            Assert.True(saver.StartSaveTiff(pages[0], saved, EncoderValue.CompressionLZW) && saver.NextSaveTiff(pages[1]) && saver.StopSaveTiff());
            SameColours(new[] { Grey[0], Grey[1] }, saved);
        }
    }
}
