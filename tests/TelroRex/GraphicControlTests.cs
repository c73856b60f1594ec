/*
 * Tests GraphicControl's System.Drawing helpers: angle conversion, and drawing an image scaled,
 * cropped, mirrored by three corner points or recoloured through a ColorMatrix. They also cover
 * fitting trimmed text into a box, measuring wrapped text, and saving an image as JPEG. Most tests
 * draw Halves into a larger bitmap and probe single pixels with At, well inside a colour region
 * where interpolation cannot blur the result. The helpers take an interpolation mode as an
 * argument and must leave the Graphics object's own mode unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using TelroRex.GraphicsControl;

namespace Tests.TelroRex
{
    public class GraphicControlTests
    {
        // A 20x10 picture, red on the left half and blue on the right.
        static Bitmap Halves()
        {
            Bitmap b = new Bitmap(20, 10, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, 10, 0, 10, 10);
            }
            return b;
        }

        /// <summary>
        /// Compares ARGB integers, because Color equality also weighs the colour's name, so
        /// Color.Red would differ from a pixel read back.
        /// </summary>
        static void At(Color expected, Bitmap b, int x, int y) { Assert.Equal(expected.ToArgb(), b.GetPixel(x, y).ToArgb()); }

        [Fact]
        public void DegreesAndRadiansConvertBothWays()
        {
            // A precision of 12 tolerates floating-point rounding in the conversion.
            Assert.Equal(Math.PI, GraphicControl.GetRadian(180), 12);
            Assert.Equal(90, GraphicControl.GetAngle(Math.PI / 2), 12);
        }

        [Fact]
        public void DrawHelpersCropScaleMirrorAndRecolourAndKeepTheCallersMode()
        {
            using (Bitmap src = Halves())
            using (Bitmap dst = new Bitmap(40, 20))
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.InterpolationMode = InterpolationMode.Bilinear;
                // Scaling by 2 fills the 40x20 target, so red covers x 0 to 19 and blue covers x
                // 20 to 39.
                GraphicControl.DrawZoomingImage(g, src, 2f, 2f, InterpolationMode.NearestNeighbor);
                At(Color.Red, dst, 5, 15);
                At(Color.Blue, dst, 35, 15);
                // Crops the blue right half and draws it unscaled at the origin. Only the
                // upper-left 10x10 turns blue, and the red at 15,15 left by the zoom stays.
                GraphicControl.DrawCuttingImage(g, src, new Rectangle(10, 0, 10, 10), 0, 0, InterpolationMode.NearestNeighbor);
                At(Color.Blue, dst, 5, 5);
                At(Color.Red, dst, 15, 15);
                // Upper-left corner drawn at the right, upper-right at the left: a mirror image.
                GraphicControl.DrawZoomingImage(g, src, new Point(20, 0), new Point(0, 0), new Point(20, 10), InterpolationMode.NearestNeighbor);
                // The red left half now lands on about x 10 to 19 and the blue half on x 0 to 9.
                At(Color.Blue, dst, 3, 5);
                At(Color.Red, dst, 17, 5);
                // Every helper call passed NearestNeighbor, yet the caller's Bilinear survives, so
                // each helper restores the mode.
                Assert.Equal(InterpolationMode.Bilinear, g.InterpolationMode);

                // The red and blue rows are swapped, so the red half is drawn blue and the blue
                // half red at the original size.
                ColorMatrix swapRedBlue = new ColorMatrix(new[]
                {
                    new float[] { 0, 0, 1, 0, 0 }, new float[] { 0, 1, 0, 0, 0 }, new float[] { 1, 0, 0, 0, 0 },
                    new float[] { 0, 0, 0, 1, 0 }, new float[] { 0, 0, 0, 0, 1 }
                });
                GraphicControl.DrawColorMatrixImage(g, src, swapRedBlue);
                At(Color.Blue, dst, 5, 5);
                At(Color.Red, dst, 15, 5);
            }
        }

        [Fact]
        public void LongTextIsTrimmedToItsBoxAndMeasuredWithinTheWidth()
        {
            string text = "a meeting note far too long for the box";
            using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            using (Bitmap dst = new Bitmap(100, 40))
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.Clear(Color.White);
                GraphicControl.DrawFitString(g, Brushes.Black, font, text, new Rectangle(0, 0, 60, 16), StringTrimming.EllipsisCharacter);
                // Every dark pixel must fall inside the 60x16 box, so the trimmed string does not
                // spill past it. At least one dark pixel proves something was drawn.
                bool inside = false, outside = false;
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < 40; y++)
                        if (dst.GetPixel(x, y).R < 128) { if (x < 60 && y < 16) inside = true; else outside = true; }
                Assert.True(inside);
                Assert.False(outside);

                SizeF one = GraphicControl.GetDrawStringRect(g, "note", font, 60);
                SizeF wrapped = GraphicControl.GetDrawStringRect(g, text, font, 60);
                Assert.True(wrapped.Width <= 60);
                // With a 60-pixel limit, the long text wraps to at least two lines of the height
                // of a single word.
                Assert.True(wrapped.Height >= 2 * one.Height);
            }
        }

        [Fact]
        public void SaveImageWritesAJpegBesideTheFileAtTheGivenQuality()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                // A fixed seed gives the same random noise on every run. Noise compresses poorly,
                // so the quality setting makes a clear size difference.
                Random r = new Random(1);
                using (Bitmap noise = new Bitmap(64, 64))
                {
                    for (int x = 0; x < 64; x++)
                        for (int y = 0; y < 64; y++)
                            noise.SetPixel(x, y, Color.FromArgb(r.Next(256), r.Next(256), r.Next(256)));
                    noise.Save(Path.Combine(dir, "high.bmp"), ImageFormat.Bmp);
                    noise.Save(Path.Combine(dir, "low.bmp"), ImageFormat.Bmp);
                }
                // SaveImage writes a .jpg beside the source under the same base name. The output
                // starts with the JPEG marker FF D8, and the file at quality 10 must be less than
                // half the size of the one at quality 95.
                GraphicControl.SaveImage(Path.Combine(dir, "high.bmp"), 95);
                GraphicControl.SaveImage(Path.Combine(dir, "low.bmp"), 10);
                byte[] high = File.ReadAllBytes(Path.Combine(dir, "high.jpg")), low = File.ReadAllBytes(Path.Combine(dir, "low.jpg"));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { high[0], high[1] });
                Assert.True(low.Length * 2 < high.Length);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
