/*
 * A small modeless window with a marquee bar shows while files are being sent. Start may be called
 * again while it is shown, and Stop only hides it, so one instance can serve many transfers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InsideMeeting
{
	/// <summary>
	/// ファイル転送中の表示。Start で開き、Stop で隠す。
	/// </summary>
	public class progress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;

		public progress() {
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Size = new System.Drawing.Size(256, 16);
			this.label1.Text = "ファイルを転送しています。";
			this.progressBar1.Location = new System.Drawing.Point(12, 36);
			this.progressBar1.Size = new System.Drawing.Size(256, 16);
			// Marquee animates on its own, so callers never set a value and nothing shows how far
			// a transfer has got.
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.ClientSize = new System.Drawing.Size(280, 64);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar1);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "転送中";
		}

		/// <summary>転送の開始: owner の上に表示する</summary>
		public void Start(IWin32Window owner) {
			if(!this.Visible) {
				this.Show(owner);
			}
			// Refresh repaints at once, so the window shows even if the caller then keeps the UI
			// thread busy with the transfer.
			this.Refresh();
		}

		/// <summary>転送の終了: 表示を消す</summary>
		public void Stop() {
			this.Hide();
		}
	}
}
