/*
 * An empty class with only a no-argument constructor.
 */
using System.Web;

namespace TelroRex.NetwotkControl
{
	/// <summary>
	/// SMTPControl の概要の説明です。
	/// </summary>
	public class SMTPControl
	{

		public SMTPControl()
		{

		}
	}
}
