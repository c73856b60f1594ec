// Example for the FenvoBex.Controls library: a window with a graphic button limited to a circle, an echoed
// pair of toggle buttons, a radio group of panel buttons, a button shaped to a bitmap and the
// meeting program's pen cursor and image loaded from the library. An optional argument closes it after N s.
using System;
using System.Drawing;
using System.Windows.Forms;
using FenvoBex.Control;

namespace ControlsExample
{
	public static class Program
	{
		static Label status = new Label { Location = new Point(10, 230), Size = new Size(420, 20), Text = "point at, press and toggle the buttons" };

		static Bitmap Pic(Color back, string text)
		{
			Bitmap b = new Bitmap(90, 40);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(back);
				g.DrawString(text, SystemFonts.DefaultFont, Brushes.Black, 4, 12);
			}
			return b;
		}

		static T Button<T>(Form form, string text, int x, int y) where T : GraphicButton, new()
		{
			T b = new T { Location = new Point(x, y), Size = new Size(90, 40) };
			b.NormalImage = Pic(Color.LightGray, text);
			b.OverImage = Pic(Color.LightYellow, text + " (over)");
			b.PressedImage = Pic(Color.LightCoral, text + " (on)");
			b.DisabledImage = Pic(Color.DimGray, text + " (off)");
			form.Controls.Add(b);
			return b;
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Form form = new Form { Text = "FenvoBex.Controls example", ClientSize = new Size(440, 260), StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
			form.Controls.Add(status);

			GraphicButton round = Button<GraphicButton>(form, "circle", 10, 10);
			round.SetClickRegion(new Point(45, 20), 18);
			round.Click += delegate { status.Text = "clicked inside the circle"; };

			GraphicToggleButton left = Button<GraphicToggleButton>(form, "toggle A", 120, 10), right = Button<GraphicToggleButton>(form, "toggle B", 220, 10);
			GraphicToggleButton.EnableEchoButtonPair(left, right);
			// B is read on A's echo event (Toggled comes before it), after the pair's own handler, subscribed first, copied A to B.
			left.GraphicButtonToggleEcho += delegate { status.Text = "A active: " + left.Active + ", echoed B: " + right.Active; };

			GraphicMultiButtonPanelButton[] pens = new GraphicMultiButtonPanelButton[3];
			for (int i = 0; i < 3; i++)
			{
				pens[i] = Button<GraphicMultiButtonPanelButton>(form, "pen " + (i + 1), 10 + 100 * i, 70);
				int n = i + 1;
				pens[i].Toggled += delegate(object s, EventArgs e) { if (((GraphicToggleButton)s).Active) status.Text = "pen " + n + " chosen"; };
			}
			foreach (GraphicMultiButtonPanelButton p in pens) p.AddPanelButtons(pens);
			pens[0].Active = true;

			Bitmap oval = new Bitmap(120, 60);
			using (Graphics g = Graphics.FromImage(oval)) { g.Clear(Color.White); g.FillEllipse(Brushes.SteelBlue, 0, 0, 119, 59); }
			Button shaped = new Button { Location = new Point(10, 130) };
			BitmapRegion.CreateControlRegion(shaped, oval);
			shaped.Click += delegate { round.Enabled = !round.Enabled; status.Text = "circle button enabled: " + round.Enabled; };
			form.Controls.Add(shaped);

			// The embedded pen cursor and image are blank placeholders: the pointer vanishes over the status line; the image is a grey square.
			status.Cursor = FenvoBex.ResourceManager.ResourceManager.LoadCursor("InsideMeeting.images.pen.cur") ?? Cursors.Default;
			form.Controls.Add(new PictureBox { Location = new Point(150, 140), Size = new Size(34, 34), BorderStyle = BorderStyle.FixedSingle, Image = FenvoBex.ResourceManager.ResourceManager.LoadImage("InsideMeeting.images.blank.png") });
			if (args.Length > 0)
			{
				Timer close = new Timer { Interval = int.Parse(args[0]) * 1000 };
				close.Tick += delegate { form.Close(); };
				close.Start();
			}
			Application.Run(form);
		}
	}
}
