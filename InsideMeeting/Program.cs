/*
 * Runs the main meeting form's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace InsideMeeting
{
	/// <summary>
	/// 起動
	/// </summary>
	public class Program
	{
		/// <summary>会議メイン画面を開く</summary>
		[STAThread]
		static void Main() {
			Application.Run(new frmMain());
		}
	}
}
