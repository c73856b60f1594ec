/*
 * One source of the recording mixer's MUX control: its position in the control's item list and
 * its name.
 */
namespace FenvoBex.Multimedia
{
	public class ControlList
	{
		public int index;
		public string name;
	}
}
