/*
 * Drives a ConferenceControl over hand-made TIFF pages and checks two layers: the strokes kept in
 * the memo, read back by saving it to a file, and the composite shown in pictureBox1, read pixel
 * by pixel. Page writes the fixture, Pen forwards each stroke with the same fixed trailing
 * arguments, and Memo and Shown read the two layers. A page must be set with SetPage before any
 * drawing. The control and the temp folder belong to one test instance, and Dispose releases both.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using FenvoBex.FormControl;
using Xunit;

namespace Tests.FormControl
{
    public class ConferenceControlTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder for each test instance; Dispose deletes it together with every
        /// fixture and saved memo.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly ConferenceControl surface = new ConferenceControl();

        public void Dispose()
        {
            surface.Dispose();
            Directory.Delete(dir, true);
        }

        // A baseline TIFF, one uncompressed 8-bit grey 100x80 page per shade (libgdiplus cannot append pages).
        private string Page(params byte[] shades)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Little-endian header: the byte-order mark, the TIFF magic number 42, then a zero
            // first-IFD offset at byte 4 that the first page patches.
            w.Write((ushort)0x4949); w.Write((ushort)42); w.Write(0);
            // Offset of the field that must receive the next IFD's offset. It starts at the
            // header's slot (4), then moves to each page's next-IFD field.
            long link = 4;
            foreach (byte shade in shades)
            {
                long data = ms.Position;
                // 100 × 80 = 8000 one-byte pixels, all of one shade, written before the page's
                // IFD.
                for (int i = 0; i < 8000; i++) w.Write(shade);
                long ifd = ms.Position;
                // Back-patches the pending link with this IFD's offset, then returns to the end.
                // For the first page the data fills bytes 8..8007 and the IFD starts at 8008, so
                // byte 4 receives 8008.
                ms.Position = link; w.Write((int)ifd); ms.Position = ifd;
                // Width, height, bits per sample, no compression, black-is-zero, strip offset, one
                // sample, 80 rows per strip and 8000 strip bytes. The middle number is the field
                // type: 3 for SHORT, 4 for LONG.
                int[][] tags = { new[] { 256, 3, 100 }, new[] { 257, 3, 80 }, new[] { 258, 3, 8 }, new[] { 259, 3, 1 }, new[] { 262, 3, 1 },
                                 new[] { 273, 4, (int)data }, new[] { 277, 3, 1 }, new[] { 278, 3, 80 }, new[] { 279, 4, 8000 } };
                w.Write((ushort)tags.Length);
                foreach (int[] t in tags)
                {
                    w.Write((ushort)t[0]); w.Write((ushort)t[1]); w.Write(1);
                    // Each 12-byte entry holds the tag, the type, a count of 1 and a 4-byte value;
                    // a SHORT value sits in the first two bytes, followed by zero padding.
                    if (t[1] == 3) { w.Write((ushort)t[2]); w.Write((ushort)0); } else w.Write(t[2]);
                }
                // A zero next-IFD offset ends the chain unless a later page patches this spot.
                link = ms.Position; w.Write(0);
            }
            // Always the same name, so a second call within one test overwrites the first file.
            string name = Path.Combine(dir, "doc.tiff");
            File.WriteAllBytes(name, ms.ToArray());
            return name;
        }

        private void Pen(EnumPenType kind, int x1, int y1, int x2, int y2, Color color, int size = 4, int blend = 255, GraphicsPath path = null)
        {
            surface.DrawConferencePen(kind, size, color, blend, new Point(x1, y1), new Point(x2, y2), null, path, 0, 2, 2);
        }

        private Bitmap Memo()
        {
            string name = Path.Combine(dir, Path.GetRandomFileName() + ".jpg");
            surface.SaveMemo(name);
            // The saved file is read into memory first, so the returned Bitmap is built from a
            // stream and not from the file name.
            using (var stream = new MemoryStream(File.ReadAllBytes(name))) return new Bitmap(stream);
        }

        /// <summary>
        /// Reads the composite image the control displays, as opposed to the memo layer.
        /// </summary>
        private Color Shown(int x, int y) => ((Bitmap)surface.pictureBox1.Image).GetPixel(x, y);

        [Fact]
        public void EveryPenKindLandsOnTheMemoLayerAndPreviewsDoNot()
        {
            // A single all-white page, so any colour seen comes from a stroke.
            Assert.True(surface.SetPage(Page(255)));
            Pen(EnumPenType.PEN, 5, 10, 45, 10, Color.Red);
            Pen(EnumPenType.BOX, 10, 30, 40, 60, Color.Blue, 2);
            Pen(EnumPenType.FILL_BOX, 60, 5, 90, 25, Color.Lime);
            Pen(EnumPenType.ARC, 50, 40, 70, 60, Color.Blue, 2);
            Pen(EnumPenType.FILL_ARC, 72, 40, 98, 78, Color.Yellow);
            // Drawn after the red pen, so its 6-wide stroke at x = 25 cuts a gap through the red
            // line at (25, 10).
            Pen(EnumPenType.ERASER, 25, 5, 25, 15, Color.Red, 6);
            using (var path = new GraphicsPath())
            {
                path.AddLine(5, 75, 45, 75);
                Pen(EnumPenType.MARKER, 5, 75, 45, 75, Color.Magenta, 4, 50, path);
            }
            // A preview box along the page edge. (99, 40) lies on its right side and must show
            // black on screen only.
            Pen(EnumPenType.TEMP_BOX, 0, 0, 99, 79, Color.Black, 2);
            Assert.Equal(Color.Black.ToArgb(), Shown(99, 40).ToArgb());
            using (var memo = Memo())
            {
                Assert.Equal(Color.Red.ToArgb(), memo.GetPixel(10, 10).ToArgb());
                Assert.Equal(0, memo.GetPixel(25, 10).A);            // erased
                Assert.Equal(Color.Blue.ToArgb(), memo.GetPixel(10, 45).ToArgb());
                Assert.Equal(0, memo.GetPixel(25, 45).A);            // box is hollow
                Assert.Equal(Color.Lime.ToArgb(), memo.GetPixel(75, 15).ToArgb());
                Assert.Equal(0, memo.GetPixel(60, 50).A);            // ellipse is hollow
                Assert.Equal(Color.Yellow.ToArgb(), memo.GetPixel(85, 59).ToArgb());
                Assert.InRange(memo.GetPixel(25, 75).A, 100, 160); // marker is see-through
                Assert.Equal(0, memo.GetPixel(99, 40).A);            // preview not in the memo
            }
            // Removing the preview brings the page back at (99, 40), while the committed red
            // stroke stays.
            Pen(EnumPenType.CLEAR_BOX, 0, 0, 99, 79, Color.Black, 4);
            Assert.Equal(Color.White.ToArgb(), Shown(99, 40).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Shown(10, 10).ToArgb());
            // Erasing the whole area wipes the committed strokes too.
            Pen(EnumPenType.AREA_ERASE, 0, 0, 99, 79, Color.Black, 1);
            Assert.Equal(Color.White.ToArgb(), Shown(10, 10).ToArgb());
        }

        [Fact]
        public void MemoOfEachPageIsSavedAndRestored()
        {
            // A missing file makes SetPage return false.
            Assert.False(surface.SetPage(Path.Combine(dir, "missing.tiff")));
            // Page 1 is white and page 2 has shade 128, which equals Color.Gray's RGB.
            Assert.True(surface.SetPage(Page(255, 128)));
            Assert.Equal(2, surface.GetPageCount());
            string memo = Path.Combine(dir, "0000_0000.jpg");
            surface.DrawConferenceText(new Font(FontFamily.GenericSansSerif, 20), Brushes.Blue, "WW", 5, 5, StringFormat.GenericTypographic);
            surface.SaveMemo(memo);
            // Page numbers are 1-based here: number 2 is the grey page.
            Assert.True(surface.SetPageNumber(2));
            // No file exists under this name, so page 2 shows no strokes, and the text drawn on
            // page 1 must not carry over.
            surface.SetMemo(Path.Combine(dir, "0000_0001.jpg"));
            Assert.Equal(Color.Gray.ToArgb(), Shown(1, 1).ToArgb());
            using (var shown = new Bitmap(surface.pictureBox1.Image)) Assert.DoesNotContain(Color.Blue.ToArgb(), Pixels(shown));
            surface.SetPageNumber(1);
            // Loading page 1's saved memo again brings the blue text back.
            surface.SetMemo(memo);
            using (var shown = new Bitmap(surface.pictureBox1.Image)) Assert.Contains(Color.Blue.ToArgb(), Pixels(shown));
            // SaveOut lays the memo file over the page: outside the strokes the page shows through.
            using (var page = new Bitmap(100, 80))
            using (var over = new Bitmap(memo))
            {
                using (var g = Graphics.FromImage(page)) { g.Clear(Color.White); g.DrawImage(over, 0, 0); }
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(90, 70).ToArgb());
            }
        }

        private static int[] Pixels(Bitmap image)
        {
            var all = new int[image.Width * image.Height];
            // Row-major order: index i maps to (i % width, i / width). With width 100, i = 250 is
            // (50, 2).
            for (int i = 0; i < all.Length; i++) all[i] = image.GetPixel(i % image.Width, i / image.Width).ToArgb();
            return all;
        }
    }
}
