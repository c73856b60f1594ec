/*
 * Checks GraphicButton and its toggle and panel variants on a form placed at (50,50). Add creates
 * 100x60 buttons and gives each one the same four 8x8 one-colour pictures, so Assert.Same can tell
 * which picture Image holds. Hover comes from really moving the pointer with Cursor.Position and
 * then pumping messages. Presses and releases call Control's protected OnMouseDown and OnMouseUp
 * through reflection, at the given client coordinates. xUnit builds a fresh instance for each
 * test, and Dispose disposes the form together with its buttons.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using FenvoBex.Control;

namespace Tests.Controls
{
    // Buttons on a shown form under Xvfb: the pointer is really moved (X warps it, X sends
    // enter/motion/leave), and presses go through Control's own OnMouseDown/OnMouseUp.
    public class GraphicButtonTests : IDisposable
    {
        readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(50, 50), Size = new Size(400, 300) };
        /// <summary>
        /// The colours only make the four bitmaps separate objects; the checks compare references
        /// with Assert.Same, not pixels.
        /// </summary>
        readonly Bitmap normal = Pic(Color.White), over = Pic(Color.Yellow), pressed = Pic(Color.Red), disabled = Pic(Color.Gray);

        static Bitmap Pic(Color c)
        {
            Bitmap b = new Bitmap(8, 8);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b)) g.Clear(c);
            return b;
        }

        /// <summary>
        /// The new() constraint lets one helper build any GraphicButton subclass; every button sits
        /// at y=20 with the given left edge.
        /// </summary>
        T Add<T>(int left) where T : GraphicButton, new()
        {
            T b = new T { Location = new Point(left, 20), Size = new Size(100, 60) };
            b.NormalImage = normal; b.OverImage = over; b.PressedImage = pressed; b.DisabledImage = disabled;
            form.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// The pointer is parked at the screen origin, outside the form at (50,50), so every button
        /// starts in the Normal state.
        /// </summary>
        void Show() { Cursor.Position = Point.Empty; form.Show(); Pump(); }

        static void Pump()
        {
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>
        /// Converts client coordinates to screen coordinates, so (50,30) lands at the same place in
        /// the button whatever the form's title bar and border add.
        /// </summary>
        static void PointAt(Control c, int x, int y) { Cursor.Position = c.PointToScreen(new Point(x, y)); Pump(); }

        static void Hover(GraphicButton b, int x, int y, eButtonState expected) { PointAt(b, x, y); Assert.Equal(expected, b.ButtonState); }

        /// <summary>
        /// Finds Control's protected OnMouseDown or OnMouseUp by name; Invoke on the virtual method
        /// reaches the button's override with a single left click at (x,y).
        /// </summary>
        static void Mouse(Control c, string what, int x, int y)
        {
            MethodInfo m = typeof(Control).GetMethod("OnMouse" + what, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null);
            m.Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        public void Dispose() { form.Dispose(); }

        [Fact]
        public void PicturesFollowEnterPressReleaseLeaveAndDisable()
        {
            GraphicButton b = Add<GraphicButton>(20);
            Show();
            Assert.Same(normal, b.Image);
            Hover(b, 50, 30, eButtonState.Over);
            Assert.Same(over, b.Image);
            Mouse(b, "Down", 50, 30);
            Assert.Same(pressed, b.Image);
            Mouse(b, "Up", 50, 30);
            Assert.Same(normal, b.Image);
            // Form point (300,250) lies right of every button (for example 20..120 for the first),
            // so the pointer leaves and the state returns to Normal.
            PointAt(form, 300, 250);
            Assert.Equal(eButtonState.Normal, b.ButtonState);
            b.Enabled = false;
            Assert.Same(disabled, b.Image);
            b.Enabled = true;
            Assert.Same(normal, b.Image);
        }

        [Fact]
        public void ClickRegionsLimitHoverPressAndClick()
        {
            GraphicButton circle = Add<GraphicButton>(10), rect = Add<GraphicButton>(140), poly = Add<GraphicButton>(270);
            // Circle centred at (50,30) with radius 20: (5,5) is about 51 away and so outside,
            // while (55,35) is about 7 away and so inside.
            circle.SetClickRegion(new Point(50, 30), 20);
            rect.SetClickRegion(0, 0, 30, 30);
            // A triangle whose hypotenuse is x+y=60: (10,10) gives 20 and is inside, while (80,50)
            // gives 130 and is outside.
            poly.SetClickRegion(new[] { new Point(0, 0), new Point(60, 0), new Point(0, 60) });
            int clicks = 0;
            circle.Click += delegate { clicks++; };
            Show();

            Hover(circle, 5, 5, eButtonState.Normal);            // inside the control, outside the circle
            // With the pointer outside the circle, neither PerformClick nor a press changes
            // anything, so clicks stays 0 and the state stays Normal.
            circle.PerformClick();
            Mouse(circle, "Down", 5, 5);
            Assert.Equal(eButtonState.Normal, circle.ButtonState);
            Assert.Equal(0, clicks);
            Hover(circle, 55, 35, eButtonState.Over);
            circle.PerformClick();
            Assert.Equal(1, clicks);

            Hover(rect, 80, 40, eButtonState.Normal);
            Hover(rect, 10, 10, eButtonState.Over);

            Hover(poly, 80, 50, eButtonState.Normal);
            Hover(poly, 10, 10, eButtonState.Over);

            // Setting it back to true throws here, while setting it false turns the region off, so
            // (80,50) then hovers as Over.
            Assert.Throws<InvalidOperationException>(() => poly.ClickRegionEnabled = true);
            poly.ClickRegionEnabled = false;
            Hover(poly, 80, 50, eButtonState.Over);
        }

        [Fact]
        public void EchoPairMirrorsStateAndEnabledUntilUnpaired()
        {
            GraphicButton a = Add<GraphicButton>(20), b = Add<GraphicButton>(200);
            // Pairing mirrors hover, press and Enabled in both directions: re-enabling b below
            // also re-enables a.
            GraphicButtonBase.EnableEchoButtonPair(a, b);
            Show();
            PointAt(a, 50, 30);
            Assert.Equal(eButtonState.Over, b.ButtonState);
            Mouse(a, "Down", 50, 30);
            Assert.Same(pressed, b.Image);
            Mouse(a, "Up", 50, 30);
            Assert.Equal(eButtonState.Normal, b.ButtonState);
            a.Enabled = false;
            Assert.False(b.Enabled);
            Assert.Same(disabled, b.Image);
            b.Enabled = true;
            Assert.True(a.Enabled);

            GraphicButtonBase.DisableEchoButtonPair(a, b);
            a.Enabled = false;
            // Once unpaired, disabling a leaves b enabled.
            Assert.True(b.Enabled);
        }

        [Fact]
        public void ToggleFlipsActiveOnReleaseInsideItsRegionAndRaisesToggled()
        {
            GraphicToggleButton t = Add<GraphicToggleButton>(20), echo = Add<GraphicToggleButton>(200);
            // The region covers only the left 50 of the 100 pixels, so a release at x=80 falls
            // outside it.
            t.SetClickRegion(0, 0, 50, 60);
            GraphicToggleButton.EnableEchoButtonPair(t, echo);
            int toggled = 0;
            t.Toggled += delegate { toggled++; };
            Show();

            Mouse(t, "Up", 80, 30);            // released outside the region
            Assert.False(t.Active);
            // A press and a release inside the region flip Active once; the active toggle shows
            // the pressed picture, and its echo follows.
            Mouse(t, "Down", 10, 10);
            Mouse(t, "Up", 10, 10);
            Assert.True(t.Active);
            Assert.Same(pressed, t.Image);
            Assert.True(echo.Active);
            Assert.Equal(1, toggled);
            PointAt(form, 300, 250);           // leaving keeps the active picture
            Assert.Same(pressed, t.Image);
            // A release inside the region flips Active back even without a new press, and the echo
            // again follows.
            Mouse(t, "Up", 10, 10);
            Assert.False(t.Active);
            Assert.False(echo.Active);
            Assert.Equal(2, toggled);
            // Setting the value it already holds raises no Toggled.
            t.Active = false;                  // no change, no event
            Assert.Equal(2, toggled);
        }

        [Fact]
        public void MissingOptionalPicturesFallBackToNormalAndMandatoryOnesAreEnforced()
        {
            // Only NormalImage is set, so Image keeps the normal picture through hover, press and
            // disable.
            GraphicButton b = new GraphicButton { Location = new Point(20, 20), Size = new Size(100, 60), NormalImage = normal };
            form.Controls.Add(b);
            Show();
            PointAt(b, 50, 30);
            Mouse(b, "Down", 50, 30);
            b.Enabled = false;
            Assert.Same(normal, b.Image);
            Assert.Throws<ArgumentException>(() => b.NormalImage = null);
            GraphicToggleButton t = new GraphicToggleButton { NormalImage = normal };
            // For a toggle, PressedImage is mandatory: it cannot become active without one, and
            // the picture cannot be cleared.
            Assert.Throws<ArgumentException>(() => t.Active = true);
            Assert.Throws<ArgumentException>(() => t.PressedImage = null);
        }

        [Fact]
        public void ActivatingOnePanelButtonDeactivatesTheOthers()
        {
            GraphicMultiButtonPanelButton a = Add<GraphicMultiButtonPanelButton>(10), b = Add<GraphicMultiButtonPanelButton>(140), c = Add<GraphicMultiButtonPanelButton>(270);
            GraphicMultiButtonPanelButton[] group = { a, b, c };
            // Each member is handed the whole group, itself included.
            foreach (GraphicMultiButtonPanelButton member in group) member.AddPanelButtons(group);
            Show();
            Mouse(a, "Up", 10, 10);
            Assert.True(a.Active);
            Mouse(b, "Up", 10, 10);
            Assert.Equal(new[] { false, true, false }, new[] { a.Active, b.Active, c.Active });
            // Activating b deactivated a, which shows its normal picture again.
            Assert.Same(normal, a.Image);

            a.RemovePanelButtons(group);       // a stops listening, the others still follow a
            // Setting a deactivates b, since b still follows a; setting c does not deactivate a,
            // because a no longer listens, giving true, false, true.
            a.Active = true;
            c.Active = true;
            Assert.Equal(new[] { true, false, true }, new[] { a.Active, b.Active, c.Active });
        }
    }
}
