/*
 * Builds, in code, a resizable tool-window dialog where the user types text and picks a font
 * family, a point size and bold, italic or underline. Each change to a style control re-renders
 * the input box in the chosen font and color, so the box previews the finished text. The caller
 * reads the choices back through the Get methods after the dialog closes. Pressing OK stores the
 * input box's top-left corner, in screen coordinates, in m_point, so the user places the text by
 * moving the dialog. Cancel leaves m_point as it was, which is Point.Empty unless OK was pressed
 * on an earlier showing. SetColor only stores the color; it shows once ChangeDisplay runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InsideMeeting
{
	/// <summary>
	/// テキスト描画の入力画面。書体・サイズ・スタイルを選び、文字を入力する。
	/// 入力欄の左上が、文字を描く位置（m_point, スクリーン座標）になる。
	/// </summary>
	public class TextInput : System.Windows.Forms.Form
	{
		/// <summary>文字を描く位置（スクリーン座標）</summary>
		public Point m_point = Point.Empty;

		private System.Windows.Forms.TextBox text;
		private System.Windows.Forms.ComboBox font_name;
		private System.Windows.Forms.ComboBox size;
		private System.Windows.Forms.CheckBox bold;
		private System.Windows.Forms.CheckBox italic;
		private System.Windows.Forms.CheckBox underline;
		private System.Windows.Forms.Button ok_button;
		private System.Windows.Forms.Button cancel_button;
		private Color m_color = Color.Black;

		public TextInput(Form parent) {
			this.text = new System.Windows.Forms.TextBox();
			this.font_name = new System.Windows.Forms.ComboBox();
			this.size = new System.Windows.Forms.ComboBox();
			this.bold = new System.Windows.Forms.CheckBox();
			this.italic = new System.Windows.Forms.CheckBox();
			this.underline = new System.Windows.Forms.CheckBox();
			this.ok_button = new System.Windows.Forms.Button();
			this.cancel_button = new System.Windows.Forms.Button();

			this.text.Name = "text";
			// The borderless box sits at the client origin. Its anchors on all four sides let it
			// grow with the dialog while the controls below stay at the bottom edge.
			this.text.Location = new System.Drawing.Point(0, 0);
			this.text.Size = new System.Drawing.Size(320, 96);
			this.text.Multiline = true;
			this.text.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.text.BackColor = System.Drawing.Color.White;
			this.text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.font_name.Name = "font_name";
			this.font_name.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.font_name.Location = new System.Drawing.Point(4, 104);
			this.font_name.Size = new System.Drawing.Size(148, 20);
			this.font_name.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			foreach(FontFamily family in FontFamily.Families) {
				this.font_name.Items.Add(family.Name);
			}
			// Preselects the parent's font family, or the default font's family when there is no
			// parent. If that name is not in the list, the index stays -1 and the next step falls
			// back to the first entry.
			this.font_name.SelectedItem = (parent != null ? parent.Font : Control.DefaultFont).FontFamily.Name;
			if(this.font_name.SelectedIndex < 0 && this.font_name.Items.Count > 0) {
				this.font_name.SelectedIndex = 0;
			}

			this.size.Name = "size";
			this.size.Location = new System.Drawing.Point(156, 104);
			this.size.Size = new System.Drawing.Size(48, 20);
			this.size.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			foreach(int point in new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36, 48, 72 }) {
				this.size.Items.Add(point.ToString());
			}
			// The size box is editable, so any text can be typed; GetSize turns non-numbers into
			// 12.
			this.size.Text = "12";

			this.bold.Name = "bold";
			this.bold.Text = "太字";
			this.bold.Location = new System.Drawing.Point(4, 128);
			this.bold.Size = new System.Drawing.Size(56, 20);
			this.bold.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.italic.Name = "italic";
			this.italic.Text = "斜体";
			this.italic.Location = new System.Drawing.Point(64, 128);
			this.italic.Size = new System.Drawing.Size(56, 20);
			this.italic.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.underline.Name = "underline";
			this.underline.Text = "下線";
			this.underline.Location = new System.Drawing.Point(124, 128);
			this.underline.Size = new System.Drawing.Size(56, 20);
			this.underline.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			this.ok_button.Text = "OK";
			// The Click handler still runs before a modal dialog closes with OK, so m_point is
			// recorded.
			this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok_button.Location = new System.Drawing.Point(184, 128);
			this.ok_button.Size = new System.Drawing.Size(64, 24);
			this.ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.ok_button.Click += new EventHandler(ok_button_Click);
			this.cancel_button.Text = "キャンセル";
			this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_button.Location = new System.Drawing.Point(252, 128);
			this.cancel_button.Size = new System.Drawing.Size(64, 24);
			this.cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			// The handlers are attached after the initial selections are set, so those settings
			// fire nothing; the constructor's final ChangeDisplay call builds the first preview.
			this.font_name.SelectedIndexChanged += new EventHandler(style_Changed);
			this.size.TextChanged += new EventHandler(style_Changed);
			this.bold.CheckedChanged += new EventHandler(style_Changed);
			this.italic.CheckedChanged += new EventHandler(style_Changed);
			this.underline.CheckedChanged += new EventHandler(style_Changed);

			this.ClientSize = new System.Drawing.Size(320, 156);
			this.Controls.Add(this.text);
			this.Controls.Add(this.font_name);
			this.Controls.Add(this.size);
			this.Controls.Add(this.bold);
			this.Controls.Add(this.italic);
			this.Controls.Add(this.underline);
			this.Controls.Add(this.ok_button);
			this.Controls.Add(this.cancel_button);
			// With no AcceptButton, Enter is not bound to OK; Esc still cancels through
			// CancelButton.
			this.AcceptButton = null;
			this.CancelButton = this.cancel_button;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "テキスト（入力欄を文字を置く場所へ移動して OK）";
			ChangeDisplay();
		}

		/// <summary>文字色を設定する</summary>
		public void SetColor(Color color) {
			this.m_color = color;
		}

		/// <summary>入力欄を選んだ書体と色で表示し直す</summary>
		public void ChangeDisplay() {
			this.text.Font = GetFont();
			this.text.ForeColor = this.m_color;
		}

		/// <summary>選んだ書体</summary>
		public Font GetFont() {
			return new Font(GetFontName(),GetSize(),(FontStyle)GetFontStyle());
		}

		/// <summary>書体名</summary>
		public string GetFontName() {
			// This falls back to the default font's family when nothing is selected, as with an
			// empty font list.
			return (this.font_name.SelectedItem != null) ? this.font_name.SelectedItem.ToString() : Control.DefaultFont.FontFamily.Name;
		}

		/// <summary>文字の大きさ（ポイント）。受信側はこの欄を大きさとして読む。</summary>
		public string GetStyleName() {
			// The value comes after GetSize's fallback, so "abc" or "0" in the box gives "12".
			return GetSize().ToString();
		}

		/// <summary>FontStyle の値</summary>
		public int GetFontStyle() {
			// The style bits combine: bold with underline gives 1 | 4 = 5.
			FontStyle style = FontStyle.Regular;
			if(this.bold.Checked) {
				style |= FontStyle.Bold;
			}
			if(this.italic.Checked) {
				style |= FontStyle.Italic;
			}
			if(this.underline.Checked) {
				style |= FontStyle.Underline;
			}
			return (int)style;
		}

		/// <summary>入力された文字</summary>
		public string GetTextData() {
			return this.text.Text;
		}

		/// <summary>大きさの欄が数でなければ 12 ポイント</summary>
		private float GetSize() {
			float point;
			// Zero and negative sizes fall back to 12 as well, so "-3" gives 12.
			if(!float.TryParse(this.size.Text,out point) || point <= 0) {
				point = 12;
			}
			return point;
		}

		private void style_Changed(object sender,EventArgs e) {
			ChangeDisplay();
		}

		/// <summary>OK: 入力欄の左上を描く位置にする</summary>
		private void ok_button_Click(object sender,EventArgs e) {
			// This is the screen position of the borderless box's client top-left, where the first
			// line of text starts.
			this.m_point = this.text.PointToScreen(Point.Empty);
		}
	}
}
