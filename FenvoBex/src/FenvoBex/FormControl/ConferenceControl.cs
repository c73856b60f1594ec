/*
 * The meeting surface: shows one page of a picture or multi-page TIFF in pictureBox1 at its own
 * size (the control scrolls) and keeps three layers over it: the page, the memo (the strokes and
 * texts of this page, transparent elsewhere) and the preview (the rubber-band shapes while the
 * mouse is down). Mouse presses, moves and releases on the picture are passed on with the press
 * point, the previous point, the current point and the path drawn so far.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace FenvoBex.FormControl
{
	public delegate void MouseDown_EventHandler(ConferenceControl sender,Point original_start_point,Point start_point,Point stop_point,GraphicsPath path);
	public delegate void MouseMove_EventHandler(ConferenceControl sender,Point original_start_point,Point start_point,Point stop_point,GraphicsPath path);
	public delegate void MouseUp_EventHandler(ConferenceControl sender,Point original_start_point,Point start_point,Point stop_point,GraphicsPath path);

	public class ConferenceControl : UserControl
	{
		public PictureBox pictureBox1;

		public event MouseDown_EventHandler event_MouseDown = null;
		public event MouseMove_EventHandler event_MouseMove = null;
		public event MouseUp_EventHandler event_MouseUp = null;

		// The loaded document; its stream stays open so other pages can be selected.
		private Image m_document = null;
		private int m_page_count = 0;
		private Bitmap m_page = null;
		private Bitmap m_memo = null;
		private Bitmap m_temp = null;
		private Bitmap m_view = null;

		private bool m_down = false;
		private Point m_original;
		private Point m_previous;
		private GraphicsPath m_path = null;
		// A peer's marker stroke so far: its packets carry one segment each, no path.
		private GraphicsPath m_peer_path = null;

		public ConferenceControl() {
			this.pictureBox1 = new PictureBox();
			this.pictureBox1.Location = new Point(0,0);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
			this.pictureBox1.AllowDrop = true;
			this.pictureBox1.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
			this.pictureBox1.MouseMove += new MouseEventHandler(pictureBox1_MouseMove);
			this.pictureBox1.MouseUp += new MouseEventHandler(pictureBox1_MouseUp);
			// Drops land on the picture; the form listens to this control.
			this.pictureBox1.DragEnter += delegate(object s,DragEventArgs e) { this.OnDragEnter(e); };
			this.pictureBox1.DragOver += delegate(object s,DragEventArgs e) { this.OnDragOver(e); };
			this.pictureBox1.DragDrop += delegate(object s,DragEventArgs e) { this.OnDragDrop(e); };
			this.Controls.Add(this.pictureBox1);
		}

		/// <summary>Loads a picture or multi-page TIFF and shows page 1; false when it cannot.</summary>
		public bool SetPage(string file_name) {
			Image document;
			int count;

			try {
				document = Image.FromStream(new MemoryStream(File.ReadAllBytes(file_name)));
				count = document.GetFrameCount(new FrameDimension(document.FrameDimensionsList[0]));
			}
			catch(Exception) {
				return false;
			}
			if(this.m_document != null) {
				this.m_document.Dispose();
			}
			this.m_document = document;
			this.m_page_count = count;
			return SetPageNumber(1);
		}

		public int GetPageCount() {
			return this.m_page_count;
		}

		/// <summary>Shows page page_number (from 1) with an empty memo.</summary>
		public bool SetPageNumber(int page_number) {
			if(this.m_document == null || page_number < 1 || page_number > this.m_page_count) {
				return false;
			}
			this.m_document.SelectActiveFrame(new FrameDimension(this.m_document.FrameDimensionsList[0]),page_number - 1);
			int width = this.m_document.Width;
			int height = this.m_document.Height;
			Bitmap page = new Bitmap(width,height,PixelFormat.Format32bppArgb);
			using(Graphics g = Graphics.FromImage(page)) {
				g.Clear(Color.White);
				g.DrawImage(this.m_document,new Rectangle(0,0,width,height));
			}
			this.pictureBox1.Image = null;
			DisposeLayers();
			this.m_page = page;
			this.m_memo = new Bitmap(width,height,PixelFormat.Format32bppArgb);
			this.m_temp = new Bitmap(width,height,PixelFormat.Format32bppArgb);
			this.m_view = new Bitmap(width,height,PixelFormat.Format32bppArgb);
			Compose(new Rectangle(0,0,width,height));
			this.pictureBox1.Image = this.m_view;
			return true;
		}

		/// <summary>Empties the surface.</summary>
		public void ClearImage() {
			this.pictureBox1.Image = null;
			DisposeLayers();
			if(this.m_document != null) {
				this.m_document.Dispose();
				this.m_document = null;
			}
			this.m_page_count = 0;
		}

		/// <summary>Writes the memo layer as a PNG (kept transparent whatever the name's extension) so it can be laid over the page.</summary>
		public void SaveMemo(string file_name) {
			if(this.m_memo == null) {
				return;
			}
			this.m_memo.Save(file_name,ImageFormat.Png);
		}

		/// <summary>Loads the memo layer of the page shown, or empties it when there is none.</summary>
		public void SetMemo(string file_name) {
			if(this.m_memo == null) {
				return;
			}
			using(Graphics g = Graphics.FromImage(this.m_memo)) {
				g.Clear(Color.Transparent);
				if(File.Exists(file_name)) {
					using(Image memo = Image.FromStream(new MemoryStream(File.ReadAllBytes(file_name)))) {
						g.CompositingMode = CompositingMode.SourceCopy;
						g.DrawImage(memo,new Rectangle(0,0,memo.Width,memo.Height));
					}
				}
			}
			Compose(new Rectangle(0,0,this.m_memo.Width,this.m_memo.Height));
		}

		/// <summary>
		/// Draws one stroke between start and stop (or along path for the marker). Blend is the
		/// marker's opacity in percent; brush fills the filled kinds (null: the colour). TEMP_ kinds
		/// draw a preview, CLEAR_ kinds wipe the preview drawn between the same points. A marker
		/// without a path (a peer's) is built from its successive segments: the peer's press comes
		/// as a MARKER dot and starts the stroke, its moves as TEMP_MARKER, its release as the
		/// MARKER that ends it.
		/// </summary>
		public void DrawConferencePen(EnumPenType pen_type,float size,Color color,int blend,Point start,Point stop,Brush brush,GraphicsPath path,int style,int start_cap,int end_cap) {
			if(this.m_memo == null) {
				return;
			}
			Rectangle box = Rectangle.FromLTRB(Math.Min(start.X,stop.X),Math.Min(start.Y,stop.Y),Math.Max(start.X,stop.X),Math.Max(start.Y,stop.Y));
			Rectangle dirty = box;
			int margin = (int)Math.Ceiling(size) + 2;
			dirty.Inflate(margin,margin);
			Color marker_color = Color.FromArgb(Math.Max(0,Math.Min(100,blend)) * 255 / 100,color);

			using(Pen pen = new Pen(color,size))
			using(Brush fill = (brush == null) ? new SolidBrush(color) : null) {
				pen.DashStyle = (DashStyle)style;
				pen.StartCap = (LineCap)start_cap;
				pen.EndCap = (LineCap)end_cap;
				Brush fill_brush = (brush == null) ? fill : brush;
				switch(pen_type) {
					case EnumPenType.PEN:
					case EnumPenType.LINE:
						using(Graphics g = Layer(this.m_memo)) {
							DrawSegment(g,pen,start,stop,size,new SolidBrush(color));
						}
						break;
					case EnumPenType.ERASER:
						using(Graphics g = Layer(this.m_memo))
						using(Pen wipe = new Pen(Color.Transparent,size)) {
							g.CompositingMode = CompositingMode.SourceCopy;
							wipe.StartCap = pen.StartCap;
							wipe.EndCap = pen.EndCap;
							DrawSegment(g,wipe,start,stop,size,new SolidBrush(Color.Transparent));
						}
						break;
					case EnumPenType.AREA_ERASE:
						Wipe(this.m_memo,new Rectangle(box.X,box.Y,box.Width + 1,box.Height + 1));
						break;
					case EnumPenType.BOX:
						using(Graphics g = Layer(this.m_memo)) {
							g.DrawRectangle(pen,box);
						}
						break;
					case EnumPenType.FILL_BOX:
						using(Graphics g = Layer(this.m_memo)) {
							g.FillRectangle(fill_brush,box);
							g.DrawRectangle(pen,box);
						}
						break;
					case EnumPenType.ARC:
						using(Graphics g = Layer(this.m_memo)) {
							g.DrawEllipse(pen,box);
						}
						break;
					case EnumPenType.FILL_ARC:
						using(Graphics g = Layer(this.m_memo)) {
							g.FillEllipse(fill_brush,box);
							g.DrawEllipse(pen,box);
						}
						break;
					case EnumPenType.MARKER:
					case EnumPenType.TEMP_MARKER: {
						if(path == null) {
							if(this.m_peer_path == null) {
								this.m_peer_path = new GraphicsPath();
								if(start == stop) {
									pen_type = EnumPenType.TEMP_MARKER;
								}
							}
							if(start != stop) {
								this.m_peer_path.AddLine(start,stop);
							}
							path = this.m_peer_path;
							if(pen_type == EnumPenType.MARKER) {
								this.m_peer_path = null;
							}
						}
						// The whole path is drawn at once so the see-through ink does not darken
						// where the stroke crosses itself; the preview is redrawn on each move.
						Bitmap layer = (pen_type == EnumPenType.MARKER) ? this.m_memo : this.m_temp;
						Wipe(this.m_temp,new Rectangle(0,0,this.m_temp.Width,this.m_temp.Height));
						dirty = new Rectangle(0,0,this.m_temp.Width,this.m_temp.Height);
						using(Graphics g = Layer(layer))
						using(Pen marker = new Pen(marker_color,size)) {
							marker.DashStyle = pen.DashStyle;
							marker.StartCap = pen.StartCap;
							marker.EndCap = pen.EndCap;
							marker.LineJoin = LineJoin.Round;
							if(path != null && path.PointCount > 1) {
								g.DrawPath(marker,path);
							}
							else {
								DrawSegment(g,marker,start,stop,size,new SolidBrush(marker_color));
							}
						}
						break;
					}
					case EnumPenType.TEMP_AREA_ERASE:
					case EnumPenType.TEMP_BOX:
						using(Graphics g = Layer(this.m_temp)) {
							g.DrawRectangle(pen,box);
						}
						break;
					case EnumPenType.TEMP_FILL_BOX:
						using(Graphics g = Layer(this.m_temp)) {
							g.FillRectangle(fill_brush,box);
							g.DrawRectangle(pen,box);
						}
						break;
					case EnumPenType.TEMP_LINE:
						using(Graphics g = Layer(this.m_temp)) {
							DrawSegment(g,pen,start,stop,size,new SolidBrush(color));
						}
						break;
					case EnumPenType.TEMP_ARC:
						using(Graphics g = Layer(this.m_temp)) {
							g.DrawEllipse(pen,box);
						}
						break;
					case EnumPenType.TEMP_FILL_ARC:
						using(Graphics g = Layer(this.m_temp)) {
							g.FillEllipse(fill_brush,box);
							g.DrawEllipse(pen,box);
						}
						break;
					case EnumPenType.CLEAR_AREA_ERASE:
					case EnumPenType.CLEAR_LINE:
					case EnumPenType.CLEAR_BOX:
					case EnumPenType.CLEAR_FILL_BOX:
					case EnumPenType.CLEAR_ARC:
					case EnumPenType.CLEAR_FILL_ARC:
						// The preview layer holds only the preview, so its whole area goes, outline
						// (as wide as size) and inside.
						Wipe(this.m_temp,dirty);
						break;
				}
			}
			Compose(dirty);
		}

		/// <summary>Writes text on the memo layer at (x, y).</summary>
		public void DrawConferenceText(Font font,Brush brush,string text,int x,int y,StringFormat format) {
			if(this.m_memo == null) {
				return;
			}
			using(Graphics g = Layer(this.m_memo)) {
				g.DrawString(text,font,brush,x,y,format);
			}
			Compose(new Rectangle(0,0,this.m_memo.Width,this.m_memo.Height));
		}

		private static Graphics Layer(Bitmap layer) {
			Graphics g = Graphics.FromImage(layer);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			return g;
		}

		/// <summary>A segment; a press without a move leaves a dot as wide as the pen.</summary>
		private static void DrawSegment(Graphics g,Pen pen,Point start,Point stop,float size,Brush dot) {
			using(dot) {
				if(start == stop) {
					g.FillEllipse(dot,start.X - size / 2,start.Y - size / 2,size,size);
				}
				else {
					g.DrawLine(pen,start,stop);
				}
			}
		}

		private static void Wipe(Bitmap layer,Rectangle area) {
			using(Graphics g = Graphics.FromImage(layer)) {
				g.SetClip(area);
				g.Clear(Color.Transparent);
			}
		}

		/// <summary>Puts page, memo and preview together into the shown picture.</summary>
		private void Compose(Rectangle area) {
			area.Intersect(new Rectangle(0,0,this.m_view.Width,this.m_view.Height));
			if(area.IsEmpty) {
				return;
			}
			using(Graphics g = Graphics.FromImage(this.m_view)) {
				g.CompositingMode = CompositingMode.SourceCopy;
				g.DrawImage(this.m_page,area,area,GraphicsUnit.Pixel);
				g.CompositingMode = CompositingMode.SourceOver;
				g.DrawImage(this.m_memo,area,area,GraphicsUnit.Pixel);
				g.DrawImage(this.m_temp,area,area,GraphicsUnit.Pixel);
			}
			this.pictureBox1.Invalidate(area);
		}

		private void DisposeLayers() {
			foreach(Bitmap layer in new Bitmap[] { this.m_page,this.m_memo,this.m_temp,this.m_view }) {
				if(layer != null) {
					layer.Dispose();
				}
			}
			this.m_page = this.m_memo = this.m_temp = this.m_view = null;
		}

		private void pictureBox1_MouseDown(object sender,MouseEventArgs e) {
			if(e.Button != MouseButtons.Left) {
				return;
			}
			this.m_down = true;
			this.m_original = this.m_previous = e.Location;
			this.m_path = new GraphicsPath();
			if(this.event_MouseDown != null) {
				this.event_MouseDown(this,this.m_original,e.Location,e.Location,this.m_path);
			}
		}

		private void pictureBox1_MouseMove(object sender,MouseEventArgs e) {
			if(!this.m_down || e.Location == this.m_previous) {
				return;
			}
			// The previous point moves on before the handlers run, as they may pump messages.
			Point previous = this.m_previous;
			this.m_previous = e.Location;
			this.m_path.AddLine(previous,e.Location);
			if(this.event_MouseMove != null) {
				this.event_MouseMove(this,this.m_original,previous,e.Location,this.m_path);
			}
		}

		private void pictureBox1_MouseUp(object sender,MouseEventArgs e) {
			if(!this.m_down) {
				return;
			}
			this.m_down = false;
			GraphicsPath path = this.m_path;
			this.m_path = null;
			if(e.Location != this.m_previous) {
				path.AddLine(this.m_previous,e.Location);
			}
			// The handlers may pump messages, in which the next press can already arrive.
			if(this.event_MouseUp != null) {
				this.event_MouseUp(this,this.m_original,this.m_previous,e.Location,path);
			}
			path.Dispose();
		}
	}
}
