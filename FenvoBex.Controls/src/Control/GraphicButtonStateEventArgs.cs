/*
 * Carries a button state, and the object that caused it, to GraphicButtonStateEcho subscribers.
 * The values are fixed at construction and only read afterwards.
 */
using System;


namespace FenvoBex.Control
{
	public class GraphicButtonStateEventArgs : EventArgs
	{

		private object buttonItem;
		private EventArgs triggerEventArgs;
		private eButtonState buttonState;

		public eButtonState ButtonState
		{
			get
			{
				return buttonState;
			}
		}

		public object ButtonItem
		{
			get
			{
				return buttonItem;
			}
		}

		/// <summary>
		/// Buttons in this library always pass EventArgs.Empty here.
		/// </summary>
		public object TriggerEventArgs
		{
			get
			{
				return triggerEventArgs;
			}
		}

		public GraphicButtonStateEventArgs(object buttonItem, eButtonState buttonState, EventArgs args)
		{
			this.buttonItem = buttonItem;
			this.triggerEventArgs = args;
			this.buttonState = buttonState;
		}
	}
}
