using System;
using System.Collections;
using System.Collections.Generic;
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

        static Bitmap Page(Color c)
        {
            Bitmap b = new Bitmap(16, 8, PixelFormat.Format24bppRgb);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b)) g.Clear(c);
            return b;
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

        string Sub(string name) { return Directory.CreateDirectory(Path.Combine(dir, name)).FullName; }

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
        // TIFF encoder writes every frame whatever frame is active, so on this machine the split
        // pages hold all pages and nothing can append a page. These tests state the jobs and run
        // once GDI+ here can do both.
        const string NoSaveAdd = "libgdiplus: SaveAdd not implemented, Save writes all frames";

        [Fact]
        public void CountsPagesAndGetsOnePage()
        {
            using (ImageManager m = new ImageManager(doc))
            {
                Assert.Equal(3, m.PageCount);
                using (Image page = m.GetSpecificPage(2))
                    Assert.Equal(Grey[2].ToArgb(), ((Bitmap)page).GetPixel(1, 1).ToArgb());
                Assert.ThrowsAny<Exception>(() => m.GetSpecificPage(3));
            }
        }

        [Fact]
        public void SaveSequenceOutOfOrderAndSingleFileJoinNeedNoEncoder()
        {
            ImageManager saver = new ImageManager();
            string[] pages = OnePageFiles(), single = { pages[1] };
            string output = Path.Combine(dir, "out.tif");
            Assert.False(saver.NextSaveTiff(pages[0]));
            Assert.False(saver.StopSaveTiff());
            Assert.False(saver.StartSaveTiff(Path.Combine(dir, "missing.tif"), output, EncoderValue.CompressionLZW));
            saver.JoinTiffImages(single, output, EncoderValue.CompressionLZW);
            Assert.Equal(File.ReadAllBytes(pages[1]), File.ReadAllBytes(output));
        }

        [Fact(Skip = NoSaveAdd)]
        public void SplitsIntoOneFilePerPage()
        {
            using (ImageManager m = new ImageManager(doc))
            {
                ArrayList files = m.SplitTiffImage(Sub("split"), EncoderValue.CompressionNone);
                Assert.Equal(new[] { "doc0.TIF", "doc1.TIF", "doc2.TIF" }, files.Cast<string>().Select(Path.GetFileName));
                for (int i = 0; i < 3; i++) SameColours(new[] { Grey[i] }, (string)files[i]);
            }
        }

        [Fact(Skip = NoSaveAdd)]
        public void JoinsFromArrayAndListInTheirOrder()
        {
            string[] pages = OnePageFiles();
            ImageManager joiner = new ImageManager();
            string fromArray = Path.Combine(dir, "array.tif"), fromList = Path.Combine(dir, "list.tif");
            joiner.JoinTiffImages(new[] { pages[2], pages[0] }, fromArray, EncoderValue.CompressionLZW);
            joiner.JoinTiffImages(new ArrayList(pages), fromList, EncoderValue.CompressionNone);
            SameColours(new[] { Grey[2], Grey[0] }, fromArray);
            SameColours(Grey, fromList);
        }

        [Fact(Skip = NoSaveAdd)]
        public void RemovesAPageAndConvertsCompression()
        {
            string removed = Path.Combine(dir, "removed.tif"), plain = Path.Combine(dir, "plain.tif"), lzw = Path.Combine(dir, "lzw.tif");
            using (ImageManager m = new ImageManager(doc) { TempWorkingDir = Sub("work") })
            {
                m.RemoveAPage(1, EncoderValue.CompressionNone, removed);
                m.ConvertTiffFormat(plain, EncoderValue.CompressionNone);
                m.ConvertTiffFormat(lzw, EncoderValue.CompressionLZW);
            }
            SameColours(new[] { Grey[0], Grey[2] }, removed);
            SameColours(Grey, plain);
            SameColours(Grey, lzw);
            Assert.True(new FileInfo(lzw).Length < new FileInfo(plain).Length);
        }

        [Fact(Skip = NoSaveAdd)]
        public void SavesPageByPageFromFilesAndFromImages()
        {
            string[] files = OnePageFiles();
            ImageManager saver = new ImageManager();
            string fromFiles = Path.Combine(dir, "files.tif"), fromImages = Path.Combine(dir, "images.tif");
            Assert.True(saver.StartSaveTiff(files[2], fromFiles, EncoderValue.CompressionLZW));
            Assert.True(saver.NextSaveTiff(files[1]));
            Assert.True(saver.StopSaveTiff());
            SameColours(new[] { Grey[2], Grey[1] }, fromFiles);

            Bitmap[] pages = Grey.Select(Page).ToArray();
            Assert.True(saver.StartSaveTiff(pages[0], fromImages, EncoderValue.CompressionLZW));
            Assert.True(saver.NextSaveTiff(pages[1]));
            Assert.True(saver.NextSaveTiff(pages[2]));
            Assert.True(saver.StopSaveTiff());
            SameColours(Grey, fromImages);
        }
    }
}
