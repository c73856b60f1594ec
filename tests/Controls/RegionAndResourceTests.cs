/*
 * Checks BitmapRegion, which shapes controls from a bitmap, and ResourceManager's loading of
 * cursors and images embedded as resources. Shape draws a 40x20 white bitmap with a black block
 * covering x 10..29 and y 5..14. The region probes therefore sit just inside and just outside
 * those edges.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using FenvoBex.Control;
using Res = FenvoBex.ResourceManager.ResourceManager;

namespace Tests.Controls
{
    public class BitmapRegionTests
    {
        // White background (the top-left pixel) around a black 20x10 block at (10,5).
        static Bitmap Shape()
        {
            Bitmap b = new Bitmap(40, 20);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 10, 5, 20, 10);
            }
            return b;
        }

        [Fact]
        public void FormAndButtonTakeTheBitmapsOutline()
        {
            using (Bitmap shape = Shape())
            using (Form form = new Form())
            using (Button button = new Button { Text = "x" })
            {
                // The form also loses its border and the button loses its text and takes the
                // bitmap's size, as checked after the loop.
                BitmapRegion.CreateControlRegion(form, shape);
                BitmapRegion.CreateControlRegion(button, shape);
                form.Show();
                foreach (System.Windows.Forms.Control c in new System.Windows.Forms.Control[] { form, button })
                {
                    Assert.Same(shape, c.BackgroundImage);
                    Assert.True(c.Region.IsVisible(10, 5));
                    Assert.True(c.Region.IsVisible(29, 14));
                    Assert.False(c.Region.IsVisible(9, 5));
                    Assert.False(c.Region.IsVisible(30, 14));
                    // (15,15) lies one row below the block's last row, 14.
                    Assert.False(c.Region.IsVisible(15, 15));
                }
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal("", button.Text);
                Assert.Equal(new Size(40, 20), button.Size);
            }
        }

        [Fact]
        public void RegionOnlyLeavesPaintingToTheCaller()
        {
            using (Bitmap shape = Shape())
            using (Button button = new Button())
            using (Panel panel = new Panel())
            {
                BitmapRegion.CreateControlRegionOnly(button, shape);
                BitmapRegion.CreateControlRegionOnly(panel, shape);
                // The region-only variant sets no background image, and a panel gets no region at
                // all, only the bitmap's size.
                Assert.Null(button.BackgroundImage);
                Assert.True(button.Region.IsVisible(10, 5));
                Assert.False(button.Region.IsVisible(0, 0));
                Assert.Null(panel.Region);
                Assert.Equal(new Size(40, 20), panel.Size);
            }
        }
    }

    public class ResourceManagerTests
    {
        [Fact]
        public void LoadsTheMeetingCursorsEmbeddedInTheLibrary()
        {
            foreach (string name in new[] { "pen", "marker", "eraser", "area_erase", "stamp", "Finder", "ibeam" })
            {
                // Each name becomes "InsideMeeting.images.<name>.cur"; every cursor is 32x32.
                Cursor cursor = Res.LoadCursor("InsideMeeting.images." + name + ".cur");
                Assert.NotNull(cursor);
                Assert.Equal(new Size(32, 32), cursor.Size);
            }
        }

        [Fact]
        public void LoadsTheMeetingImageEmbeddedInTheLibrary()
        {
            using (Image image = Res.LoadImage("InsideMeeting.images.blank.png"))
                Assert.Equal(new Size(32, 32), image.Size);
        }

        [Fact]
        public void MissingNamesGiveNull()
        {
            // Unknown resource names give null rather than an exception.
            Assert.Null(Res.LoadCursor("InsideMeeting.images.none.cur"));
            Assert.Null(Res.LoadImage("InsideMeeting.images.none.png"));
        }
    }
}
