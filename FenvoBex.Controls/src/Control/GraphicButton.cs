/*
 * Provides a flat, owner-painted button that swaps among normal, hover, pressed and disabled
 * images and can limit clicks and hover to a circle, rectangle or polygon. The constructor wires
 * mouse and enabled-change events to abstract handlers that GraphicButton implements. Each handler
 * updates buttonState, swaps Image and invalidates, and the Paint handler stretches Image over the
 * whole control. The handlers also raise GraphicButtonStateEcho. EnableEchoButtonPair subscribes
 * two buttons to each other, so each mirrors the other's state through EchoButtonState, which
 * never raises the event again, so an echo does not bounce back. Enabled is mirrored between
 * paired buttons the same way.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenvoBex.Control
{
	/// <summary>
	/// Summary description for GraphicButton.
	/// </summary>
	public abstract class GraphicButtonBase : Button
	{
		/// <summary>
		/// The path and this Graphics exist only while a click region is set. The Graphics is taken
		/// from the control's window and is what IsVisible uses to test points.
		/// </summary>
		protected GraphicsPath pathData;
		protected Graphics graphics;
		
		protected bool clickRegionEnabled;
		/// <summary>
		/// The *Set flags record whether the matching optional image is non-null. State changes
		/// check them and fall back to the normal image when a look is missing.
		/// </summary>
		protected bool overImageSet;
		protected bool disabledImageSet;
		protected bool pressedImageSet;
		/// <summary>
		/// The current look starts as Normal and is changed only by the handlers and
		/// EchoButtonState. Each of them compares it first, so an unchanged state causes no
		/// repaint.
		/// </summary>
		protected eButtonState buttonState;

		protected Image overImage;
		protected Image disabledImage;
		protected Image pressedImage;
		protected Image normalImage;

		[Description("Notifies subscribers that a state change in the button has occurred, typically another GraphicControls button"),Category("Echo")]
		public event GraphicButtonStateChangedHandler GraphicButtonStateEcho;

		[Browsable(false)]
		public eButtonState ButtonState
		{
			get
			{
				return buttonState;
			}
		}

		[Category("Appearance"),DefaultValue(null),Description("Image displayed when the user places the mouse over the button")]
		public Image OverImage
		{
			get 
			{ 
				return overImage;
			}
			set
			{
				// Assigning an image while the button already shows that state swaps it in at
				// once. Null clears the flag, so later hovers keep the normal image.
				if (value != null)
				{
					overImage = value;
					overImageSet = true;

					if (buttonState == eButtonState.Over)
						this.Image = overImage;
				}
				else
				{
					overImage = null;
					overImageSet = false;
				}
			}
		}

		[Category("Appearance"),DefaultValue(null),Description("Image displayed when the button is disabled")]
		public Image DisabledImage
		{
			get
			{ 
				return disabledImage; 
			}
			set
			{
				if (value != null)
				{
					disabledImage = value;
					disabledImageSet = true;

					if (buttonState == eButtonState.Disabled)
						this.Image = disabledImage;
				}
				else
				{
					disabledImage = null;
					disabledImageSet = false;
				}
			}
		}

		[Category("Appearance"),DefaultValue(null),Description("Image displayed when the user presses the button")]
		public Image PressedImage
		{
			get
			{
				return pressedImage;
			}
			set
			{
				if (value != null)
				{
					pressedImage = value;
					pressedImageSet = true;

					if (buttonState == eButtonState.Pressed)
						this.Image = pressedImage;
				}
				else
				{
					pressedImage = null;
					pressedImageSet = false;
				}
			}
		}

		/// <summary>
		/// These re-declared members are hidden from the designer and not serialized, because the
		/// image shown is driven by state rather than set at design time.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new Image Image
		{
			get 
			{ 
				return base.Image; 
			}
			set
			{
				base.Image = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new FlatStyle FlatStyle
		{
			get
			{
				return base.FlatStyle;
			}
			set
			{
				base.FlatStyle = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new ImageList ImageList
		{
			get 
			{ 
				return base.ImageList; 
			}
			set
			{
				base.ImageList = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new int ImageIndex
		{
			get 
			{ 
				return base.ImageIndex; 
			}
			set
			{
				base.ImageIndex = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{
				base.BackgroundImage = value;
			}
		}

		[Category("Appearance"),Description("Image displayed when the button is enabled or other images are not set")]
		public Image NormalImage
		{
			get
			{
				return normalImage;
			}
			set
			{
				// The normal image is mandatory because every fallback uses it. Any text is
				// cleared because only the image is painted.
				if (value == null)
				{
					throw new ArgumentException("Mandatory image property 'NormalImage' for GraphicButton can not be null");
				}
				normalImage = value;
				if (buttonState == eButtonState.Normal)
					this.Image = normalImage;

				if (this.Text != null && this.Text.Length > 0)
					this.Text = null;

			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public bool ClickRegionEnabled
		{
			get
			{
				return clickRegionEnabled;
			}
			set
			{
				// Only turning the region off is allowed here, and doing so frees the path and
				// Graphics when a region exists. Regions are turned on through SetClickRegion.
				if (value == true)
				{
					throw new InvalidOperationException("ClickRegionEnabled can only be set to true by calling setClickRegion");
				}
				else
				{
					if (clickRegionEnabled)
						DestroyClickRegion();

					clickRegionEnabled = false;
				}
			}
		}

		protected abstract void OnMouseLeave(object sender, EventArgs e);
		protected abstract void OnMouseEnter(object sender, EventArgs e);
		protected abstract void OnMouseDown(object sender, MouseEventArgs e);
		protected abstract void OnMouseUp(object sender, MouseEventArgs e);
		protected abstract void OnEnabledChanged(object sender, EventArgs e);
		
		public GraphicButtonBase()
		{
			// Flat style and UserPaint leave all drawing to the Paint handler, which draws only
			// Image.
			this.FlatStyle = FlatStyle.Flat;
			clickRegionEnabled = false;

			// The abstract handlers are attached as event handlers. They are overloads that take a
			// sender and are distinct from Control's protected On* methods.
			this.MouseLeave += new EventHandler(OnMouseLeave);
			this.MouseDown += new MouseEventHandler(OnMouseDown);
			this.MouseUp += new MouseEventHandler(OnMouseUp);
			this.MouseEnter += new EventHandler(OnMouseEnter);
			this.MouseMove += new MouseEventHandler(OnMouseMove);
			this.EnabledChanged += new EventHandler(OnEnabledChanged);
			this.Paint += new PaintEventHandler(OnPaint);

			buttonState = eButtonState.Normal;

			this.SetStyle(ControlStyles.UserPaint, true);
		}


		public virtual void EchoButtonState(eButtonState newButtonState)
		{
			// Applies a state sent by a paired button without raising the echo event. A requested
			// Pressed or Over look with no image falls through to Normal. Disabled is not applied
			// here, and a disabled button ignores echoes entirely.
			if (this.Enabled)
			{
				if (newButtonState == eButtonState.Pressed)
				{
					if (pressedImageSet)
					{
						if (buttonState != eButtonState.Pressed)
						{
							this.Image = pressedImage;
							buttonState = eButtonState.Pressed;
							Invalidate();
						}
					}
					else
						newButtonState = eButtonState.Normal;
				}

				if (newButtonState == eButtonState.Over)
				{
					if (overImageSet)
					{
						if (buttonState != eButtonState.Over)
						{
							this.Image = overImage;
							buttonState = eButtonState.Over;
							Invalidate();
						}
					}
					else
						newButtonState = eButtonState.Normal;
				}

				if (newButtonState == eButtonState.Normal && buttonState != eButtonState.Normal)
				{
					this.Image = normalImage;
					buttonState = eButtonState.Normal;
					Invalidate();
				}
			}
		}

		protected void NotifyButtonStateEcho(object sender, eButtonState buttonStateEcho)
		{
			if(GraphicButtonStateEcho != null)
			{
				// The event's sender is this button, while ButtonItem carries the sender of the
				// mouse event that caused it.
				GraphicButtonStateEcho(this, new GraphicButtonStateEventArgs(sender, buttonStateEcho, EventArgs.Empty));
			}
		}

		
		private void CreateClickRegion()
		{
			// Winding fill counts overlapping figures as inside. Reading Handle creates the window
			// if it does not exist yet. A region set before is released first.
			if (clickRegionEnabled)
				DestroyClickRegion();
			pathData = new GraphicsPath();
			pathData.FillMode = FillMode.Winding;
			graphics = Graphics.FromHwnd(this.Handle);
		}

		private void DestroyClickRegion()
		{
			pathData.Dispose();
			graphics.Dispose();
		}
		
		protected bool IsPointInClickRegion(Point point)
		{
			// Without a region, every point counts as inside, so the whole control reacts.
			if (clickRegionEnabled == true)
				return(pathData.IsVisible(point, graphics));
			
			return true;
		}

		public void SetClickRegion(Point center, int radius)
		{
			SetClickRegion(center.X, center.Y, radius);
		}

		public void SetClickRegion(int x, int y, int width, int height)
		{
			SetClickRegion(new Rectangle(x, y, width, height));
		}

		public void SetClickRegion(int x, int y, int radius)
		{
			CreateClickRegion();

			// The circle is the ellipse inside the square around the center. For example, center
			// (50,40) with radius 10 gives bounds (40,30,20,20).
			pathData.AddEllipse(x - radius, y - radius, radius * 2, radius * 2);
			pathData.CloseFigure();

			clickRegionEnabled = true;
		}

		public void SetClickRegion(Rectangle rectangle)
		{
			CreateClickRegion();

			pathData.AddRectangle(rectangle);
			pathData.CloseFigure();

			clickRegionEnabled = true;
		}

		public void SetClickRegion(Point[] points)
		{
			CreateClickRegion();

			pathData.AddPolygon(points);
			pathData.CloseFigure();

			clickRegionEnabled = true;
		}

		protected virtual void OnPaint(object sender, PaintEventArgs e)
		{
			// In design mode the image is not drawn.
			if (!DesignMode)
			{
				e.Graphics.DrawImage(this.Image, 0, 0, this.Size.Width, this.Size.Height);
			}

			// The focus rectangle is inset 4 pixels on each side and is drawn only when there is
			// no click region.
			if (this.Focused == true && ClickRegionEnabled == false)
			{
                ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(4, 4, this.Size.Width - 8, this.Size.Height - 8));
			}
		}

		protected virtual void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (this.Enabled)
			{
				// Hover is re-checked on every move, so the click region, not the control's
				// rectangle, decides hover. With any mouse button held, the move is handled as a
				// press, so dragging back into the region shows the pressed look again.
				if (e.Button == MouseButtons.None)
				{
					if (IsPointInClickRegion(new Point(e.X, e.Y)))
						this.OnMouseEnter(sender, e);

					else
						this.OnMouseLeave(sender, e);
				}
				else
					OnMouseDown(sender, e);
			}
		}

		protected void OnGraphicButtonStateEchoHandler(object sender, GraphicButtonStateEventArgs e)
		{
			this.EchoButtonState(e.ButtonState);
		}

		protected void OnGraphicButtonEnabledChangedEchoHandler(object sender, EventArgs e)
		{
			GraphicButtonBase myButtonItem = (GraphicButtonBase)sender;

			// The equality check stops a ping-pong. When A changes, B is set, and B's
			// EnabledChanged calls back into A, which already matches and does nothing.
			if(this.Enabled != myButtonItem.Enabled) 
			{
				this.Enabled = myButtonItem.Enabled;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				// Every assigned image is disposed with the button, so callers must not use those
				// images after the button is disposed.
				if (normalImage != null) normalImage.Dispose();
				if (pressedImageSet) pressedImage.Dispose();
				if (disabledImageSet) disabledImage.Dispose();
				if (overImageSet) overImage.Dispose();

				if (clickRegionEnabled)
					DestroyClickRegion();
			}
			base.Dispose( disposing );
		}

		public static void EnableEchoButtonPair(GraphicButtonBase buttonA, GraphicButtonBase buttonB)
		{
			// Each button's echo event drives the other's EchoButtonState, and each Enabled change
			// is copied to the other. DisableEchoButtonPair removes the same four subscriptions,
			// which works because delegates with the same target and method compare equal.
			buttonA.GraphicButtonStateEcho += new GraphicButtonStateChangedHandler(buttonB.OnGraphicButtonStateEchoHandler);
			buttonB.GraphicButtonStateEcho += new GraphicButtonStateChangedHandler(buttonA.OnGraphicButtonStateEchoHandler);
			buttonA.EnabledChanged += new EventHandler(buttonB.OnGraphicButtonEnabledChangedEchoHandler);
			buttonB.EnabledChanged += new EventHandler(buttonA.OnGraphicButtonEnabledChangedEchoHandler);
		}

		public static void DisableEchoButtonPair(GraphicButtonBase buttonA, GraphicButtonBase buttonB)
		{
			buttonA.GraphicButtonStateEcho -= new GraphicButtonStateChangedHandler(buttonB.OnGraphicButtonStateEchoHandler);
			buttonB.GraphicButtonStateEcho -= new GraphicButtonStateChangedHandler(buttonA.OnGraphicButtonStateEchoHandler);
			buttonA.EnabledChanged -= new EventHandler(buttonB.OnGraphicButtonEnabledChangedEchoHandler);
			buttonB.EnabledChanged -= new EventHandler(buttonA.OnGraphicButtonEnabledChangedEchoHandler);
		}
	}

	/// <summary>
	/// GraphicButton (Class)
	/// </summary>
	public class GraphicButton : GraphicButtonBase
	{
		public GraphicButton()
		{
		}

		protected override void OnClick(EventArgs e)
		{
			// With a click region, a click is dropped unless the cursor, converted to client
			// coordinates at click time, lies inside the region.
			if (clickRegionEnabled && IsPointInClickRegion(this.PointToClient(Cursor.Position)) == false)
			{
				return;
			}

			base.OnClick(e);
		}

		protected override void OnMouseLeave(object sender, EventArgs e)
		{
			// Leaving while enabled always returns to normal and always echoes Normal, even if the
			// button was already normal. While disabled, it shows the disabled image if one is
			// set, otherwise the normal image, and echoes only when the state actually changed.
			if (this.Enabled)
			{
				if (buttonState != eButtonState.Normal)
				{
					this.Image = normalImage;
					buttonState = eButtonState.Normal;
					this.Cursor = Cursors.Default;
					Invalidate();
				}
				NotifyButtonStateEcho(sender, eButtonState.Normal);
			}
			else
			{
				if (disabledImageSet)
				{
					if (buttonState != eButtonState.Disabled)
					{
						this.Image = disabledImage;
						buttonState = eButtonState.Disabled;
						Invalidate();
					}
				}
				else
				{
					if (buttonState != eButtonState.Normal)
					{
						this.Image = normalImage;
						buttonState = eButtonState.Normal;
						this.Cursor = Cursors.Default;
						Invalidate();

						NotifyButtonStateEcho(sender, eButtonState.Normal);
					}
				}
			}
		}

		protected override void OnMouseDown(object sender, MouseEventArgs e)
		{
			// Without a pressed image, a press changes nothing visible and sends no echo.
			if (this.Enabled)
			{
				if (pressedImageSet)
				{
					if (IsPointInClickRegion(new Point(e.X, e.Y)))
					{
						if (buttonState != eButtonState.Pressed)
						{
							this.Image = pressedImage;
							buttonState = eButtonState.Pressed;
							Invalidate();
						}
						// OnMouseMove calls this while a mouse button is held, so Pressed is
						// echoed on every move. The partner's state check keeps it from repainting
						// each time.
						NotifyButtonStateEcho(sender, eButtonState.Pressed);
					}
					else
					{
						this.Cursor = Cursors.Default;
					}
				}
			}
			
			if(!this.Enabled)
			{
				this.Cursor = Cursors.Default;
			}
		}

		protected override void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (this.Enabled)
			{
				if (buttonState != eButtonState.Normal)
				{
					this.Image = normalImage;
					buttonState = eButtonState.Normal;
					Invalidate();
				}
			}
			// Normal is echoed on release even while the button is disabled.
			NotifyButtonStateEcho(sender, eButtonState.Normal);
		}

		protected override void OnMouseEnter(object sender, EventArgs e)
		{
			// Hover needs both Enabled and an over image. The hit test reads the current cursor
			// position because these event args carry no coordinates.
			if (this.Enabled && overImageSet)
			{
				if (IsPointInClickRegion(this.PointToClient(Cursor.Position)))
				{
					if (buttonState != eButtonState.Over)
					{
						this.Image = overImage;
						buttonState = eButtonState.Over;
						Invalidate();
					}
					this.Cursor = Cursors.Hand;
					NotifyButtonStateEcho(sender, eButtonState.Over);
				}
				else
				{
					this.Cursor = Cursors.Default;
				}
			}

			if(!this.Enabled)
			{
				this.Cursor = Cursors.Default;
			}

		}

		protected override void OnEnabledChanged(object sender, EventArgs e)
		{
			// Enabled changes send no echo; pairing relies on the EnabledChanged subscriptions
			// instead. Re-enabling always returns to the normal look.
			if (this.Enabled == false)
			{
				if (disabledImageSet)
				{
					if (buttonState != eButtonState.Disabled)
					{
						this.Image = disabledImage;
						buttonState = eButtonState.Disabled;
						Invalidate();
					}
				}
				else
				{
					if (buttonState != eButtonState.Normal)
					{
						this.Image = normalImage;
						buttonState = eButtonState.Normal;
						Invalidate();
					}
				}
			}
			else
			{
				if (buttonState != eButtonState.Normal)
				{
					this.Image = normalImage;
					buttonState = eButtonState.Normal;
					Invalidate();
				}
			}
		}
	}
}
