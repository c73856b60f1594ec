/*
 * A settings dialog that the main form creates, passing itself in so the dialog can reach its
 * sound, mixer, registry and update state. The first tab lists meeting work folders under the work
 * directory. The user can check or uncheck them in bulk, delete them, open a result TIFF, or play
 * numbered WAV recordings. Each file is opened through its associated program, and the dialog
 * waits for that program to exit. The second tab fills three drop-down lists from the parent's
 * device and mixer enumerations on Load. Apply sends the chosen devices as commands and saves the
 * mixer name in the registry.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using FenvoBex;
using FenvoBex.ResourceControl;
using FenvoBex.ResourceControl.Env;
using FenvoBex.ResourceControl.File;
using FenvoBex.Multimedia;
using FenvoBex.DirectX;
using Microsoft.DirectX.DirectSound;

namespace InsideMeeting
{
	/// <summary>
	/// Env の概要の説明です。
	/// </summary>
	public class Env : System.Windows.Forms.Form
	{
		/// <summary>
		/// checkedListBox1 holds meeting folder names, comboBox1, comboBox2 and comboBox3 hold
		/// recording devices, playback devices and mixer control names, and status shows hover
		/// hints and exception messages.
		/// </summary>
		private System.Windows.Forms.CheckedListBox checkedListBox1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.StatusBar status;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.Button button7;
		private System.Windows.Forms.Button button8;
		private System.Windows.Forms.Button button9;
		private System.Windows.Forms.Button button10;

		/// <summary>
		/// このフィールドは、Main との通信ポインタを格納する
		/// </summary>
		private frmMain m_parent = null;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The parent is only stored here and first used by the Load handler, which runs when the
		/// form is shown, after this constructor has finished.
		/// </summary>
		public Env(frmMain parent)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			m_parent = parent;
		}

		/// <summary>
		/// 使用されているリソースに後始末をします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose; the base form is
			// disposed in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			checkedListBox1 = new System.Windows.Forms.CheckedListBox();
			tabControl1 = new System.Windows.Forms.TabControl();
			tabPage1 = new System.Windows.Forms.TabPage();
			button9 = new System.Windows.Forms.Button();
			button8 = new System.Windows.Forms.Button();
			button7 = new System.Windows.Forms.Button();
			button5 = new System.Windows.Forms.Button();
			button1 = new System.Windows.Forms.Button();
			button3 = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			tabPage2 = new System.Windows.Forms.TabPage();
			label4 = new System.Windows.Forms.Label();
			comboBox3 = new System.Windows.Forms.ComboBox();
			button6 = new System.Windows.Forms.Button();
			label3 = new System.Windows.Forms.Label();
			comboBox2 = new System.Windows.Forms.ComboBox();
			label2 = new System.Windows.Forms.Label();
			comboBox1 = new System.Windows.Forms.ComboBox();
			button4 = new System.Windows.Forms.Button();
			button2 = new System.Windows.Forms.Button();
			status = new System.Windows.Forms.StatusBar();
			button10 = new System.Windows.Forms.Button();
			tabControl1.SuspendLayout();
			tabPage1.SuspendLayout();
			tabPage2.SuspendLayout();
			SuspendLayout();
			// 
			// checkedListBox1
			// 
			checkedListBox1.Location = new System.Drawing.Point(8, 24);
			checkedListBox1.Name = "checkedListBox1";
			checkedListBox1.Size = new System.Drawing.Size(352, 158);
			checkedListBox1.TabIndex = 1;
			// 
			// tabControl1
			// 
			tabControl1.Controls.Add(tabPage1);
			tabControl1.Controls.Add(tabPage2);
			tabControl1.Location = new System.Drawing.Point(8, 8);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(376, 280);
			tabControl1.TabIndex = 2;
			// 
			// tabPage1
			// 
			tabPage1.Controls.Add(button9);
			tabPage1.Controls.Add(button8);
			tabPage1.Controls.Add(button7);
			tabPage1.Controls.Add(button5);
			tabPage1.Controls.Add(button1);
			tabPage1.Controls.Add(button3);
			tabPage1.Controls.Add(label1);
			tabPage1.Controls.Add(checkedListBox1);
			tabPage1.Location = new System.Drawing.Point(4, 21);
			tabPage1.Name = "tabPage1";
			tabPage1.Size = new System.Drawing.Size(368, 255);
			tabPage1.TabIndex = 0;
			tabPage1.Text = "会議環境";
			// 
			// button9
			// 
			button9.Location = new System.Drawing.Point(248, 224);
			button9.Name = "button9";
			button9.Size = new System.Drawing.Size(112, 23);
			button9.TabIndex = 8;
			button9.Text = "録音再生";
			button9.Click += new System.EventHandler(button9_Click);
			button9.MouseMove += new System.Windows.Forms.MouseEventHandler(button9_MouseMove);
			// 
			// button8
			// 
			button8.Location = new System.Drawing.Point(128, 192);
			button8.Name = "button8";
			button8.Size = new System.Drawing.Size(112, 23);
			button8.TabIndex = 7;
			button8.Text = "チェック";
			button8.Click += new System.EventHandler(button8_Click);
			// 
			// button7
			// 
			button7.Location = new System.Drawing.Point(8, 192);
			button7.Name = "button7";
			button7.Size = new System.Drawing.Size(112, 23);
			button7.TabIndex = 6;
			button7.Text = "アンチェック";
			button7.Click += new System.EventHandler(button7_Click);
			// 
			// button5
			// 
			button5.Location = new System.Drawing.Point(248, 192);
			button5.Name = "button5";
			button5.Size = new System.Drawing.Size(112, 23);
			button5.TabIndex = 5;
			button5.Text = "画面のプロパティー";
			button5.Click += new System.EventHandler(button5_Click);
			// 
			// button1
			// 
			button1.Location = new System.Drawing.Point(128, 224);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(112, 23);
			button1.TabIndex = 4;
			button1.Text = "結果資料　表示";
			button1.Click += new System.EventHandler(button1_Click);
			button1.MouseMove += new System.Windows.Forms.MouseEventHandler(button1_MouseMove);
			// 
			// button3
			// 
			button3.Location = new System.Drawing.Point(8, 224);
			button3.Name = "button3";
			button3.Size = new System.Drawing.Size(112, 23);
			button3.TabIndex = 3;
			button3.Text = "選択履歴　削除";
			button3.Click += new System.EventHandler(button3_Click);
			button3.MouseMove += new System.Windows.Forms.MouseEventHandler(button3_MouseMove);
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(8, 8);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(240, 16);
			label1.TabIndex = 2;
			label1.Text = "会議履歴";
			// 
			// tabPage2
			// 
			tabPage2.Controls.Add(label4);
			tabPage2.Controls.Add(comboBox3);
			tabPage2.Controls.Add(button6);
			tabPage2.Controls.Add(label3);
			tabPage2.Controls.Add(comboBox2);
			tabPage2.Controls.Add(label2);
			tabPage2.Controls.Add(comboBox1);
			tabPage2.Controls.Add(button4);
			tabPage2.Location = new System.Drawing.Point(4, 21);
			tabPage2.Name = "tabPage2";
			tabPage2.Size = new System.Drawing.Size(368, 255);
			tabPage2.TabIndex = 1;
			tabPage2.Text = "音声環境";
			// 
			// label4
			// 
			label4.Location = new System.Drawing.Point(8, 72);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(280, 16);
			label4.TabIndex = 11;
			label4.Text = "ミキサーコントロール";
			// 
			// comboBox3
			// 
			comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBox3.Location = new System.Drawing.Point(8, 96);
			comboBox3.Name = "comboBox3";
			comboBox3.Size = new System.Drawing.Size(280, 20);
			comboBox3.TabIndex = 10;
			// 
			// button6
			// 
			button6.Location = new System.Drawing.Point(8, 224);
			button6.Name = "button6";
			button6.Size = new System.Drawing.Size(112, 23);
			button6.TabIndex = 9;
			button6.Text = "適　　　　用";
			button6.Click += new System.EventHandler(button6_Click);
			// 
			// label3
			// 
			label3.Location = new System.Drawing.Point(8, 160);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(280, 16);
			label3.TabIndex = 8;
			label3.Text = "再生デバイス";
			// 
			// comboBox2
			// 
			comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBox2.Location = new System.Drawing.Point(8, 184);
			comboBox2.Name = "comboBox2";
			comboBox2.Size = new System.Drawing.Size(280, 20);
			comboBox2.TabIndex = 7;
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(8, 16);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(280, 16);
			label2.TabIndex = 6;
			label2.Text = "録音デバイス";
			// 
			// comboBox1
			// 
			comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBox1.Location = new System.Drawing.Point(8, 40);
			comboBox1.Name = "comboBox1";
			comboBox1.Size = new System.Drawing.Size(280, 20);
			comboBox1.TabIndex = 5;
			// 
			// button4
			// 
			button4.Location = new System.Drawing.Point(200, 224);
			button4.Name = "button4";
			button4.Size = new System.Drawing.Size(160, 23);
			button4.TabIndex = 4;
			button4.Text = "サウンドとオーディオデバイス";
			button4.Click += new System.EventHandler(button4_Click);
			// 
			// button2
			// 
			button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			button2.Location = new System.Drawing.Point(272, 296);
			button2.Name = "button2";
			button2.Size = new System.Drawing.Size(112, 23);
			button2.TabIndex = 3;
			button2.Text = "閉じる";
			// 
			// status
			// 
			status.Location = new System.Drawing.Point(0, 322);
			status.Name = "status";
			status.Size = new System.Drawing.Size(394, 22);
			status.TabIndex = 4;
			// 
			// button10
			// 
			button10.Location = new System.Drawing.Point(8, 296);
			button10.Name = "button10";
			button10.Size = new System.Drawing.Size(112, 23);
			button10.TabIndex = 5;
			button10.Text = "アップデータ確認";
			button10.Click += new System.EventHandler(button10_Click);
			// 
			// Env
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			ClientSize = new System.Drawing.Size(394, 344);
			ControlBox = false;
			Controls.Add(button10);
			Controls.Add(status);
			Controls.Add(button2);
			Controls.Add(tabControl1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			Name = "Env";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "環境設定";
			Load += new System.EventHandler(Environment_Load);
			tabControl1.ResumeLayout(false);
			tabPage1.ResumeLayout(false);
			tabPage2.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// このメソッドは、作業ディレクトリから会議情報を獲得する
		/// </summary>
		public void ResetDirectoryInfo()
		{
			// Rebuilds the history list from disk; called on Load and again after deletion, so it
			// always reflects the folders that currently exist.
			DirectoryControl directory = null;

			try
			{
				// Clearing first keeps repeated calls from adding duplicate entries; if the work
				// directory is missing, the list simply stays empty.
				checkedListBox1.Items.Clear();

				//作業ディレクトリをつかって作業ディレクトリ取得
				directory = new DirectoryControl( Application.StartupPath + "\\" + frmMain.WORD_WORK );

				//作業ディレクトリが存在するかのチェック
				if ( directory.Exists )
				{
					//作業ディレクトリの配下のディレクトリ情報読み出し
					foreach (System.IO.DirectoryInfo di in directory.GetDirectories())
					{
						//作業ディレクトリIDに該当するか？
						if ( StringControl.CheckRegularExpression( di.Name, "^[0-9]{4}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{2}" ) )
						{
							//作業ディレクトリIDを追加
							checkedListBox1.Items.Add( di.Name );
						}
					}
				}
			}
			catch( Exception e )
			{
				// Any enumeration failure leaves the list partly filled and reports only on the
				// status bar.
				status.Text = e.Message;
			}
		}

		/// <summary>
		/// このメソッドは、音声デバイス、挙動オプション設定の適用した状態でロードする
		/// </summary>
		private void Environment_Load(object sender, System.EventArgs e)
		{
			//会議情報を獲得
			ResetDirectoryInfo();

			//Mixerコントロール制御ポインタ格納用
			ControlList[] controlList = null;

			//亜列挙プロパティ情報格納用
			DeviceRec[] deviceRec = null;

			//選択されたデバイスがあったかどうか
			bool selected = false;
			
			//選択されたデバイス
			string selected_device = "";

			// Any failure here leaves the remaining combo boxes partly filled; the catch below shows
			// its message on the status bar.
			try
			{
				//エンコーダーデバイスの列挙
				deviceRec = m_parent.m_sound.GetRecordingDevice();

				//コンボボックスクリア
				comboBox1.Items.Clear();
	
				//取得したデバイス列挙の数だけループ
				foreach( DeviceRec d in deviceRec )
				{	
					//ドライバー名をコンボボックスに追加
					comboBox1.Items.Add( d.description );

					//現在利用中のドライバーの場合
					if ( d.description == m_parent.m_sound_input_device.description )
					{
						//コンボボックスのデフォルト値に入れる
						comboBox1.SelectedItem = d.description;
					}
				}

				//デコーダーデバイスの列挙
				deviceRec = m_parent.m_sound.GetPlayingDevice();

				//コンボボックスクリア
				comboBox2.Items.Clear();

				//取得したデバイス列挙の数だけループ
				foreach( DeviceRec d in deviceRec )
				{	
					//ドライバー名をコンボボックスに追加
					comboBox2.Items.Add( d.description );

					//現在利用中のドライバーの場合
					if ( d.description == m_parent.m_sound_output_device.description )
					{
						//コンボボックスのデフォルト値に入れる
						comboBox2.SelectedItem = d.description;
					}
				}

				//設定されているミキサー選択されているディバイスを取得する
				selected_device = m_parent.m_registry.GetRegistry( RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE, "Software\\InsideMeeting", "MIXER_NAME" );

				//Mixerコントロールを列挙
				controlList = m_parent.m_mixer.GetControlList();

				//コンボボックスクリア
				comboBox3.Items.Clear();

				// The flag records whether the mixer name stored in the registry was found among
				// the enumerated controls.
				selected = false;

				//列挙したミキサーコントロール数だけループ
				foreach ( ControlList c in controlList )
				{
					//ミキサーコントロール名をコンボボックスに追加
					comboBox3.Items.Add( c.name );

					//設定されているミキサー名と一致したか
					if ( c.name == selected_device )
					{
						//コンボボックスのデフォルト値に入れる
						comboBox3.SelectedItem = c.name;
						// When no stored name matches, the first control is chosen below; if the
						// list is empty, that assignment throws and the catch shows it.
						selected = true;
					}
				}

				//指定されたデバイスがなかったか
				if ( !selected )
				{
					//先頭のデバイスをデフォルト値に入れる
					comboBox3.SelectedIndex = 0;
				}
			}
			catch ( Exception f )
			{
				// One message covers all three lists; a device whose current name is not listed
				// leaves its box unselected, which Apply then skips.
				status.Text = f.Message;
			}
		}

		/// <summary>
		/// このメソッドは、選択された作業ディレクトリを削除する
		/// </summary>
		private void button3_Click( object sender, System.EventArgs e )
		{
			// Deletes each checked folder with all its contents.
			System.IO.DirectoryInfo di = null;

			// A failure stops the loop, so later checked folders are kept; the list is reloaded
			// afterwards either way.
			try
			{
				//チェックの数だけループ
				for ( int i = 0; i < checkedListBox1.CheckedItems.Count; i++ )
				{
					//ワーク情報を獲得
					di = new System.IO.DirectoryInfo( Application.StartupPath + "\\" + frmMain.WORD_WORK + "\\" + checkedListBox1.CheckedItems[ i ].ToString() );

					//作業ディレクトリ削除
					di.Delete( true );
				}
			}
			catch ( Exception f )
			{
				status.Text = f.Message;

				// Errors are shown both on the status bar and in a message box.
				MessageBox.Show( f.Message );
			}

			//選択履歴情報再獲得
			ResetDirectoryInfo();
		}

		/// <summary>
		/// このメソッドは、選択された作業ディレクトリから会議結果資料を開く
		/// </summary>
		private void button1_Click( object sender, System.EventArgs e )
		{
			System.IO.FileInfo fi = null;
			Process pr = null;
			String path = "";

			try
			{
				// The form stays disabled while each result document is open; checked meetings
				// without the TIFF are skipped silently.
				this.Enabled = false;

				//チェックの数だけループ
				for ( int i = 0; i < checkedListBox1.CheckedItems.Count; i++ )
				{
					//レンダリング済み会議結果ファイルのパスを設定
					path = Application.StartupPath + "\\" + frmMain.WORD_WORK + "\\" + checkedListBox1.CheckedItems[ i ].ToString() + "\\会議結果資料.tiff";

					//レンダリング済み会議結果ファイル情報を獲得
					fi = new System.IO.FileInfo( path );

					//レンダリング済み会議結果ファイルが存在するか
					if ( fi.Exists )
					{
						pr = new Process();

						//プロセス起動情報を設定
						pr.StartInfo.FileName = path;

						//プロセスを起動
						pr.Start();
						// Polls every 500 ms and pumps messages so the disabled window still
						// repaints; the next document opens only after the viewer exits.
						while ( !pr.WaitForExit( 500 ) )
						{
							Application.DoEvents();
						}
						pr.Dispose();
					}
				}
			}
			catch ( Exception f )
			{
				status.Text = f.Message;

				MessageBox.Show( f.Message );
			}
			finally
			{
				// Re-enables the form even when launching a viewer throws.
				this.Enabled = true;
			}
		}

		/// <summary>
		/// このメソッドは、コントロールパネルからサウンドとオーディオデバイスを起動する
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			// Opens the control panel sound item named by the ControlPanel constant.
			ControlPanel.Open( ControlPanel.__NAME_SOUND );
		}

		/// <summary>
		/// このメソッドは、コントロールパネルから画面のプロパティーを起動する
		/// </summary>
		private void button5_Click(object sender, System.EventArgs e)
		{
			ControlPanel.Open( ControlPanel.__NAME_DISPLAY );
		}

		/// <summary>
		/// このメソッドは、音声デバイス、ミキサーコントロールの設定を適用する
		/// </summary>
		private void button6_Click(object sender, System.EventArgs e)
		{
			// A device with no selection (the current one was not listed) is not sent.
			if ( comboBox1.SelectedItem != null )
			{
				//skypeのコマンドで音声入力デバイスを設定
				m_parent.SkypeSendCommand( "SET AUDIO_IN " + comboBox1.SelectedItem.ToString() ); 
			}

			// As with input, the playback device is sent only when one is selected.
			if ( comboBox2.SelectedItem != null )
			{
				//skypeのコマンドで音声出力デバイスを設定
				m_parent.SkypeSendCommand( "SET AUDIO_OUT " + comboBox2.SelectedItem.ToString() );
			}

			//Mixerコントロール制御ポインタ格納用
			ControlList[] controlList = null;

			// Saves the chosen mixer name so the next Load can preselect it, then finds the
			// matching control among a fresh enumeration.
			try
			{
				//ミキサーコントロールデバイス名をレジストリエディタに登録
				m_parent.m_registry.SetRegistry( RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE, "Software\\InsideMeeting", "MIXER_NAME", (String)comboBox3.SelectedItem );

				//Mixerコントロールを列挙
				controlList = m_parent.m_mixer.GetControlList();

				//列挙したミキサーコントロール数だけループ
				foreach ( ControlList c in controlList )
				{
					//現在のIDと一致したか
					if ( c.name == (String)comboBox3.SelectedItem )
					{
						//使用するコントロールを格納
						m_parent.m_mixer_control = c;

						// The first control with that name wins; if none matches, the parent's
						// current mixer control is left unchanged.
						break;
					}
				}
			}
			catch ( Exception f )
			{
				// Device commands have already been sent before this block, so a failure here
				// affects only the mixer setting.
				status.Text = f.Message;
			}
		}

		/// <summary>
		/// このメソッドは、会議履歴リストのチェックを外す
		/// </summary>
		private void button7_Click( object sender, System.EventArgs e )
		{
			// Unchecks every entry, whatever its current state.
			for ( int i = 0; i < checkedListBox1.Items.Count; i++ )
			{
				//チェックを外す
				checkedListBox1.SetItemChecked( i, false );
			}
		}
		
		/// <summary>
		/// このメソッドは、会議履歴リストのチェックを入れる
		/// </summary>
		private void button8_Click( object sender, System.EventArgs e )
		{
			// Checks every entry, so the delete, view and play buttons then act on all listed
			// meetings.
			for ( int i = 0; i < checkedListBox1.Items.Count; i++ )
			{
				//チェックを入れる
				checkedListBox1.SetItemChecked( i, true );
			}
		}

		/// <summary>
		/// Plays each checked meeting's recordings in order: 00000001.wav, 00000002.wav and so on,
		/// formatted with {0:d8}. For example, j = 3 gives 00000003.wav.
		/// </summary>
		private void button9_Click( object sender, System.EventArgs e )
		{
			System.IO.FileInfo fi = null;
			Process pr = null;
			string path = "";

			try
			{
				this.Enabled = false;

				//チェックの数だけループ
				for ( int i = 0; i < checkedListBox1.CheckedItems.Count; i++ )
				{
					// The path is rebuilt for every meeting, and numbering restarts at 1.
					path = "";

					//会議音声の連番の数だけループ
					for ( int j = 1; true; j++ )
					{
						//レンダリング済み会議音声ファイルのパスを設定
						path = string.Format( Application.StartupPath + "\\" + frmMain.WORD_WORK + "\\" + checkedListBox1.CheckedItems[ i ].ToString() + "\\{0:d8}.wav", j );

						//レンダリング済み会議音声ファイル情報を獲得
						fi = new System.IO.FileInfo( path );

						//レンダリング済み会議音声ファイルが存在しない場合
						if ( !fi.Exists )
						{
							// The first missing number ends that meeting: with files 1, 2 and 4
							// present, only 1 and 2 are played.
							break;
						}
						else
						{
							pr = new Process();

							//プロセス起動情報を設定してプロセスを起動
							pr.StartInfo.FileName = path;
							pr.Start();
							// Like the TIFF viewer, each player is waited on with message pumping,
							// so recordings play one after another.
							while ( !pr.WaitForExit( 500 ) )
							{
								Application.DoEvents();
							}
							pr.Dispose();
						}
					}
				}
			}
			catch ( Exception f )
			{
				// Unlike the other file buttons, errors here go only to a message box and not to
				// the status bar.
				MessageBox.Show( f.Message );
			}
			finally
			{
				this.Enabled = true;
			}
		}

		/// <summary>
		/// このメソッドは、マウスの座標がボタンに重なったときのイベントメソッド
		/// </summary>
		private void button1_MouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Hover hints shown on the status bar describe what each checked-item button will do.
			this.status.Text = "チェックされた会議の会議結果資料を表示します。";
		}

		/// <summary>
		/// このメソッドは、マウスの座標がボタンに重なったときのイベントメソッド
		/// </summary>
		private void button3_MouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			this.status.Text = "チェックされた会議を完全に削除します。";
		}

		/// <summary>
		/// このメソッドは、マウスの座標がボタンに重なったときのイベントメソッド
		/// </summary>
		private void button9_MouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			this.status.Text = "チェックされた会議で録音されたファイルを再生します。";
		}

        /// <summary>
        /// Checks for updates using the running assembly's version as a string.
        /// </summary>
        private void button10_Click( object sender, System.EventArgs e )
        {
			try
			{
				// The form is disabled and a wait cursor shown while the check runs; finally
				// restores both whatever the outcome.
				this.Enabled = false;
				this.Cursor = Cursors.WaitCursor;

				if ( common.UpdateSystem( System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), true ) )
				{
					// A true result sets the parent's update flag, and the dialog closes itself so
					// the parent can act on that flag.
					m_parent.m_update = true;

					this.Enabled = true;

					this.Close();
				}
			}
			catch ( Exception f )
			{
				// Update failures are reported in a message box and leave the dialog open.
				MessageBox.Show( f.Message );
			}
			finally
			{
				this.Cursor = Cursors.Default;
				this.Enabled = true;
			}

		}
	}
}
