/*
 * Extends GraphicButton into a two-state toggle in which the Active flag chooses between the
 * pressed and normal pictures, and a disabled picture is used while the control is off. Releasing
 * the mouse inside the click region flips Active. Its setter raises Toggled, then an echo event,
 * then swaps the picture and raises the base state echo. Mouse enter and mouse down use the base
 * hover and press behaviour only while the button is inactive, and mouse leave restores the
 * picture that matches Active. EnableEchoButtonPair cross-wires two buttons so each mirrors the
 * other, and every mouse path and Active write requires a pressed image.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace FenvoBex.Control
{
	/// <summary>
	/// Summary description for GraphicToggleButton.
	/// </summary>
	public class GraphicToggleButton : GraphicButton
	{
		/// <summary>
		/// Backing field for Active; the echo handler writes it directly so that a mirrored change
		/// raises no events.
		/// </summary>
		private bool active;
		/// <summary>
		/// When false, switching to inactive skips Toggled but still raises the echo; derived
		/// classes set it in their constructors.
		/// </summary>
		protected bool notifyOnInactive;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				// Kept so that events fire only on a real change; setting Active to its current
				// value raises nothing.
				bool oldActiveValue = active;

				active = value;
				if (this.Enabled && active != oldActiveValue)
				{
					// Toggled fires on every switch to active, but on a switch to inactive only
					// when notifyOnInactive is set; for example false to true always fires, and
					// true to false with notifyOnInactive false does not.
					if (!active && notifyOnInactive || active)
					{
						this.NotifyButtonToggled();
					}

					// The echo fires in both directions, so a paired button always copies the new
					// value.
					this.NotifyButtonToggleEcho();
				}

				#region Enabled handling
				// The picture is updated only while enabled, so a disabled button keeps its
				// disabled picture as Active changes; the state checks stop a repaint and a
				// repeated state echo when the picture already matches.
				if (Enabled && pressedImageSet)
				{
					if (active)
					{
						if (this.buttonState != eButtonState.Pressed)
						{
							this.Image = pressedImage;
							this.buttonState = eButtonState.Pressed;
							this.NotifyButtonStateEcho(this, eButtonState.Pressed);
							Invalidate();
						}
					}
					else
					{
						if(this.buttonState != eButtonState.Normal)
						{
							this.Image = normalImage;
							this.buttonState = eButtonState.Normal;
							this.NotifyButtonStateEcho(this, eButtonState.Normal);
							Invalidate();
						}
					}
				}
				#endregion

				// A pressed image is a precondition of every Active write, including writes that
				// change nothing.
				if (!pressedImageSet)
				{
					throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "PressedImage");
				}
			}
		}

		[Category("Action")]
		[Description("Occurs when the control is toggled to/from 'Active'")]
		public event EventHandler Toggled;

		[Category("Echo")]
		[Description("Notifies subscribers that a GraphicToggleButton toggle state has been changed, typically another GraphicToggleButton")]
		public event EventHandler GraphicButtonToggleEcho;

		/// <summary>
		/// Designer-hidden alias of PressedImage; both write the same field, mark it as set and
		/// reject null.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Image ActiveImage
		{
			get
			{
				return pressedImage;
			}
			set
			{
				if(value == null)
				{
					throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "ActiveImage");
				}

				pressedImageSet = true;
				pressedImage = value;
			}
		}

		[Category("Appearance")]
		[Description("Image displayed when the user presses the button or it is toggled 'Active'")]
		public Image PressedImage
		{
			get
			{
				return pressedImage;
			}
			set
			{
				if(value == null)
				{
					throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "PressedImage");
				}

				pressedImageSet = true;
				pressedImage = value;
			}
		}

		public GraphicToggleButton()
		{
			active = false;
			notifyOnInactive = true;
		}

		/// <summary>
		/// Raised on every enabled Active change; EnableEchoButtonPair routes it to the partner's
		/// OnGraphicButtonToggleEchoHandler.
		/// </summary>
		protected void NotifyButtonToggleEcho()
		{
			if(this.GraphicButtonToggleEcho != null)
			{
				GraphicButtonToggleEcho(this, EventArgs.Empty);
			}
		}
		
		protected void NotifyButtonToggled()
		{
			if(Toggled != null)
			{
				Toggled(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Left empty so a click does nothing here; toggling is done in OnMouseUp instead.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			//Do nothing
		}

		/// <summary>
		/// Notification method used for GraphicToggleButton Echo connected delegate notification (synchronization)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnGraphicButtonToggleEchoHandler(object sender, EventArgs e)
		{
			// The sender must be a GraphicToggleButton or the cast throws; EnableEchoButtonPair
			// wires this handler only between two toggle buttons.
			GraphicToggleButton button = (GraphicToggleButton)sender;

			// Copies the field rather than the property, so this button raises no Toggled or echo
			// event and its picture is not changed here, which stops the pair from echoing back
			// and forth.
			this.active = button.active;
		}

		protected override void OnMouseLeave(Object sender, EventArgs e)
		{
			// When enabled, leaving restores the picture that matches Active, replacing any hover
			// picture shown on enter.
			if(Enabled)
			{
				if(active)
				{
					if(pressedImageSet && buttonState != eButtonState.Pressed)
					{
						this.Image = pressedImage;
						buttonState = eButtonState.Pressed;
						this.NotifyButtonStateEcho(sender, eButtonState.Pressed);
						Invalidate();
					}
				}
				else
				{
					if(buttonState != eButtonState.Normal)
					{
						this.Image = normalImage;
						buttonState = eButtonState.Normal;
						base.Cursor = System.Windows.Forms.Cursors.Default;
						this.NotifyButtonStateEcho(sender, eButtonState.Normal);
						Invalidate();
					}
				}
			}
			else
			{
				// When disabled, the disabled picture is preferred; without one the normal picture
				// is shown.
				if(disabledImageSet)
				{
					if(buttonState != eButtonState.Disabled)
					{
						this.Image = disabledImage;
						buttonState = eButtonState.Disabled;
						Invalidate();
					}
				}
				else
				{
					if(buttonState != eButtonState.Normal)
					{
						Image = normalImage;
						buttonState = eButtonState.Normal;
						base.Cursor = System.Windows.Forms.Cursors.Default;
						this.NotifyButtonStateEcho(sender, eButtonState.Normal);
						Invalidate();
					}
				}
			}

			if (!pressedImageSet)
			{
				throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "PressedImage");
			}
			// The cursor is reset on every leave, whichever branch ran above.
			base.Cursor = System.Windows.Forms.Cursors.Default;
		}


		protected override void OnMouseEnter(Object sender, EventArgs e)
		{
			// An active button keeps its pressed picture, so base hover handling runs only while
			// the button is inactive.
			if (!Active)
			{
				base.OnMouseEnter (sender, e);
			}

			if (!pressedImageSet)
			{
				throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "PressedImage");
			}
		}

		protected override void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Same rule as mouse enter: base press handling applies only to an inactive button.
			if (!Active)
			{
				base.OnMouseDown(sender, e);
			}
			if (!pressedImageSet)
			{
				throw new ArgumentException("Mandatory image property for GraphicToggleButton can not be null", "PressedImage");
			}
		}

		protected override void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Toggling happens on release and only when the release point is inside the click
			// region, so dragging out before releasing leaves Active unchanged.
			if (this.Enabled)
				if (IsPointInClickRegion(new Point(e.X, e.Y)))
				{
					Active = !Active;
				}
		}

		protected override void OnEnabledChanged(object sender, EventArgs e)
		{
			// A disabled button with a disabled picture shows that picture. Every other case,
			// including disabled without one, shows the pressed or normal picture according to
			// Active, and returns after the first change.
			if(!Enabled && disabledImageSet)
			{
				if(buttonState != eButtonState.Disabled)
				{
					Image = disabledImage;
					buttonState = eButtonState.Disabled;
					Invalidate();
					return;
				}
			}
			else
			{
				if(active)
				{
					if(pressedImageSet && buttonState != eButtonState.Pressed)
					{
						Image = pressedImage;
						buttonState = eButtonState.Pressed;
						Invalidate();
						return;
					}
				}
				else
				{
					if(buttonState != eButtonState.Normal)
					{
						Image = normalImage;
						buttonState = eButtonState.Normal;
						Invalidate();
						return;
					}
				}	
			}	
		}

		/// <summary>
		/// Subscribes each button to the other's state, enabled and toggle echoes in both
		/// directions; calling it twice for the same pair adds every handler twice.
		/// </summary>
		public static void EnableEchoButtonPair(GraphicToggleButton buttonA, GraphicToggleButton buttonB)
		{
			//Notify button echo state changed event to the other
			buttonA.GraphicButtonStateEcho += new GraphicButtonStateChangedHandler(buttonB.OnGraphicButtonStateEchoHandler);
			buttonB.GraphicButtonStateEcho += new GraphicButtonStateChangedHandler(buttonA.OnGraphicButtonStateEchoHandler);

			//Notify button echo enabled changed event to the other
			buttonA.EnabledChanged += new EventHandler(buttonB.OnGraphicButtonEnabledChangedEchoHandler);
			buttonB.EnabledChanged += new EventHandler(buttonA.OnGraphicButtonEnabledChangedEchoHandler);
			
			//Notify button toggled event the other
			buttonA.GraphicButtonToggleEcho += new EventHandler(buttonB.OnGraphicButtonToggleEchoHandler);
			buttonB.GraphicButtonToggleEcho += new EventHandler(buttonA.OnGraphicButtonToggleEchoHandler);
		}

		/// <summary>
		/// Removes the subscriptions EnableEchoButtonPair made; each call removes one copy of each,
		/// because delegates built from the same target and method compare equal.
		/// </summary>
		public static void DisableEchoButtonPair(GraphicToggleButton buttonA, GraphicToggleButton buttonB)
		{
			//Do not notify button echo state changed event to the other
			buttonA.GraphicButtonStateEcho -= new GraphicButtonStateChangedHandler(buttonB.OnGraphicButtonStateEchoHandler);
			buttonB.GraphicButtonStateEcho -= new GraphicButtonStateChangedHandler(buttonA.OnGraphicButtonStateEchoHandler);

			//Do not notify button echo enabled changed event to the other
			buttonA.EnabledChanged -= new EventHandler(buttonB.OnGraphicButtonEnabledChangedEchoHandler);
			buttonB.EnabledChanged -= new EventHandler(buttonA.OnGraphicButtonEnabledChangedEchoHandler);
			
			//Do not notify button toggled event the other
			buttonA.GraphicButtonToggleEcho -= new EventHandler(buttonB.OnGraphicButtonToggleEchoHandler);
			buttonB.GraphicButtonToggleEcho -= new EventHandler(buttonA.OnGraphicButtonToggleEchoHandler);
		}

	}
}
