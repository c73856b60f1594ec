/*
 * The four looks of a graphic button, and the handler type of its state echo.
 */
namespace FenvoBex.Control
{
	public enum eButtonState
	{
		Normal,
		Over,
		Pressed,
		Disabled
	}

	public delegate void GraphicButtonStateChangedHandler(object sender, GraphicButtonStateEventArgs e);
}
