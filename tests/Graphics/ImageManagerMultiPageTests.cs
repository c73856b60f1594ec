/*
 * Checks ImageManager's multi-page TIFF work against fixtures written byte by byte: reading one
 * page, splitting, joining, removing a page, recompressing and saving page by page. Every test
 * starts from doc.tif, made in the constructor, and PageFiles adds single-page files when a test
 * needs separate inputs. Results are checked by Pages. It reads each page's compression tag
 * straight from the file bytes, then the colour at (1, 1) of each frame as System.Drawing decodes
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using FenvoBex.Graphics;

// Namespace Tests.TelroRex, not Tests.Graphics: a namespace named Graphics would hide
// System.Drawing.Graphics from every other test under Tests.
namespace Tests.TelroRex
{
    // ImageManager's jobs that write multi-page TIFFs (System.Drawing's SaveAdd, and Save of one
    // selected frame), run on the gdiplus stand-in that MONO_CONFIG maps (stubs/gdiplus). Each test
    // makes doc.tif, three uncompressed grey pages (dark, light, mid), written by hand.
    public class ImageManagerMultiPageTests : IDisposable
    {
        /// <summary>
        /// Page shades in file order; the checks compare against Grey of these values.
        /// </summary>
        static readonly byte[] Shades = { 40, 200, 90 };
        // TIFF compression tag values.
        const int None = 1, Fax4 = 4, Lzw = 5;
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string doc;

        public ImageManagerMultiPageTests()
        {
            doc = Path.Combine(dir, "doc.tif");
            File.WriteAllBytes(doc, GreyTiff(Shades));
        }

        public void Dispose() { Directory.Delete(dir, true); }

        // One 8x4 8-bit grey page per shade, little-endian, no compression.
        static byte[] GreyTiff(params byte[] shades)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Written as the bytes 49 49 2A 00: the little-endian mark and magic number 42. The
            // first IFD follows at offset 8.
            w.Write(0x002A4949);
            w.Write(8);
            for (int p = 0; p < shades.Length; p++)
            {
                // Pixel data goes right after this page's IFD, which has a 2-byte count, eight
                // 12-byte entries and a 4-byte next offset. For the first page the IFD is at 8 and
                // the strip at 8 + 2 + 96 + 4 = 110.
                int strip = (int)ms.Position + 2 + 8 * 12 + 4;
                // Width 8, height 4, 8 bits, compression 1, black-is-zero, strip offset, one
                // sample and 32 strip bytes. There is no rows-per-strip tag, so the one strip
                // holds the whole page.
                int[,] tags = { { 256, 8 }, { 257, 4 }, { 258, 8 }, { 259, 1 }, { 262, 1 }, { 273, strip }, { 277, 1 }, { 279, 32 } };
                w.Write((ushort)8);
                // Every entry is type 4 (LONG) with a count of 1.
                for (int i = 0; i < 8; i++) { w.Write((ushort)tags[i, 0]); w.Write((ushort)4); w.Write(1); w.Write(tags[i, 1]); }
                // The next IFD starts after this page's 32 pixel bytes, at 142 for the first page;
                // the last page writes 0 to end the chain.
                w.Write(p == shades.Length - 1 ? 0 : strip + 32);
                w.Write(Enumerable.Repeat(shades[p], 32).ToArray());
            }
            return ms.ToArray();
        }

        static Color Grey(byte shade) { return Color.FromArgb(shade, shade, shade); }

        // One single-page file per shade, page0.tif .. page2.tif.
        string[] PageFiles()
        {
            // Written afresh on each call, so page i shows Shades[i].
            return Enumerable.Range(0, 3).Select(i =>
            {
                string f = Path.Combine(dir, "page" + i + ".tif");
                File.WriteAllBytes(f, GreyTiff(Shades[i]));
                return f;
            }).ToArray();
        }

        // Each page's compression tag (read from the file) and the colour of its pixel (1, 1).
        static void Pages(string file, int compression, params Color[] expected)
        {
            byte[] d = File.ReadAllBytes(file);
            List<int> tags = new List<int>();
            // Follows the IFD chain from the offset stored at byte 4. Each IFD's next offset sits
            // after its 2-byte count and 12 bytes per entry, and tag 259's value is read 8 bytes
            // into its entry, from the low two bytes of the value field.
            for (int ifd = BitConverter.ToInt32(d, 4); ifd != 0; ifd = BitConverter.ToInt32(d, ifd + 2 + 12 * BitConverter.ToUInt16(d, ifd)))
                for (int i = 0; i < BitConverter.ToUInt16(d, ifd); i++)
                    if (BitConverter.ToUInt16(d, ifd + 2 + 12 * i) == 259) tags.Add(BitConverter.ToUInt16(d, ifd + 10 + 12 * i));
            // Passes only if there are exactly as many pages as expected colours and each page
            // carries one compression tag equal to the expected value.
            Assert.Equal(Enumerable.Repeat(compression, expected.Length), tags);
            using (Image image = Image.FromFile(file))
            {
                // Pages are the frames of the file's first frame dimension, selected one at a time
                // before pixel (1, 1) is read.
                FrameDimension pages = new FrameDimension(image.FrameDimensionsList[0]);
                Assert.Equal(expected.Select(c => c.ToArgb()), Enumerable.Range(0, image.GetFrameCount(pages)).Select(i =>
                {
                    image.SelectActiveFrame(pages, i);
                    return ((Bitmap)image).GetPixel(1, 1).ToArgb();
                }));
            }
        }

        [Fact]
        public void GetsOnePageAndRefusesSavingOutOfOrder()
        {
            // GetSpecificPage takes a 0-based index, so 1 is the light page with shade 200.
            using (ImageManager m = new ImageManager(doc))
            using (Image page = m.GetSpecificPage(1))
                Assert.Equal(Grey(Shades[1]).ToArgb(), ((Bitmap)page).GetPixel(1, 1).ToArgb());
            // A manager that never ran StartSaveTiff returns false for both the next page and the
            // stop.
            ImageManager saver = new ImageManager();
            Assert.False(saver.NextSaveTiff(doc));
            Assert.False(saver.StopSaveTiff());
        }

        [Fact]
        public void SplitsIntoOneFilePerPage()
        {
            using (ImageManager m = new ImageManager(doc))
            {
                ArrayList files = m.SplitTiffImage(dir, EncoderValue.CompressionNone);
                // Each name is the source's base name, then the 0-based page index, then an
                // upper-case TIF extension, in the given folder.
                Assert.Equal(new[] { "doc0.TIF", "doc1.TIF", "doc2.TIF" }, files.Cast<string>().Select(Path.GetFileName));
                for (int i = 0; i < 3; i++) Pages((string)files[i], None, Grey(Shades[i]));
            }
        }

        [Fact]
        public void JoinsArrayAndListInTheirOrder()
        {
            string[] pages = PageFiles();
            string fromArray = Path.Combine(dir, "array.tif"), fromList = Path.Combine(dir, "list.tif");
            // The array overload keeps the given order, even a reversed one, and applies LZW to
            // every page.
            new ImageManager().JoinTiffImages(new[] { pages[2], pages[0] }, fromArray, EncoderValue.CompressionLZW);
            new ImageManager().JoinTiffImages(new ArrayList(pages), fromList, EncoderValue.CompressionNone);
            Pages(fromArray, Lzw, Grey(Shades[2]), Grey(Shades[0]));
            Pages(fromList, None, Shades.Select(Grey).ToArray());
        }

        [Fact]
        public void RemovesAPage()
        {
            string removed = Path.Combine(dir, "removed.tif");
            // Index 1 drops the light page, leaving dark then mid, recompressed with LZW. The work
            // goes through TempWorkingDir, here a fresh subfolder.
            using (ImageManager m = new ImageManager(doc) { TempWorkingDir = Directory.CreateDirectory(Path.Combine(dir, "work")).FullName })
                m.RemoveAPage(1, EncoderValue.CompressionLZW, removed);
            Pages(removed, Lzw, Grey(Shades[0]), Grey(Shades[2]));
        }

        [Fact]
        public void ConvertsCompressionToBilevelFax4()
        {
            // Fax4 is bilevel, so each grey page comes out solid: the test expects shades 40 and
            // 90 as black and 200 as white.
            string fax = Path.Combine(dir, "fax.tif");
            using (ImageManager m = new ImageManager(doc) { TempWorkingDir = dir })
                m.ConvertTiffFormat(fax, EncoderValue.CompressionCCITT4);
            Pages(fax, Fax4, Color.Black, Color.White, Color.Black);
        }

        [Fact]
        public void SavesPageByPageFromFiles()
        {
            string[] pages = PageFiles();
            string saved = Path.Combine(dir, "saved.tif");
            ImageManager saver = new ImageManager();
            // The start call supplies the first page, the output path and the compression. Each
            // NextSaveTiff appends a page and StopSaveTiff finishes the file, so the pages read
            // back in call order.
            Assert.True(saver.StartSaveTiff(pages[2], saved, EncoderValue.CompressionLZW));
            Assert.True(saver.NextSaveTiff(pages[1]));
            Assert.True(saver.StopSaveTiff());
            Pages(saved, Lzw, Grey(Shades[2]), Grey(Shades[1]));
        }

        [Fact]
        public void SavesPageByPageFromImagesLeavingThemToTheCaller()
        {
            Color[] colours = { Color.Red, Color.Lime, Color.Blue };
            Bitmap[] pages = colours.Select(c =>
            {
                // 32-bit ARGB pages, each filled with one opaque colour.
                Bitmap b = new Bitmap(8, 4, PixelFormat.Format32bppArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b)) g.Clear(c);
                return b;
            }).ToArray();
            string saved = Path.Combine(dir, "saved.tif");
            ImageManager saver = new ImageManager();
            Assert.True(saver.StartSaveTiff(pages[0], saved, EncoderValue.CompressionNone));
            Assert.True(saver.NextSaveTiff(pages[1]) && saver.NextSaveTiff(pages[2]));
            Assert.True(saver.StopSaveTiff());
            Pages(saved, None, colours);
            // The saver leaves the caller's bitmaps undisposed and readable, so the test disposes
            // them itself.
            Assert.Equal(Color.Lime.ToArgb(), pages[1].GetPixel(0, 0).ToArgb());
            foreach (Bitmap b in pages) b.Dispose();
        }
    }
}
