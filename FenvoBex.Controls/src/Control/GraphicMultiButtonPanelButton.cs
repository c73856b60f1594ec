/*
 * Adds radio-group behaviour to the toggle button: each button listens to the Toggled events of
 * the other buttons and makes itself inactive when any of them becomes active. The group works
 * only if AddPanelButtons is called on every member with the full member list, and each button
 * skips itself.
 */
using System;

namespace FenvoBex.Control
{
	/// <summary>
	/// Summary description for GraphicMultiPanelButton.
	/// </summary>
	public class GraphicMultiButtonPanelButton : GraphicToggleButton
	{
		public GraphicMultiButtonPanelButton() : base()
		{
			notifyOnInactive = true;
		}

		protected void OnPanelButtonToggledHandler(object sender, EventArgs e)
		{
			GraphicToggleButton button = (GraphicToggleButton)sender;

			if(!this.Equals(button))
			{
				// For buttons A, B and C, activating B makes A and C set Active to false; their
				// own Toggled events that follow are ignored here because the sender is not
				// Active.
				if(button.Active)
				{
					if(Active)
						Active = false;
				}
			}
		}

		public void AddPanelButton(GraphicMultiButtonPanelButton button)
		{
			if(!this.Equals(button))
				button.Toggled += new EventHandler(OnPanelButtonToggledHandler);
		}
		
		public void AddPanelButtons(GraphicMultiButtonPanelButton[] buttons)
		{
			foreach(GraphicMultiButtonPanelButton button in buttons)
				AddPanelButton(button);
		}
		
		public void RemovePanelButton(GraphicMultiButtonPanelButton button)
		{
			if(!this.Equals(button))
				button.Toggled -= new EventHandler(OnPanelButtonToggledHandler);
		}

		public void RemovePanelButtons(GraphicMultiButtonPanelButton[] buttons)
		{
			foreach(GraphicMultiButtonPanelButton button in buttons)
				RemovePanelButton(button);
		}
	}
}
