/*
 * Runs the main window of a shared drawing conference. Pictures become meeting documents, and each
 * user's pen strokes, text stamps and page or document switches are drawn locally and sent to the
 * peer as colon-separated custom commands; the same commands arriving from the peer are replayed
 * through the event handlers registered in the constructor. The base class supplies the link
 * (connect, send command or file, call and error notifications). This form keeps the shared state
 * m_busy, m_subject_number and m_page_number, which the combo box handlers compare against so that
 * programmatic selections are not sent back. Documents are copied or received into a
 * per-conference folder named from m_conference_date, and per-page handwriting is saved there as
 * JPEG memos keyed by document and page index. SaveOut merges pages and memos into one multi-page
 * TIFF when the conference ends, and a window-capture tool and numbered WAV recording complete the
 * feature set.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using Capsule = FenvoBex.ResourceControl.CapsuleCClass;
using Norlalio.Network.IPVoice;
using FenvoBex.ResourceManager;
using FenvoBex.FormControl;
using FenvoBex.ResourceControl;
using FenvoBex.Capture;
using FenvoBex.Graphics;
using FenvoBex.Multimedia;
using FenvoBex.DirectX;

namespace InsideMeeting
{
	/// <summary>
	/// 会議メイン画面
	/// </summary>
	public class frmMain : Skype
	{
		/// <summary>データ送信キット種別識別 ログ</summary>
		public const string WORD_LOG = "log";
		/// <summary>データ送信キット種別識別 作業フォルダ</summary>
		public const string WORD_WORK = "work";
		/// <summary>データ送信キット種別識別 手書きメモ</summary>
		public const string WORD_MEMO = "memo";
		/// <summary>ホワイトボード名称</summary>
		public const string WORD_WHITE_BOARD = "ホワイトボード.tiff";
		/// <summary>ログファイル名</summary>
		public const string WORD_LOG_FILE = "log.txt";
		/// <summary>カーソル名 鉛筆</summary>
		public const string CursorName_pen = "InsideMeeting.images.pen.cur";
		/// <summary>カーソル名 マーカー</summary>
		public const string CursorName_marker = "InsideMeeting.images.marker.cur";
		/// <summary>カーソル名 消しゴム</summary>
		public const string CursorName_eraser = "InsideMeeting.images.eraser.cur";
		/// <summary>カーソル名 エリア消去</summary>
		public const string CursorName_area_erase = "InsideMeeting.images.area_erase.cur";
		/// <summary>カーソル名 スタンプ</summary>
		public const string CursorName_stamp = "InsideMeeting.images.stamp.cur";
		/// <summary>カーソル名 ファインダー</summary>
		public const string CursorName_finder = "InsideMeeting.images.Finder.cur";
		/// <summary>カーソル名 アイビーム</summary>
		public const string CursorName_text = "InsideMeeting.images.ibeam.cur";

		/// <summary>現在のウィンドウハンドル</summary>
		private IntPtr m_hPreviousWindow = IntPtr.Zero;
		/// <summary>オリジナルのカーソル</summary>
		private Cursor m_stock_cursor = null;
		/// <summary>ペン色</summary>
		private Color m_color;
		/// <summary>ログ</summary>
		private EventLog m_log;
		/// <summary>会議画面</summary>
		private FenvoBex.FormControl.ConferenceControl conferenceControl1;
		/// <summary>ホワイトボード</summary>
		private System.Windows.Forms.Button white_board;
		/// <summary>背景パネル</summary>
		private System.Windows.Forms.Panel panel1;
		/// <summary>ペンサイズ 大</summary>
		private System.Windows.Forms.Label pen_size_big;
		/// <summary>ペンサイズ 中</summary>
		private System.Windows.Forms.Label pen_size_middle;
		/// <summary>ペンサイズ 小</summary>
		private System.Windows.Forms.Label pen_size_little;
		/// <summary>ペンサイズ ラベル</summary>
		private System.Windows.Forms.Label label3;
		/// <summary>ページ選択コンボボックス</summary>
		private System.Windows.Forms.ComboBox comboBox1;
		/// <summary>ファイルボタン</summary>
		private System.Windows.Forms.Button file_button;
		/// <summary>ペン選択 背景パネル</summary>
		private System.Windows.Forms.Panel pen_select_panel;
		/// <summary>ファインダー鉛筆</summary>
		private System.Windows.Forms.PictureBox finder_pen;
		/// <summary>ペン スタンプ</summary>
		private System.Windows.Forms.PictureBox pen_stamp;
		/// <summary>ペン 矩形消去</summary>
		private System.Windows.Forms.PictureBox pen_area;
		/// <summary>ペン 消しゴム</summary>
		private System.Windows.Forms.PictureBox pen_eraser;
		/// <summary>ペン マーカー</summary>
		private System.Windows.Forms.PictureBox pen_marker;
		/// <summary>ペン鉛筆 ラベル</summary>
		private System.Windows.Forms.Label label1;
		/// <summary>ペン 鉛筆</summary>
		private System.Windows.Forms.PictureBox pen_normal;
		/// <summary>終了ボタン</summary>
		private System.Windows.Forms.Button end_button;
		/// <summary>ペン色 背景パネル</summary>
		private System.Windows.Forms.Panel color_select_panel;
		/// <summary>ペン色 カスタム</summary>
		private System.Windows.Forms.Label color_custom;
		/// <summary>ペン色 ピンク</summary>
		private System.Windows.Forms.Label color_pink;
		/// <summary>ペン色 黄色</summary>
		private System.Windows.Forms.Label color_yellow;
		/// <summary>ペン色 青色</summary>
		private System.Windows.Forms.Label color_blue;
		/// <summary>ペン色 緑色</summary>
		private System.Windows.Forms.Label color_green;
		/// <summary>ペン色 赤色</summary>
		private System.Windows.Forms.Label color_red;
		/// <summary>ペン色 ラベル</summary>
		private System.Windows.Forms.Label label6;
		/// <summary>ステータスバー</summary>
		private System.Windows.Forms.StatusBar status;
		/// <summary>色選択</summary>
		private System.Windows.Forms.ColorDialog color_control;
		/// <summary>ファイル選択</summary>
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		/// <summary>ファイル保存</summary>
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		/// <summary>会議資料 ラベル</summary>
		private System.Windows.Forms.Label label2;
		/// <summary>会議資料 選択コンボボックス</summary>
		private System.Windows.Forms.ComboBox comboBox2;
		/// <summary>会議資料 ラベル</summary>
		private System.Windows.Forms.Label label4;
		/// <summary>環境設定ボタン</summary>
		private System.Windows.Forms.Button button1;
		/// <summary>緊急同期ボタン</summary>
		private System.Windows.Forms.Button button2;
		/// <summary>ペン 線</summary>
		private System.Windows.Forms.PictureBox pen_line;
		/// <summary>ペン 箱</summary>
		private System.Windows.Forms.PictureBox pen_box;
		/// <summary>ペン 塗り潰し箱</summary>
		private System.Windows.Forms.PictureBox pen_fill_box;
		/// <summary>録音開始ボタン</summary>
		private System.Windows.Forms.Button rec_button;
		/// <summary> ネットワークハートビート用タイマー</summary>
		private System.Windows.Forms.Timer timer1;
		/// <summary>図形選択 塗り弧</summary>
		private System.Windows.Forms.PictureBox pen_fill_arc;
		/// <summary>図形選択 弧</summary>
		private System.Windows.Forms.PictureBox pen_arc;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>環境設定をしたかどうか</summary>
		public bool m_update = false;
		/// <summary>レジストリ</summary>
		public FenvoBex.ResourceControl.Env.RegistryControl m_registry = null;
		/// <summary>テキスト編集</summary>
		public TextInput m_text_input = null;
		/// <summary>サウンドクラス</summary>
		public Sound m_sound = null;
		/// <summary>録音回数</summary>
		public int m_sound_record_count = 0;
		/// <summary>サウンド入力デバイス</summary>
		public DeviceRec m_sound_input_device = null;
		/// <summary>サウンド出力デバイス</summary>
		public DeviceRec m_sound_output_device = null;
		/// <summary>ミキサー</summary>
		public Mixer m_mixer = null;
		/// <summary>ミキサーコントロール</summary>
		public ControlList m_mixer_control = null;
		/// <summary>オリジナルのミキサーコントロール</summary>
		public ControlList m_original_mixer_control = null;

		/// <summary>ビジー FlagOn</summary>
		public bool m_busy = false;

		/// <summary>ファイル転送プログレス</summary>
		public progress m_progress = null;

		/// <summary>会議日時</summary>
		public DateTime m_conference_date = DateTime.MinValue;
		/// <summary>会議ＩＤ</summary>
		public int m_conference_id = 0;

		/// <summary>キャプチャーフラグ FlagOn</summary>
		private bool m_capture_flag = false;

		/// <summary>ペン種別</summary>
		private EnumPenType m_pen = EnumPenType.PEN;
		/// <summary>ペンサイズ</summary>
		private int m_size = 3;
		/// <summary>ペン 開始端取り</summary>
		private int m_start_cap = 2;
		/// <summary>ペン 終了端取り</summary>
		private int m_end_cap = 2;
		/// <summary>ペン描画スタイル</summary>
		private int m_pen_style = 0;
		/// <summary>会議資料番号</summary>
		private int m_subject_number = 0;
		/// <summary>ページ番号</summary>
		private int m_page_number = 0;

		/// <summary>config</summary>
		public AppSettingsReader m_config = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public frmMain() {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			//設定ファイル
			m_config = new AppSettingsReader();
			
			m_sound = new Sound();
			// The recording format Sound.cs's comments count with: 44100 Hz, 16-bit stereo.
			m_sound.SetRecordFormat(2,44100,16);
			// A mixer that fails to open, or cannot report its current control, throws out of the
			// constructor, so the form is never created without working audio control.
			m_mixer = new Mixer();
			if(m_mixer.Open() != 0) {
				throw new Exception(m_mixer.GetLastError());
			}
			// The control active before the program started is kept here so that Dispose can
			// select it again before closing the mixer.
			m_original_mixer_control = m_mixer.GetCurrentControl();
			if(m_original_mixer_control == null) {
				throw new Exception(m_mixer.GetLastError());
			}

			//転送ダイアログ作成
			m_progress = new progress();

			this.comboBox1.Tag = false;
			// The click handlers are called directly with their own controls as sender, so the
			// starting tool (plain pen), colour (red) and size (little) are set together with the
			// matching selection borders. pen_Click reads the sender's Tag, so it must be given
			// one of the tool picture boxes.
			pen_Click(this.pen_normal,null);
			color_Click(this.color_red,null);
			pen_size_little_Click(pen_size_little,null);
			// The page list starts empty and disabled. comboBox2_SelectedIndexChanged enables both
			// combo boxes once at least one document exists.
			this.comboBox1.Items.Clear();
			this.comboBox1.Enabled = false;
			this.m_page_number = 0;

			string mixer_name = "";
			bool flag = false;
			ControlList[] list = null;

			// The mixer name remembered from the last run is read from HKEY_LOCAL_MACHINE and
			// matched by prefix below.
			this.m_registry = new FenvoBex.ResourceControl.Env.RegistryControl();
			mixer_name = this.m_registry.GetRegistry(FenvoBex.ResourceControl.Env.RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE,"Software\\InsideMeeting","MIXER_NAME");
			// A missing value and an empty value both fall back to the prefix "M".
			if(mixer_name == null) {
				mixer_name = "M";
			}
			if(mixer_name.Length <= 0) {
				mixer_name = "M";
			}
			// The first control whose name starts with the prefix wins. For example, with the
			// stored name "Mic", a control list of "Line In", "Microphone" selects "Microphone",
			// and its full name is written back so the next start matches it directly.
			list = this.m_mixer.GetControlList();
			foreach(ControlList control in list) {
				if(control.name.StartsWith(mixer_name)) {
					this.m_mixer_control = control;
					this.m_registry.SetRegistry(FenvoBex.ResourceControl.Env.RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE,"Software\\InsideMeeting","MIXER_NAME",this.m_mixer_control.name);
					flag = true;
					break;
				}
			}
			// When no control matches the prefix, the first control in the list is used and
			// remembered instead.
			if(!flag) {
				this.m_mixer_control = list[0];
				this.m_registry.SetRegistry(FenvoBex.ResourceControl.Env.RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE,"Software\\InsideMeeting","MIXER_NAME",this.m_mixer_control.name);
			}

			//タイトルバーにバージョン情報を追加
			this.Text = this.Text + " v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

			//会議モードOFF
			this.SetConferenceMode(false);

			//Skypeイベントハンドラー
			this.event_ReceiveUserCommand += new EventHandler_ReceiveUserCommand(frmMain_event_ReceiveUserCommand);
			this.event_CancelReceiveData += new EventHandler_CancelReceiveData(frmMain_event_CancelReceiveData);
			this.event_Error += new EventHandler_Error(frmMain_event_Error);
			this.event_Connect += new EventHandler_Connect(frmMain_event_Connect);
			this.event_Disconnect += new EventHandler_Disconnect(frmMain_event_Disconnect);
			this.event_CommandProc += new EventHandler_CommandProc(frmMain_event_CommandProc);
			this.event_SystemConnecting += new EventHandler_SystemConnecting(frmMain_event_SystemConnecting);
			this.event_SystemDisconnect += new EventHandler_SystemDisconnect(frmMain_event_SystemDisconnect);
			this.event_StartReceiveData += new EventHandler_StartReceiveData(frmMain_event_StartReceiveData);
			this.event_ReceiveData += new EventHandler_ReceiveData(frmMain_event_ReceiveData);
			this.event_StopReceiveData += new EventHandler_StopReceiveData(frmMain_event_StopReceiveData);
			this.event_SendDataProgress += new EventHandler_SendDataProgress(frmMain_event_SendDataProgress);
			this.event_CallConnect += new EventHandler_CallConnect(frmMain_event_CallConnect);
			this.event_CallDisconnect += new EventHandler_CallDisconnect(frmMain_event_CallDisconnect);

			//Skype疎通確認開始
			this.Connect();
			// The emergency sync button stays disabled until a disconnect notification or an
			// expired call timer enables it.
			this.button2.Enabled = false;

		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The link is closed first so no further notifications reach handlers that use the
			// sound or mixer objects released below.
			this.Disconnect();
			if(m_progress != null) {
				m_progress.Close();
			}
			// Recording and playback are stopped before the sound object is disposed, so an open
			// WAV file is finished first.
			if(this.m_sound != null) {
				if(this.m_sound.IsRecording()) {
					this.m_sound.RecordStop();
				}
				if(this.m_sound.IsPlaying()) {
					this.m_sound.PlayStop();
				}
				this.m_sound.Dispose();
				this.m_sound = null;
			}
			// The original mixer control is selected again before Close, which returns the system
			// input selection to what it was at start-up.
			if(this.m_mixer != null) {
				if(this.m_original_mixer_control != null) {
					this.m_mixer.SelectControl(m_original_mixer_control);
					this.m_original_mixer_control = null;
				}
				this.m_mixer.Close();
				this.m_mixer = null;
			}
			// Only the designer container depends on the disposing flag; the link, progress
			// dialog, sound and mixer are released on both paths.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
					components = null;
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.m_log = new System.Diagnostics.EventLog();
			this.conferenceControl1 = new FenvoBex.FormControl.ConferenceControl();
			this.white_board = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pen_size_big = new System.Windows.Forms.Label();
			this.pen_size_middle = new System.Windows.Forms.Label();
			this.pen_size_little = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.file_button = new System.Windows.Forms.Button();
			this.pen_select_panel = new System.Windows.Forms.Panel();
			this.pen_fill_arc = new System.Windows.Forms.PictureBox();
			this.pen_arc = new System.Windows.Forms.PictureBox();
			this.pen_fill_box = new System.Windows.Forms.PictureBox();
			this.pen_box = new System.Windows.Forms.PictureBox();
			this.pen_line = new System.Windows.Forms.PictureBox();
			this.finder_pen = new System.Windows.Forms.PictureBox();
			this.pen_stamp = new System.Windows.Forms.PictureBox();
			this.pen_area = new System.Windows.Forms.PictureBox();
			this.pen_eraser = new System.Windows.Forms.PictureBox();
			this.pen_marker = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pen_normal = new System.Windows.Forms.PictureBox();
			this.end_button = new System.Windows.Forms.Button();
			this.color_select_panel = new System.Windows.Forms.Panel();
			this.color_custom = new System.Windows.Forms.Label();
			this.color_pink = new System.Windows.Forms.Label();
			this.color_yellow = new System.Windows.Forms.Label();
			this.color_blue = new System.Windows.Forms.Label();
			this.color_green = new System.Windows.Forms.Label();
			this.color_red = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.status = new System.Windows.Forms.StatusBar();
			this.color_control = new System.Windows.Forms.ColorDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.rec_button = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(components);
			((System.ComponentModel.ISupportInitialize)(this.m_log)).BeginInit();
			this.panel1.SuspendLayout();
			this.pen_select_panel.SuspendLayout();
			this.color_select_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_log
			// 
			this.m_log.SynchronizingObject = this;
			// 
			// conferenceControl1
			// 
			this.conferenceControl1.AllowDrop = true;
			this.conferenceControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.conferenceControl1.AutoScroll = true;
			this.conferenceControl1.BackColor = System.Drawing.Color.LightGray;
			this.conferenceControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.conferenceControl1.Location = new System.Drawing.Point(4, 4);
			this.conferenceControl1.Name = "conferenceControl1";
			this.conferenceControl1.Size = new System.Drawing.Size(720, 572);
			this.conferenceControl1.TabIndex = 41;
			this.conferenceControl1.Visible = false;
			this.conferenceControl1.StyleChanged += new System.EventHandler(this.conferenceControl1_StyleChanged);
			this.conferenceControl1.event_MouseUp += new MouseUp_EventHandler(this.conferenceControl1_event_MouseUp);
			this.conferenceControl1.DragEnter += new System.Windows.Forms.DragEventHandler(this.conferenceControl1_DragEnter);
			this.conferenceControl1.DragDrop += new System.Windows.Forms.DragEventHandler(this.conferenceControl1_DragDrop);
			this.conferenceControl1.event_MouseMove += new MouseMove_EventHandler(this.conferenceControl1_event_MouseMove);
			this.conferenceControl1.DragOver += new System.Windows.Forms.DragEventHandler(this.conferenceControl1_DragOver);
			this.conferenceControl1.event_MouseDown += new MouseDown_EventHandler(this.conferenceControl1_event_MouseDown);
			// 
			// white_board
			// 
			this.white_board.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.white_board.Location = new System.Drawing.Point(732, 380);
			this.white_board.Name = "white_board";
			this.white_board.Size = new System.Drawing.Size(128, 24);
			this.white_board.TabIndex = 26;
			this.white_board.Text = "ホワイトボード";
			this.white_board.Click += new System.EventHandler(this.white_board_Click);
			this.white_board.MouseMove += new System.Windows.Forms.MouseEventHandler(this.white_board_MouseMove);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.pen_size_big);
			this.panel1.Controls.Add(this.pen_size_middle);
			this.panel1.Controls.Add(this.pen_size_little);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Location = new System.Drawing.Point(732, 308);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 64);
			this.panel1.TabIndex = 24;
			// 
			// pen_size_big
			// 
			this.pen_size_big.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pen_size_big.BackColor = System.Drawing.Color.Red;
			this.pen_size_big.Image = ((System.Drawing.Image)(resources.GetObject("pen_size_big.Image")));
			this.pen_size_big.Location = new System.Drawing.Point(88, 32);
			this.pen_size_big.Name = "pen_size_big";
			this.pen_size_big.Size = new System.Drawing.Size(32, 24);
			this.pen_size_big.TabIndex = 10;
			this.pen_size_big.Click += new System.EventHandler(this.pen_size_big_Click);
			this.pen_size_big.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_size_big_MouseMove);
			// 
			// pen_size_middle
			// 
			this.pen_size_middle.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pen_size_middle.BackColor = System.Drawing.Color.Red;
			this.pen_size_middle.Image = ((System.Drawing.Image)(resources.GetObject("pen_size_middle.Image")));
			this.pen_size_middle.Location = new System.Drawing.Point(48, 32);
			this.pen_size_middle.Name = "pen_size_middle";
			this.pen_size_middle.Size = new System.Drawing.Size(32, 24);
			this.pen_size_middle.TabIndex = 9;
			this.pen_size_middle.Click += new System.EventHandler(this.pen_size_middle_Click);
			this.pen_size_middle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_size_middle_MouseMove);
			// 
			// pen_size_little
			// 
			this.pen_size_little.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pen_size_little.BackColor = System.Drawing.Color.Red;
			this.pen_size_little.Image = ((System.Drawing.Image)(resources.GetObject("pen_size_little.Image")));
			this.pen_size_little.Location = new System.Drawing.Point(8, 32);
			this.pen_size_little.Name = "pen_size_little";
			this.pen_size_little.Size = new System.Drawing.Size(32, 24);
			this.pen_size_little.TabIndex = 8;
			this.pen_size_little.Click += new System.EventHandler(this.pen_size_little_Click);
			this.pen_size_little.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_size_little_MouseMove);
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.Location = new System.Drawing.Point(6, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 16);
			this.label3.TabIndex = 7;
			this.label3.Text = "ペン幅";
			// 
			// comboBox1
			// 
			this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(596, 588);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(128, 20);
			this.comboBox1.TabIndex = 23;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			this.comboBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.comboBox1_MouseMove);
			// 
			// file_button
			// 
			this.file_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.file_button.Location = new System.Drawing.Point(732, 412);
			this.file_button.Name = "file_button";
			this.file_button.Size = new System.Drawing.Size(128, 24);
			this.file_button.TabIndex = 22;
			this.file_button.Text = "ファイル選択";
			this.file_button.Click += new System.EventHandler(this.file_button_Click);
			this.file_button.MouseMove += new System.Windows.Forms.MouseEventHandler(this.file_button_MouseMove);
			// 
			// pen_select_panel
			// 
			this.pen_select_panel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pen_select_panel.BackColor = System.Drawing.Color.White;
			this.pen_select_panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pen_select_panel.Controls.Add(this.pen_fill_arc);
			this.pen_select_panel.Controls.Add(this.pen_arc);
			this.pen_select_panel.Controls.Add(this.pen_fill_box);
			this.pen_select_panel.Controls.Add(this.pen_box);
			this.pen_select_panel.Controls.Add(this.pen_line);
			this.pen_select_panel.Controls.Add(this.finder_pen);
			this.pen_select_panel.Controls.Add(this.pen_stamp);
			this.pen_select_panel.Controls.Add(this.pen_area);
			this.pen_select_panel.Controls.Add(this.pen_eraser);
			this.pen_select_panel.Controls.Add(this.pen_marker);
			this.pen_select_panel.Controls.Add(this.label1);
			this.pen_select_panel.Controls.Add(this.pen_normal);
			this.pen_select_panel.Location = new System.Drawing.Point(732, 4);
			this.pen_select_panel.Name = "pen_select_panel";
			this.pen_select_panel.Size = new System.Drawing.Size(128, 192);
			this.pen_select_panel.TabIndex = 21;
			// 
			// pen_fill_arc
			// 
			this.pen_fill_arc.Image = ((System.Drawing.Image)(resources.GetObject("pen_fill_arc.Image")));
			this.pen_fill_arc.Location = new System.Drawing.Point(48, 152);
			this.pen_fill_arc.Name = "pen_fill_arc";
			this.pen_fill_arc.Size = new System.Drawing.Size(32, 32);
			this.pen_fill_arc.TabIndex = 11;
			this.pen_fill_arc.TabStop = false;
			this.pen_fill_arc.Tag = "9";
			this.pen_fill_arc.Click += new System.EventHandler(this.pen_Click);
			this.pen_fill_arc.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_fill_arc_MouseMove);
			// 
			// pen_arc
			// 
			this.pen_arc.Image = ((System.Drawing.Image)(resources.GetObject("pen_arc.Image")));
			this.pen_arc.Location = new System.Drawing.Point(8, 152);
			this.pen_arc.Name = "pen_arc";
			this.pen_arc.Size = new System.Drawing.Size(32, 32);
			this.pen_arc.TabIndex = 10;
			this.pen_arc.TabStop = false;
			this.pen_arc.Tag = "8";
			this.pen_arc.Click += new System.EventHandler(this.pen_Click);
			this.pen_arc.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_arc_MouseMove);
			// 
			// pen_fill_box
			// 
			this.pen_fill_box.Image = ((System.Drawing.Image)(resources.GetObject("pen_fill_box.Image")));
			this.pen_fill_box.Location = new System.Drawing.Point(88, 112);
			this.pen_fill_box.Name = "pen_fill_box";
			this.pen_fill_box.Size = new System.Drawing.Size(32, 32);
			this.pen_fill_box.TabIndex = 9;
			this.pen_fill_box.TabStop = false;
			this.pen_fill_box.Tag = "7";
			this.pen_fill_box.Click += new System.EventHandler(this.pen_Click);
			this.pen_fill_box.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_fill_box_MouseMove);
			// 
			// pen_box
			// 
			this.pen_box.Image = ((System.Drawing.Image)(resources.GetObject("pen_box.Image")));
			this.pen_box.Location = new System.Drawing.Point(48, 112);
			this.pen_box.Name = "pen_box";
			this.pen_box.Size = new System.Drawing.Size(32, 32);
			this.pen_box.TabIndex = 8;
			this.pen_box.TabStop = false;
			this.pen_box.Tag = "6";
			this.pen_box.Click += new System.EventHandler(this.pen_Click);
			this.pen_box.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_box_MouseMove);
			// 
			// pen_line
			// 
			this.pen_line.Image = ((System.Drawing.Image)(resources.GetObject("pen_line.Image")));
			this.pen_line.Location = new System.Drawing.Point(8, 112);
			this.pen_line.Name = "pen_line";
			this.pen_line.Size = new System.Drawing.Size(32, 32);
			this.pen_line.TabIndex = 7;
			this.pen_line.TabStop = false;
			this.pen_line.Tag = "5";
			this.pen_line.Click += new System.EventHandler(this.pen_Click);
			this.pen_line.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_line_MouseMove);
			// 
			// finder_pen
			// 
			this.finder_pen.Image = ((System.Drawing.Image)(resources.GetObject("finder_pen.Image")));
			this.finder_pen.Location = new System.Drawing.Point(88, 72);
			this.finder_pen.Name = "finder_pen";
			this.finder_pen.Size = new System.Drawing.Size(32, 32);
			this.finder_pen.TabIndex = 6;
			this.finder_pen.TabStop = false;
			this.finder_pen.Tag = "99";
			this.finder_pen.MouseMove += new System.Windows.Forms.MouseEventHandler(this.finder_pen_MouseMove);
			this.finder_pen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.finder_pen_MouseDown);
			// 
			// pen_stamp
			// 
			this.pen_stamp.Image = ((System.Drawing.Image)(resources.GetObject("pen_stamp.Image")));
			this.pen_stamp.Location = new System.Drawing.Point(48, 72);
			this.pen_stamp.Name = "pen_stamp";
			this.pen_stamp.Size = new System.Drawing.Size(32, 32);
			this.pen_stamp.TabIndex = 5;
			this.pen_stamp.TabStop = false;
			this.pen_stamp.Tag = "4";
			this.pen_stamp.Click += new System.EventHandler(this.pen_Click);
			this.pen_stamp.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_stamp_MouseMove);
			// 
			// pen_area
			// 
			this.pen_area.Image = ((System.Drawing.Image)(resources.GetObject("pen_area.Image")));
			this.pen_area.Location = new System.Drawing.Point(8, 72);
			this.pen_area.Name = "pen_area";
			this.pen_area.Size = new System.Drawing.Size(32, 32);
			this.pen_area.TabIndex = 4;
			this.pen_area.TabStop = false;
			this.pen_area.Tag = "3";
			this.pen_area.Click += new System.EventHandler(this.pen_Click);
			this.pen_area.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_area_MouseMove);
			// 
			// pen_eraser
			// 
			this.pen_eraser.Image = ((System.Drawing.Image)(resources.GetObject("pen_eraser.Image")));
			this.pen_eraser.Location = new System.Drawing.Point(88, 32);
			this.pen_eraser.Name = "pen_eraser";
			this.pen_eraser.Size = new System.Drawing.Size(32, 32);
			this.pen_eraser.TabIndex = 3;
			this.pen_eraser.TabStop = false;
			this.pen_eraser.Tag = "2";
			this.pen_eraser.Click += new System.EventHandler(this.pen_Click);
			this.pen_eraser.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_eraser_MouseMove);
			// 
			// pen_marker
			// 
			this.pen_marker.Image = ((System.Drawing.Image)(resources.GetObject("pen_marker.Image")));
			this.pen_marker.Location = new System.Drawing.Point(48, 32);
			this.pen_marker.Name = "pen_marker";
			this.pen_marker.Size = new System.Drawing.Size(32, 32);
			this.pen_marker.TabIndex = 2;
			this.pen_marker.TabStop = false;
			this.pen_marker.Tag = "1";
			this.pen_marker.Click += new System.EventHandler(this.pen_Click);
			this.pen_marker.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_marker_MouseMove);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "ペン種別";
			// 
			// pen_normal
			// 
			this.pen_normal.Image = ((System.Drawing.Image)(resources.GetObject("pen_normal.Image")));
			this.pen_normal.Location = new System.Drawing.Point(8, 32);
			this.pen_normal.Name = "pen_normal";
			this.pen_normal.Size = new System.Drawing.Size(32, 32);
			this.pen_normal.TabIndex = 0;
			this.pen_normal.TabStop = false;
			this.pen_normal.Tag = "0";
			this.pen_normal.Click += new System.EventHandler(this.pen_Click);
			this.pen_normal.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pen_normal_MouseMove);
			// 
			// end_button
			// 
			this.end_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.end_button.Location = new System.Drawing.Point(732, 584);
			this.end_button.Name = "end_button";
			this.end_button.Size = new System.Drawing.Size(128, 24);
			this.end_button.TabIndex = 20;
			this.end_button.TabStop = false;
			this.end_button.Text = "終　　了";
			this.end_button.Click += new System.EventHandler(this.end_button_Click);
			this.end_button.MouseMove += new System.Windows.Forms.MouseEventHandler(this.end_button_MouseMove);
			// 
			// color_select_panel
			// 
			this.color_select_panel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.color_select_panel.BackColor = System.Drawing.SystemColors.Menu;
			this.color_select_panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.color_select_panel.Controls.Add(this.color_custom);
			this.color_select_panel.Controls.Add(this.color_pink);
			this.color_select_panel.Controls.Add(this.color_yellow);
			this.color_select_panel.Controls.Add(this.color_blue);
			this.color_select_panel.Controls.Add(this.color_green);
			this.color_select_panel.Controls.Add(this.color_red);
			this.color_select_panel.Controls.Add(this.label6);
			this.color_select_panel.Location = new System.Drawing.Point(732, 204);
			this.color_select_panel.Name = "color_select_panel";
			this.color_select_panel.Size = new System.Drawing.Size(128, 96);
			this.color_select_panel.TabIndex = 19;
			// 
			// color_custom
			// 
			this.color_custom.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_custom.BackColor = System.Drawing.Color.White;
			this.color_custom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_custom.Location = new System.Drawing.Point(56, 8);
			this.color_custom.Name = "color_custom";
			this.color_custom.Size = new System.Drawing.Size(64, 16);
			this.color_custom.TabIndex = 9;
			this.color_custom.Text = "現在　色";
			this.color_custom.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.color_custom.Click += new System.EventHandler(this.color_custom_Click);
			this.color_custom.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_custom_MouseMove);
			// 
			// color_pink
			// 
			this.color_pink.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_pink.BackColor = System.Drawing.Color.Magenta;
			this.color_pink.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_pink.Location = new System.Drawing.Point(48, 64);
			this.color_pink.Name = "color_pink";
			this.color_pink.Size = new System.Drawing.Size(32, 24);
			this.color_pink.TabIndex = 8;
			this.color_pink.Click += new System.EventHandler(this.color_Click);
			this.color_pink.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_pink_MouseMove);
			// 
			// color_yellow
			// 
			this.color_yellow.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_yellow.BackColor = System.Drawing.Color.Yellow;
			this.color_yellow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_yellow.Location = new System.Drawing.Point(8, 64);
			this.color_yellow.Name = "color_yellow";
			this.color_yellow.Size = new System.Drawing.Size(32, 24);
			this.color_yellow.TabIndex = 7;
			this.color_yellow.Click += new System.EventHandler(this.color_Click);
			this.color_yellow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_yellow_MouseMove);
			// 
			// color_blue
			// 
			this.color_blue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_blue.BackColor = System.Drawing.Color.Blue;
			this.color_blue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_blue.Location = new System.Drawing.Point(88, 32);
			this.color_blue.Name = "color_blue";
			this.color_blue.Size = new System.Drawing.Size(32, 24);
			this.color_blue.TabIndex = 6;
			this.color_blue.Click += new System.EventHandler(this.color_Click);
			this.color_blue.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_blue_MouseMove);
			// 
			// color_green
			// 
			this.color_green.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_green.BackColor = System.Drawing.Color.Lime;
			this.color_green.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_green.Location = new System.Drawing.Point(48, 32);
			this.color_green.Name = "color_green";
			this.color_green.Size = new System.Drawing.Size(32, 24);
			this.color_green.TabIndex = 5;
			this.color_green.Click += new System.EventHandler(this.color_Click);
			this.color_green.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_green_MouseMove);
			// 
			// color_red
			// 
			this.color_red.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.color_red.BackColor = System.Drawing.Color.Red;
			this.color_red.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.color_red.Location = new System.Drawing.Point(8, 32);
			this.color_red.Name = "color_red";
			this.color_red.Size = new System.Drawing.Size(32, 24);
			this.color_red.TabIndex = 4;
			this.color_red.Click += new System.EventHandler(this.color_Click);
			this.color_red.MouseMove += new System.Windows.Forms.MouseEventHandler(this.color_red_MouseMove);
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label6.Location = new System.Drawing.Point(4, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(44, 16);
			this.label6.TabIndex = 6;
			this.label6.Text = "色選択";
			// 
			// status
			// 
			this.status.Location = new System.Drawing.Point(0, 614);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(864, 24);
			this.status.TabIndex = 16;
			this.status.MouseMove += new System.Windows.Forms.MouseEventHandler(this.status_MouseMove);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(560, 588);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 16);
			this.label2.TabIndex = 36;
			this.label2.Text = "ページ";
			// 
			// comboBox2
			// 
			this.comboBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Location = new System.Drawing.Point(64, 588);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(484, 20);
			this.comboBox2.TabIndex = 37;
			this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.Location = new System.Drawing.Point(8, 588);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 16);
			this.label4.TabIndex = 38;
			this.label4.Text = "会議資料";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(732, 520);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(128, 24);
			this.button1.TabIndex = 39;
			this.button1.Text = "環境設定";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.ForeColor = System.Drawing.Color.Red;
			this.button2.Location = new System.Drawing.Point(732, 552);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(128, 24);
			this.button2.TabIndex = 40;
			this.button2.Text = "緊急同期";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// rec_button
			// 
			this.rec_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.rec_button.Location = new System.Drawing.Point(732, 444);
			this.rec_button.Name = "rec_button";
			this.rec_button.Size = new System.Drawing.Size(128, 24);
			this.rec_button.TabIndex = 43;
			this.rec_button.Text = "録音開始";
			this.rec_button.Click += new System.EventHandler(this.rec_button_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 5000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(864, 638);
			this.Controls.Add(this.rec_button);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.white_board);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.file_button);
			this.Controls.Add(this.pen_select_panel);
			this.Controls.Add(this.end_button);
			this.Controls.Add(this.color_select_panel);
			this.Controls.Add(this.status);
			this.Controls.Add(this.conferenceControl1);
			this.Controls.Add(this.label4);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(676, 620);
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "InsideMeeting for Skype ( Free )";
			((System.ComponentModel.ISupportInitialize)(this.m_log)).EndInit();
			this.panel1.ResumeLayout(false);
			this.pen_select_panel.ResumeLayout(false);
			this.color_select_panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>カスタムコマンド受信時のイベントハンドラ</summary>
		public void frmMain_event_ReceiveUserCommand(string data) {
			// Handles custom commands from the peer. The first field picks the action and the rest
			// are its arguments. Any exception, such as a missing field or a non-numeric value, is
			// shown in the status bar and logged, and the command is dropped.
			string[] command_op = null;
			try {
				this.WriteLog(2,"カスタムコマンド受信 -> " + data,null);
				// Splitting on both space and colon means no argument can itself contain either
				// character. For example, "<page keyword>:2" gives two fields and the page index
				// 2.
				command_op = data.Split(new char[] { ' ',':' });
				if(command_op != null) {
					switch(command_op[0]) {
						// Page numbers arrive as zero-based combo box indexes, the same value
						// comboBox1_SelectedIndexChanged sends.
						case Skype.Skype_WordPageChange: {
							if(command_op.Length > 1) {
								this.ChangePage(Convert.ToInt32(command_op[1]));
							}
							break;
						}
						// The whiteboard command has no arguments; the receiver copies its own
						// whiteboard template rather than receiving the image.
						case Skype.Skype_WordWhiteboardChange: {
							this.ChangeWhiteboard();
							break;
						}
						// The document index refers to the position in comboBox2, so both sides
						// must have added their documents in the same order.
						case Skype.Skype_WordSubjectChange: {
							if(command_op.Length > 1) {
								this.ChangeSubject(Convert.ToInt32(command_op[1]));
							}
							break;
						}
						// The text payload is Base64, whose alphabet has no space or colon, so it
						// survives the split above as one field.
						case Skype.Skype_WordDrawTEXT: {
							this.DrawConferenceText(command_op[1]);
							break;
						}
						case Skype.Skype_WordDrawPen: {
							// The field order must match PenPacketSender: type, size, ARGB colour,
							// blend, index (sent as 0), start x, start y, stop x, stop y, style,
							// start cap, end cap. A shorter packet throws and is only logged by
							// the catch below.
							this.DrawPen(Convert.ToInt32(command_op[1]),Convert.ToInt32(command_op[2]),Convert.ToInt32(command_op[3]),Convert.ToInt32(command_op[4]),Convert.ToInt32(command_op[5]),Convert.ToInt32(command_op[6]),Convert.ToInt32(command_op[7]),Convert.ToInt32(command_op[8]),Convert.ToInt32(command_op[9]),Convert.ToInt32(command_op[10]),Convert.ToInt32(command_op[11]),Convert.ToInt32(command_op[12]));
							break;
						}
					}
				}
			} 
			catch(Exception exce) {
				this.status.Text = exce.Message;
				this.WriteLog(1,"frmMain_event_ReceiveUserCommand():" + exce.Message,null);
			}
		}
		/// <summary>通話確立通知</summary>
		public void frmMain_event_CallConnect(string number) {
			// Answering or placing a call starts the call timer; a DURATION notification restarts
			// it, so the timer only fires when about 5 seconds pass without one.
			this.WriteLog(2,"通話開始 -> " + number,null);
			timer1.Enabled = true;
			button2.Enabled = false;
		}
		/// <summary>通話切断通知</summary>
		public void frmMain_event_CallDisconnect(string number) {
			// Hanging up stops the timer and ends any recording, putting the record button back to
			// its idle label and colour.
			timer1.Stop();
			if(m_sound.IsRecording()) {
				m_sound.RecordStop();
				rec_button.ForeColor = System.Drawing.Color.Black;
				rec_button.Text = "録音開始";
			}
		}
		/// <summary>ファイル送信中通知</summary>
		public bool frmMain_event_SendDataProgress() {
			return true;
		}
		/// <summary>ファイル着信開始通知</summary>
		public bool frmMain_event_StartReceiveData(ref string file_name) {
			// Incoming files are refused while the canvas holds mouse capture, that is, while the
			// local user is in the middle of a stroke.
			if(this.conferenceControl1.pictureBox1.Capture) {
				return false;
			}
			// A busy form refuses the file; otherwise busy is set here and stays set (with the
			// form disabled) until the cancel or completion handler clears it.
			if(this.CheckBusy()) {
				this.WriteLog(2,"ファイル受信拒否 -> " + file_name,null);
				return false;
			}
			else {
				this.SetBusy(true);
			}
			string receive_name = null;
			// Only the last path component of the sender's name is kept, so directory parts cannot
			// move the file out of the conference folder. For example, "..\\x\\a.png" becomes
			// "a.png".
			if(file_name != null && file_name.IndexOfAny(Path.GetInvalidPathChars()) < 0) {
				receive_name = Path.GetFileName(file_name);
			}
			// Names that are empty, "." or "..", or contain invalid file name characters are
			// refused, and busy is released here because no completion handler will follow.
			if(string.IsNullOrEmpty(receive_name) || receive_name == "." || receive_name == ".." || receive_name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
				this.WriteLog(2,"ファイル受信拒否 -> " + file_name,null);
				SetBusy(false);
				return false;
			}
			this.WriteLog(2,"ファイル受信許可 -> " + file_name,null);
			// The progress dialog opened here is closed by the cancel or completion handler.
			this.m_progress.Start(this);
			// The ref parameter is rewritten so the base class stores the incoming file directly
			// in the current conference folder under the cleaned name.
			file_name = this.GetCurrentConferenceDir() + receive_name;
			return true;
		}
		/// <summary>ファイル送信中断通知</summary>
		public bool frmMain_event_CancelReceiveData() {
			// A cancelled transfer closes the progress dialog and releases the busy state set when
			// the transfer was accepted.
			this.WriteLog(2,"ファイル受信中止",null);
			this.m_progress.Stop();
			SetBusy(false);
			return true;
		}
		/// <summary>ファイル受信通知</summary>
		public bool frmMain_event_ReceiveData(byte[] data) {
			return true;
		}
		/// <summary>ファイル着信完了通知</summary>
		public bool frmMain_event_StopReceiveData(string file_name) {
			try {
				// Busy is cleared before SetConferenceDocument so that the comboBox2 selection
				// change it causes is handled as a normal change rather than reverted.
				this.WriteLog(2,"ファイル受信完了 -> " + file_name,null);
				this.m_progress.Stop();
				SetBusy(false);
				comboBox2.SuspendLayout();
				// The received file is added as a document without the picture extension check
				// that local files pass through. Layout is suspended around the list update.
				SetConferenceDocument(file_name);
				comboBox2.ResumeLayout();
			} 
			catch(Exception exce) {
				this.status.Text = exce.Message;
				this.WriteLog(1,"frmMain_event_StopReceiveData():" + exce.Message,null);
				return false;
			}
			return true;
		}
		/// <summary>切断通知</summary>
		public void frmMain_event_SystemDisconnect() {
			this.WriteLog(2,"会議終了",null);
			// Recording stops before SaveOut so the WAV file is closed while the conference folder
			// is still current.
			if(m_sound.IsRecording()) {
				m_sound.RecordStop();
				rec_button.ForeColor = System.Drawing.Color.Black;
				rec_button.Text = "録音開始";
			}
			// SaveOut must run before SetConferenceMode(false), because that call clears the
			// document and page lists SaveOut walks through.
			SaveOut();
			SetConferenceMode(false);
		}
		/// <summary>接続通知</summary>
		public void frmMain_event_SystemConnecting() {
			// Conference mode ON takes a new timestamp, so every connection gets a fresh work
			// folder.
			this.WriteLog(2,"会議開始",null);
			SetConferenceMode(true);
		}

		/// <summary>cmd msg</summary>
		public bool frmMain_event_CommandProc(string command) {
			string[] split = null;
			DeviceRec[] list = null;
			int i =0;
			string description = "";

			// Notifications are split on single spaces and dispatched on their second word. Every
			// path returns false.
			split = command.Split(new char[] { ' ' });
			switch(split[1]) {
					//CALL 00000000 DURATION 0
				case Skype.Skype_WordCALL: {
					// Only the DURATION form of a CALL notification restarts the call timer.
					// Stopping first resets its 5000 ms countdown before it is enabled again.
					if(split[3] == Skype.Skype_WordDURATION) {
						timer1.Stop();
						timer1.Enabled = true;
					}
					break;
				}
				case "AUDIO_IN": {
					list = m_sound.GetRecordingDevice();
					// Device descriptions may contain spaces, so every word from the third onward
					// is rejoined with single spaces and trimmed. For example, the words "USB",
					// "Audio", "Device" give "USB Audio Device", which is then compared exactly
					// with each recording device's description.
					if(split.Length > 2) {
						description = "";
						for(i = 2;i < split.Length;i++) {
							description += split[i];
							description += " ";
						}
						description = description.Trim();
						// When no device description matches, the previously chosen input device
						// is kept unchanged.
						foreach(DeviceRec device in list) {
							if(device.description == description) {
								m_sound_input_device = device;
								break;
							}
						}
					}
					else {
						//デバイス未指定
						m_sound_input_device = list[0];
					}
					break;
				}
				// Same matching as AUDIO_IN, applied to the playback device list and
				// m_sound_output_device.
				case "AUDIO_OUT": {
					list = m_sound.GetPlayingDevice();
					if(split.Length > 2) {
						description = "";
						for(i = 2;i < split.Length;i++) {
							description += split[i];
							description += " ";
						}
						description = description.Trim();
						foreach(DeviceRec device in list) {
							if(device.description == description) {
								m_sound_output_device = device;
								break;
							}
						}
					}
					else {
						//デバイス未指定
						m_sound_output_device = list[0];
					}
					break;
				}
				default: {
					break;
				}
			}
			return false;
		}

		/// <summary>skype接続通知</summary>
		public void frmMain_event_Connect() {
			// Once connected, the current audio devices are requested; the replies arrive through
			// frmMain_event_CommandProc as AUDIO_IN and AUDIO_OUT.
			SkypeSendCommand("GET AUDIO_IN");
			SkypeSendCommand("GET AUDIO_OUT");
			GetCurrentID();
		}
		/// <summary>skype切断通知</summary>
		public void frmMain_event_Disconnect() {
			// When the link drops, the call timer stops and the emergency sync button becomes the
			// way to reconnect.
			timer1.Enabled = false;
			button2.Enabled = true;
		}
		/// <summary>エラー通知</summary>
		public void frmMain_event_Error(string error) {
			string[] errors = null;

			// Every error is logged at the error level and shown in the status bar before the code
			// is examined.
			this.WriteLog(1,"frmMain_event_Error():" + error,null);
			this.status.Text = error;
			errors = error.Split(new char[] { ' ' });
			if(errors.Length > 3) {
				if(errors[1] == Skype.Skype_WordERROR) {
					// Error code 541 is left alone. Every other ERROR notification with more than
					// three words hangs up, clears the member list, disconnects and reconnects in
					// that order (the hang-up needs the members).
					if(errors[2] != "541") {
						if(SkypeDisconnectCall() == false) {
							this.status.Text = GetLastError();
						}
						this.ClearMemberList();
						if(SkypeDisconnect() == false) {
							this.status.Text = GetLastError();
						}
						if(SkypeConnect() == false) {
							this.status.Text = GetLastError();
						}
					}
				}
			}
		}
		/// <summary>終了通知</summary>
		private void end_button_Click(object sender, System.EventArgs e) {
			// SaveOut runs first, while the document list and memos are still in place. Then the
			// call is dropped, the link closed and the application ended.
			this.WriteLog(2,"プログラム終了",null);
			SaveOut();
			this.SkypeDisconnectCall();
			this.Disconnect();
			this.Close();
			Application.Exit();
		}

		/// <summary>システムコールバック</summary>
		protected override void WndProc(ref Message m) {
			// While the finder tool holds mouse capture, mouse messages for the whole screen come
			// to this form. Moves highlight the window under the cursor and the button-up captures
			// it.
			switch(m.Msg) {
				case Capsule.WM_LBUTTONUP: {
					CaptureScreen();
					Capsule.Platform_Win32.ReleaseCapture();
					break;
				}
				case Capsule.WM_MOUSEMOVE: {
					HandleMouseMovements();
					break;
				}
			}
			// Every message, including the two handled above, still goes to the base procedure.
			base.WndProc(ref m);
		}

		/// <summary>ログを出力する</summary>
		public void WriteLog(int id,string message,byte[] data) {
			short category;
			
			try {
				// The config key "log.flag" at 0 turns all logging off. A missing key makes
				// GetValue throw, which the catch below turns into a status bar message.
				if((int)this.m_config.GetValue("log.flag",typeof(int)) == 0) {
					return;
				}
				// The event source is set to the window title on each call. That title carries the
				// version appended in the constructor.
				lock(this.m_log) {
					this.m_log.Source = Text;
					category = 0;
					// id 2 is information gated by "log.mode2" and id 4 is a warning gated by
					// "log.mode4"; id 1, id 3 and any other id are written as errors gated by
					// "log.mode1". The category is always 0.
					switch(id) {
						//イベント - ペン操作ログ
						case 2: {
							if((int)this.m_config.GetValue("log.mode2",typeof(int)) == 0) {
								return;
							}
							this.m_log.WriteEntry(message,EventLogEntryType.Information,id,category,data);
							break;
						}
						//警告
						case 4: {
							if((int)this.m_config.GetValue("log.mode4",typeof(int)) == 0) {
								return;
							}
							this.m_log.WriteEntry(message,EventLogEntryType.Warning,id,category,data);
							break;
						}
						//エラー
						case 3:
						default: {
							if((int)this.m_config.GetValue("log.mode1",typeof(int)) == 0) {
								return;
							}
							this.m_log.WriteEntry(message,EventLogEntryType.Error,id,category,data);
							break;
						}
					}
				}
			}
			catch(Exception exce) {
				this.status.Text = exce.Message;
			}
		}
		/// <summary>作業フォルダを返す</summary>
		public string GetCurrentConferenceDir() {
			// Builds the current conference folder as the start-up folder, then "work", then
			// m_conference_date formatted as yyyy-MM-dd-HH-mm-ss, with a trailing separator so
			// callers append file names directly.
			string current = "";

			current = System.Windows.Forms.Application.StartupPath;
			current += "\\";
			current += WORD_WORK;
			current += "\\";
			current += m_conference_date.ToString("yyyy-MM-dd-HH-mm-ss");
			current += "\\";
			// The path also reaches GDI+ (Image.Save, new Bitmap), which takes no '\\' off Windows.
			return current.Replace('\\',Path.DirectorySeparatorChar);
		}
		/// <summary>手書きメモフォルダを返す</summary>
		public string GetCurrentMemoDir() {
			// Same folder as GetCurrentConferenceDir with a "memo" subfolder, where per-page
			// handwriting JPEGs are kept.
			string current = "";

			current = System.Windows.Forms.Application.StartupPath;
			current += "\\";
			current += WORD_WORK;
			current += "\\";
			current += m_conference_date.ToString("yyyy-MM-dd-HH-mm-ss");
			current += "\\";
			current += WORD_MEMO;
			current += "\\";
			return current.Replace('\\',Path.DirectorySeparatorChar);
		}

		/// <summary>拡張子をチェックして画像ならTrue</summary>
		private bool CheckPicture(string name) {
			FileInfo file;

			// The extension test is exact and case-sensitive. Only all-lower or all-upper forms of
			// bmp, jpg, gif, tif, tiff and png pass, so "a.Jpg" and "a.jpeg" are rejected.
			file = new System.IO.FileInfo(name);
			if(file.Extension == ".BMP") {
				return true;
			}
			if(file.Extension == ".bmp") {
				return true;
			}
			if(file.Extension == ".JPG") {
				return true;
			}
			if(file.Extension == ".jpg") {
				return true;
			}
			if(file.Extension == ".GIF") {
				return true;
			}
			if(file.Extension == ".gif") {
				return true;
			}
			if(file.Extension == ".TIF") {
				return true;
			}
			if(file.Extension == ".tif") {
				return true;
			}
			if(file.Extension == ".TIFF") {
				return true;
			}
			if(file.Extension == ".tiff") {
				return true;
			}
			if(file.Extension == ".PNG") {
				return true;
			}
			if(file.Extension == ".png") {
				return true;
			}
			return false;
		}
		/// <summary>作業フォルダの作成</summary>
		private void SetupDirectories() {
			DirectoryInfo dir;
            
			try {
				// The work root, the conference folder and its memo folder are created in that
				// order. A failure is logged and shown but not rethrown, so the conference mode
				// switch continues.
				dir = new System.IO.DirectoryInfo(System.Windows.Forms.Application.StartupPath + "\\" + WORD_WORK);
				if(!dir.Exists) {
					dir.Create();
				}
				dir = new System.IO.DirectoryInfo(this.GetCurrentConferenceDir());
				if(!dir.Exists) {
					dir.Create();
				}
				dir = new System.IO.DirectoryInfo(this.GetCurrentMemoDir());
				if(!dir.Exists) {
					dir.Create();
				}
			}
			catch(Exception exce) {
				WriteLog(1,"SetupDirectorys():" + exce.Message,null);
				this.status.Text = "SetupDirectorys():" + exce.Message;
				MessageBox.Show("SetupDirectorys():" + exce.Message);
			}
		}

		/// <summary>マウスクリック</summary>
		private void finder_pen_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// Pressing the finder starts a window pick. The canvas cursor is saved so
			// CaptureScreen can restore it.
			this.WriteLog(2,"画面キャプチャー開始",null);
			this.m_stock_cursor = this.conferenceControl1.Cursor;
			Cursor.Current = ResourceManager.LoadCursor(CursorName_finder);
			this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_finder);
			// Capturing the mouse on the form routes moves and the button-up to WndProc even when
			// the pointer is over another program.
			Capsule.Platform_Win32.SetCapture(this.Handle);	
			this.m_capture_flag = true;
			// The form goes behind other windows so the window to be picked is visible.
			this.SendToBack();		
		}

		/// <summary>画面のキャプチャー</summary>
		private void CaptureScreen() {
			// A button-up with no window pick in progress (a click on the form) leaves the cursor.
			if(this.m_capture_flag == false) {
				return;
			}
			// Capture is released and the cursors restored before the target window is handled.
			this.WriteLog(2,"画面キャプチャー実行",null);
			Capsule.Platform_Win32.ReleaseCapture();
			this.conferenceControl1.Cursor = this.m_stock_cursor;
			Cursor.Current = Cursors.Arrow;
			// Releasing over the finder picture box itself cancels the pick without capturing
			// anything.
			if((m_hPreviousWindow != IntPtr.Zero) && m_hPreviousWindow != this.finder_pen.Handle) {
				Capsule.Platform_Win32.SetForegroundWindow(m_hPreviousWindow);
				WindowHighlighter.Refresh(m_hPreviousWindow);
				try {
					string file_name;
					int hwnd;
			
					file_name = "";
					hwnd = (int)this.m_hPreviousWindow;
					// The capture is named after the current document count, so the new file
					// carries the index it will have in comboBox2. For example, with three
					// documents it becomes "0003_画面キャプチャー.jpg".
					file_name = String.Format(this.GetCurrentConferenceDir() + "{0:d4}_画面キャプチャー.jpg",this.comboBox2.Items.Count);
					System.Drawing.Image img;
					img = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(hwnd);
					// The form is brought back only after the target window's bitmap has been
					// taken.
					this.Activate();
					img.Save(file_name);
					img.Dispose();
					img = null;
					// SetConference sends the capture to the peer and adds it as a document only
					// if the send succeeds.
					SetConference(file_name);
				}
				catch(Exception exce) {
					WriteLog(1,"CaptureScreen():" + exce.Message,null);
					this.status.Text = "CaptureScreen():" + exce.Message;
					MessageBox.Show("CaptureScreen():" + exce.Message);
				}
			}
			// The highlight drawn by HandleMouseMovements is removed from the last window, and the
			// pick state is reset for the next use.
			if(m_hPreviousWindow != IntPtr.Zero) {
				WindowHighlighter.Refresh(m_hPreviousWindow);		
			}
			this.m_hPreviousWindow = IntPtr.Zero;
			this.m_capture_flag = false;
			this.Activate();
		}

		/// <summary>領域キャプチャー</summary>
		private void HandleMouseMovements() {
			// Mouse moves do nothing unless a window pick started in finder_pen_MouseDown is in
			// progress.
			if(this.m_capture_flag == false) {
				return;
			}
			try {
				IntPtr hwnd;
				// The window under the cursor is found from the screen position. The previous
				// highlight is removed only when the cursor has moved to a different window.
				hwnd = Capsule.Platform_Win32.WindowFromPoint(System.Windows.Forms.Cursor.Position);
				if((m_hPreviousWindow != IntPtr.Zero) && (m_hPreviousWindow != hwnd)) {
					WindowHighlighter.Refresh(m_hPreviousWindow);
				}
				// m_hPreviousWindow always holds the last highlighted window, which CaptureScreen
				// captures on release.
				if(hwnd != IntPtr.Zero) {
					this.m_hPreviousWindow = hwnd;
					WindowHighlighter.Highlight(hwnd);
				}
			} 
			catch(Exception exce) {
				this.status.Text = exce.Message;
				this.WriteLog(1,"HandleMouseMovements():" + exce.Message,null);
			}
		}

		/// <summary>ペン描画</summary>
		public void DrawPen(int pen_type,
							int pen_size,
							int pen_color,
							int blend_value,
							int index,
							int start_x,
							int start_y,
							int stop_x,
							int stop_y,
							int pen_style,
							int start_cap,
							int end_cap) {
			try {
				// Replays a stroke received from the peer. Only the listed drawable types are
				// drawn, and any other type number is ignored. The colour is rebuilt from its ARGB
				// integer, the inverse of Color.ToArgb on the sending side.
				switch(pen_type) {
					case (int)EnumPenType.PEN:
					case (int)EnumPenType.MARKER:
					case (int)EnumPenType.TEMP_MARKER:
					case (int)EnumPenType.ERASER:
					case (int)EnumPenType.AREA_ERASE:
					case (int)EnumPenType.LINE:
					case (int)EnumPenType.BOX:
					case (int)EnumPenType.FILL_BOX:
					case (int)EnumPenType.ARC:
					case (int)EnumPenType.FILL_ARC: {
						conferenceControl1.DrawConferencePen((EnumPenType)pen_type,pen_size,System.Drawing.Color.FromArgb(pen_color),blend_value,new System.Drawing.Point(start_x,start_y),new System.Drawing.Point(stop_x,stop_y),null,null,pen_style,start_cap,end_cap);
						break;
					}
				}
			}
			catch(Exception exce) {
				this.WriteLog(1,"DrawPen():" + exce.Message,null);
				this.status.Text = "DrawPen():" + exce.Message;
			}
		}

		/// <summary>ホワイトボードに変更</summary>
		public void ChangeWhiteboard() {
			FileInfo save_info;

			// A whiteboard request from the peer is ignored while busy. Otherwise the local
			// template is added without sending anything back.
			if(CheckBusy()) {
				return;
			}
			try {
				this.WriteLog(2,"ホワイトボード変更",null);
				SetBusy(true);
				// The template next to the executable is copied into the conference folder under
				// an index prefix. For example, with two documents the copy is
				// "0002_ホワイトボード.tiff".
				save_info = new System.IO.FileInfo(System.Windows.Forms.Application.StartupPath + "\\" + WORD_WHITE_BOARD);
				save_info = save_info.CopyTo(String.Format(this.GetCurrentConferenceDir() + "{0:d4}_" + save_info.Name,this.comboBox2.Items.Count),true);
				// Busy is still set here. The comboBox2 handler then restores m_subject_number,
				// which SetConferenceDocument has already set to the new index, so the selection
				// stands and nothing is echoed.
				this.SetConferenceDocument(save_info.FullName);
			} 
			catch(Exception exce) {
				this.WriteLog(1,"ChangeWhiteboard():" + exce.Message,null);
				this.status.Text = "ChangeWhiteboard():" + exce.Message;
				MessageBox.Show("ChangeWhiteboard():" + exce.Message);
			}
			finally {
				SetBusy(false);
			}
		}

		/// <summary>資料変更</summary>
		public void ChangeSubject(int subject_number) {
			try {
				// Handles a document change from the peer. The same index as the current selection
				// does nothing.
				if(this.comboBox2.SelectedIndex == subject_number) {
					return;
				}
				this.WriteLog(2,"会議資料変更 SubjectNumber=" + subject_number.ToString(),null);
				if(this.comboBox2.Items.Count >= 0) {
					// The handwriting of the page being left is saved under its document and page
					// index. For example, document 1 page 3 gives "0001_0003.jpg".
					this.conferenceControl1.SaveMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
				}
				// m_subject_number is updated before the combo box selection so that
				// comboBox2_SelectedIndexChanged finds no difference and does not send the change
				// back to the peer.
				this.m_subject_number = subject_number;
				// Documents are found by their comboBox2 name inside the conference folder. When
				// loading fails, a message is shown and the lists are left unchanged.
				if(!this.conferenceControl1.SetPage(this.GetCurrentConferenceDir() + this.comboBox2.Items[subject_number].ToString())) {		
					MessageBox.Show("イメージデータの読み込みに失敗しました。");
					return;
				}
				this.comboBox2.SelectedIndex = subject_number;
				this.comboBox1.Items.Clear();
				// The page list is rebuilt with one-based labels, so a three-page document lists
				// "1", "2", "3" at indexes 0 to 2.
				for(int i=0;i < this.conferenceControl1.GetPageCount();i++) {
					this.comboBox1.Items.Add("" + (i + 1));
				}
				this.comboBox1.SelectedIndex = this.m_page_number = 0;
				// The memo saved earlier for the new document's first page, if any, is laid back
				// over it.
				this.conferenceControl1.SetMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
			} 
			catch(Exception exce) {
				this.WriteLog(1,"ChangeSubject():" + exce.Message,null);
				this.status.Text = "ChangeSubject():" + exce.Message;
				MessageBox.Show("ChangeSubject():" + exce.Message);
			}
		}

		/// <summary>ページ変更</summary>
		public void ChangePage(int page_number) {
			try {
				// Handles a page change from the peer, with the index zero-based. The same page as
				// the current selection does nothing.
				if(this.comboBox1.SelectedIndex == page_number) {
					return;
				}
				this.WriteLog(2,"ページ変更 Number=" + page_number.ToString(),null);
				if(this.comboBox2.Items.Count >= 0) {
					this.conferenceControl1.SaveMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
				}
				// m_page_number is set before the combo box so comboBox1_SelectedIndexChanged sees
				// no change and does not send it back.
				this.m_page_number = page_number;
				// The conference control numbers pages from 1 while the combo box counts from 0,
				// so index 2 shows page 3.
				this.conferenceControl1.SetPageNumber(page_number + 1);
				this.comboBox1.SelectedIndex = page_number;
				this.conferenceControl1.SetMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
			} 
			catch(Exception exce) {
				this.WriteLog(1,"ChangePage():" + exce.Message,null);
				this.status.Text = "ChangePage():" + exce.Message;
				MessageBox.Show("ChangePage():" + exce.Message);
			}
		}

		/// <summary>会議モードの切り替え</summary>
		public void SetConferenceMode(bool mode) {
			try {
				// ON and OFF both clear the canvas, empty and disable both lists and reset the
				// document and page numbers. They differ only in which controls are enabled and
				// whether the canvas is shown.
				if(mode) {
					this.WriteLog(2,"会議モード変更　ON",null);
					// This timestamp names the work folder, so it must be set before
					// SetupDirectories.
					this.m_conference_date = DateTime.Now;
					this.SetupDirectories();
					// The recording counter restarts, so each conference's WAV files begin again
					// at 00000001.wav in its own folder.
					m_sound_record_count = 0;
					this.white_board.Enabled = true;
					this.file_button.Enabled = true;
					rec_button.Enabled = true;
					// The lists stay disabled until comboBox2_SelectedIndexChanged enables them
					// after the first document is added.
					this.comboBox1.Items.Clear();
					this.comboBox1.Enabled = false;
					this.comboBox2.Items.Clear();
					this.comboBox2.Enabled = false;
					this.pen_select_panel.Enabled = true;
					this.color_select_panel.Enabled = true;
					this.panel1.Enabled = true;
					this.conferenceControl1.ClearImage();
					this.conferenceControl1.Visible = true;
				}
				else {
					// OFF does not change the timestamp, so the folder of the conference just
					// ended remains the current one.
					this.WriteLog(2,"会議モード変更　OFF",null);
					this.white_board.Enabled = false;
					this.file_button.Enabled = false;
					rec_button.Enabled = false;
					this.comboBox1.Items.Clear();
					this.comboBox1.Enabled = false;
					this.comboBox2.Items.Clear();
					this.comboBox2.Enabled = false;
					this.pen_select_panel.Enabled = false;
					this.color_select_panel.Enabled = false;
					this.panel1.Enabled = false;
					this.conferenceControl1.ClearImage();
					this.conferenceControl1.Visible = false;
				}
				// -1: no document yet; SetConferenceDocument sets the number to the added entry's
				// index.
				this.m_subject_number = -1;
				this.m_page_number = 0;
			} 
			catch(Exception exce) {
				this.WriteLog(1,"SetConferenceMode():" + exce.Message,null);
				this.status.Text = "SetConferenceMode():" + exce.Message;
				MessageBox.Show("SetConferenceMode():" + exce.Message);
			}
		}

		/// <summary>カスタムコマンド:ドローイング要求を送信する</summary>
		private void PenPacketSender(int pen_type, int pen_size, int pen_color, int blend_value, int start_x, int start_y, int stop_x, int stop_y) {
			string command = "";

			try {
				// The packet is the keyword followed by 12 colon-separated integers, the layout
				// frmMain_event_ReceiveUserCommand expects. For example, a red pen (ARGB -65536)
				// of size 3, blend 255, from (10,20) to (30,40) with style 0 and caps 2 gives
				// "<keyword>:t:3:-65536:255:0:10:20:30:40:0:2:2" for type t.
				command += Skype.Skype_WordDrawPen + ":";
				command += pen_type.ToString() + ":";
				command += pen_size.ToString() + ":";
				command += pen_color.ToString() + ":";
				command += blend_value.ToString() + ":" ;
				// The index field is always sent as 0.
				command += "0:";
				command += start_x.ToString() + ":";
				command += start_y.ToString() + ":";
				command += stop_x.ToString() + ":";
				command += stop_y.ToString() + ":";
				// Style and caps come from the form's current settings, not from the parameters.
				command += this.m_pen_style.ToString() + ":";
				command += this.m_start_cap.ToString() + ":";
				command += this.m_end_cap.ToString();
				// The no-wait send does not block on each mouse move, and its result is not
				// checked, so a lost stroke is only missed by the peer.
				this.SkypeSendCustomCommandNoWait(command);
			} 
			catch(Exception exce) {
				this.WriteLog(1,"PenPacketSerder():" + exce.Message,null);
				this.status.Text = "PenPacketSerder():" + exce.Message;
			}
		}

		/// <summary>ファイルを直接送信する</summary>
		public bool SendFile(string file_name) {
			bool flag = false;

			// A busy form refuses to send, returning false. Otherwise busy, with the whole form
			// disabled, is held for the whole transfer and always cleared in finally.
			if(this.CheckBusy()) {
				return false;
			}
			try {
				SetBusy(true);
				this.WriteLog(2,"会議資料送信 -> " + file_name,null);
				// A failed send is turned into an exception so the error text from the base class
				// reaches the log and a message box.
				if(!SkypeSendFile(file_name,true)) {
					throw new Exception(GetLastError());
				}
				flag = true;
			}
			catch(Exception exce) {
				this.WriteLog(1,"SendFile():" + exce.Message,null);
				this.status.Text = "SendFile():" + exce.Message;
				MessageBox.Show("SendFile():" + exce.Message);
			}
			finally {
				this.SetBusy(false);
			}
			return flag;
		}

		/// <summary>現在の手書きメモを保存</summary>
		private void SaveCurrentMemo() {
			string memo_name = "";
			try {
				// Saves only when the page number is not 0. The name holds the conference ID,
				// document number and page number; for example, ID 7, document 1, page 2 gives
				// "0007_0001_0002.jpg".
				if(this.m_page_number != 0) {
					memo_name = String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}_{2:d4}.jpg",this.m_conference_id,this.m_subject_number,this.m_page_number);
					this.WriteLog(2,"手書きメモ保存 -> " + memo_name,null);
					this.conferenceControl1.SaveMemo(memo_name);
				}
			} 
			catch(Exception exce) {
				this.WriteLog(1,"SaveCurrentMemo():" + exce.Message,null);
				this.status.Text = "SaveCurrentMemo():" + exce.Message;
				MessageBox.Show("SaveCurrentMemo():" + exce.Message);
			}
		}
		
		/// <summary>会議資料を選択する</summary>
		private void SetConferenceDocument(string file_name) {
			FileInfo save_info = null;

			// Before switching, the handwriting of the current document and page is saved under
			// their combo box indexes.
			if(this.comboBox2.Items.Count >= 0) {
				this.conferenceControl1.SaveMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.comboBox1.SelectedIndex));
			}
			// When the picture cannot be loaded, nothing is added to the lists and the previous
			// document's lists stay as they are.
			if(!this.conferenceControl1.SetPage(file_name)) {		
				this.WriteLog(1,"SetConferenceDocument():イメージデータの読み込みに失敗しました。",null);
				this.status.Text = "SetConferenceDocument():イメージデータの読み込みに失敗しました。";
				MessageBox.Show("イメージデータの読み込みに失敗しました。");
				return;
			}
			// The page list is rebuilt from the newly loaded document's page count with one-based
			// labels.
			this.comboBox1.Items.Clear();
			for(int i=0;i < this.conferenceControl1.GetPageCount();i++) {
				this.comboBox1.Items.Add("" + (i + 1));
			}
			// This assignment sets both the page field and the combo box to the first page, the field
			// first, so the combo box handler (which puts a busy change back) sees page 0.
			this.comboBox1.SelectedIndex = this.m_page_number = 0;
			save_info = new System.IO.FileInfo(file_name);
			// The subject number becomes the index of the new last entry in comboBox2, whichever
			// document was selected before.
			m_subject_number = comboBox2.Items.Count;
			// Only the file name is stored. The other methods rebuild the path as the conference
			// folder plus this name, so documents must already lie in that folder.
			comboBox2.Items.Add(save_info.Name);
			this.comboBox2.SelectedIndex = comboBox2.Items.Count - 1;
		}

		/// <summary>会議資料を設定する</summary>
		private void SetConference(string file_name) {
			try {
				// The progress dialog covers both the send and the load, and is closed in finally
				// on every path.
				this.m_progress.Start(this);
				// A file that fails the extension check is neither sent nor added, and no message
				// is shown.
				if(this.CheckPicture(file_name)) {
					// The file is added locally only after the peer has received it, so both sides
					// add documents in the same order and their indexes agree.
					if(SendFile(file_name)) {
						SetConferenceDocument(file_name);
					}
					else {
						throw new Exception("ファイルの転送に失敗しました。" + file_name);
					}
				}
				this.Activate();
			}
			catch(Exception exce) {
				this.WriteLog(1,"SetConference( FileName ):" + exce.Message,null);
				this.status.Text = "SetConference( FileName ):" + exce.Message;
				MessageBox.Show("SetConference( FileName ):" + exce.Message);
			}
			finally {
				this.m_progress.Stop();
			}
		}
		/// <summary>会議資料を設定する</summary>
		private void SetConferenceNoTrans(string file_name) {
			try {
				// Same as SetConference but without sending, so only the local list gets the
				// document.
				this.m_progress.Start(this);
				if(this.CheckPicture(file_name)) {
					SetConferenceDocument(file_name);
				}
				this.Activate();
			}
			catch(Exception exce) {
				this.WriteLog(1,"SetConferenceNoTrans():" + exce.Message,null);
				this.status.Text = "SetConferenceNoTrans():" + exce.Message;
				MessageBox.Show("SetConferenceNoTrans():" + exce.Message);
			}
			finally {
				this.m_progress.Stop();
			}
		}

		/// <summary>ファイルボタン押下通知</summary>
		private void file_button_Click(object sender, System.EventArgs e) {
			FileInfo save_info = null;
			DialogResult result = openFileDialog1.ShowDialog(this);
			if(result == DialogResult.OK) {
				// Pending messages are processed so the closed dialog is repainted away before the
				// copy and transfer begin.
				Application.DoEvents();
				try {
					this.WriteLog(2,"ファイル選択 -> " + this.openFileDialog1.FileName,null);
					save_info = new System.IO.FileInfo(this.openFileDialog1.FileName);
					// The chosen file is copied into the conference folder with the next document
					// index as prefix, overwriting any file of the same name. For example, with
					// three documents "plan.png" becomes "0003_plan.png". The copy happens before
					// the picture check in SetConference.
					save_info = save_info.CopyTo(String.Format(this.GetCurrentConferenceDir() + "{0:d4}_{1}",this.comboBox2.Items.Count,save_info.Name),true);
					SetConference(save_info.FullName);
				} 
				catch(Exception exce) {
					this.WriteLog(1,"file_button_Click():" + exce.Message,null);
					this.status.Text = "file_button_Click():" + exce.Message;
					MessageBox.Show("file_button_Click():" + exce.Message);
				}
			}
			// Focus returns to the canvas whatever the dialog result.
			this.conferenceControl1.Focus();
		}

		/// <summary>ホワイトボボタン押下通知</summary>
		private void white_board_Click(object sender, System.EventArgs e) {
			string command = "";
			FileInfo save_info = null;

			try {
				// A busy form ignores the click. Otherwise busy is held while the template is
				// copied and the command is sent.
				if(CheckBusy()) {
					return;
				}
				SetBusy(true);
				this.WriteLog(2,"ホワイトボード作成",null);
				save_info = new System.IO.FileInfo(System.Windows.Forms.Application.StartupPath + "\\" + WORD_WHITE_BOARD);
				// The copy is named with the same index prefix ChangeWhiteboard uses on the peer,
				// so both sides get matching names.
				save_info = save_info.CopyTo(String.Format(GetCurrentConferenceDir() + "{0:d4}_" + save_info.Name,comboBox2.Items.Count),true);
				command += Skype.Skype_WordWhiteboardChange;
				// The peer is told first, and the whiteboard is added locally only when the
				// command was sent.
				if(!SkypeSendCustomCommand(command)) {
					throw new Exception(GetLastError());
				}
				// Busy is cleared before SetConferenceDocument, so the resulting comboBox2 change
				// runs the normal handler. That handler finds m_subject_number already equal to
				// the new index and sends nothing.
				SetBusy(false);
				this.SetConferenceDocument(save_info.FullName);
			} 
			catch(Exception exce) {
				this.WriteLog(1,"white_board_Click():" + exce.Message,null);
				this.status.Text = "white_board_Click():" + exce.Message;
				this.ClearLastError();
				MessageBox.Show("white_board_Click():" + exce.Message);
			}
			finally {
				SetBusy(false);
			}
		}
		/// <summary>会議資料コンボボックス選択変更通知</summary>
		private void comboBox2_SelectedIndexChanged(object sender, System.EventArgs e) {
			int i = 0;
			string command = "";

			this.WriteLog(2,"会議資料変更通知",null);
			// This handler also runs for selections made in code. The first document added is what
			// enables both lists.
			if(this.comboBox2.Items.Count > 0) {
				this.comboBox1.Enabled = true;
				this.comboBox2.Enabled = true;
			}
			// While busy, the selection is put back to m_subject_number. The nested event this
			// raises returns here again with no further change.
			if(CheckBusy()) {
				this.WriteLog(4,"会議資料変更通知 Busy",null);
				((ComboBox)sender).SelectedIndex = this.m_subject_number;
				return;
			}
			try {
				SetBusy(true);
				// Only a real change is sent. The peer gets the new zero-based index and applies
				// it through ChangeSubject.
				if(((ComboBox)sender).SelectedIndex != this.m_subject_number) {
					command += Skype.Skype_WordSubjectChange + ":" + ((ComboBox)sender).SelectedIndex.ToString();
					if(SkypeSendCustomCommand(command)) {
						if(this.comboBox2.Items.Count >= 0) {
							// The memo of the document and page being left is saved under their
							// indexes before m_subject_number moves.
							this.conferenceControl1.SaveMemo(String.Format(GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.m_subject_number,this.comboBox1.SelectedIndex));
						}
						// The document number and page reset before loading, so the memo name for
						// the new document's first page uses page 0.
						this.m_subject_number = ((ComboBox)sender).SelectedIndex;
						this.m_page_number = 0;
						// The selected item's name is resolved inside the conference folder.
						if(!this.conferenceControl1.SetPage(this.GetCurrentConferenceDir() + this.comboBox2.SelectedItem.ToString())) {		
							throw new Exception("イメージデータの読み込みに失敗しました。");
						}
						this.conferenceControl1.SetMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
						this.comboBox1.Items.Clear();
						for(i=0;i < this.conferenceControl1.GetPageCount();i++) {
							this.comboBox1.Items.Add("" + (i + 1));
						}
						// Selecting page 0 raises comboBox1's handler while busy, which puts the
						// selection back to m_page_number, also 0, so no page command is sent.
						this.comboBox1.SelectedIndex = 0;
					}
					else {
						((ComboBox)sender).SelectedIndex = this.m_subject_number;
						// When the send fails, the old selection is restored and its index is sent
						// again so the peer is pulled back to the same document.
						command = Skype.Skype_WordSubjectChange + ":" + ((ComboBox)sender).SelectedIndex.ToString();
						SkypeSendCustomCommand(command);
						throw new Exception("会議資料の変更に失敗しました。");
					}
				}
			} 
			catch(Exception exce) {
				this.WriteLog(1,"comboBox2_SelectedIndexChanged():" + exce.Message,null);
				this.status.Text = "comboBox2_SelectedIndexChanged():" + exce.Message;
				MessageBox.Show("comboBox2_SelectedIndexChanged():" + exce.Message);
			}
			finally {
				this.SetBusy(false);
			}
		}
		/// <summary>ページコンボボックス選択変更通知</summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
			string command = "";

			this.WriteLog(2,"ページ変更通知",null);
			// While busy, the page selection is put back to m_page_number, the same reversal the
			// document list uses.
			if(CheckBusy()) {
				this.WriteLog(4,"ページ変更通知 Busy",null);
				((ComboBox)sender).SelectedIndex = this.m_page_number;
				return;
			}
			try {
				SetBusy(true);
				lock(this) {
					// Only a real change is sent. The peer applies the zero-based index through
					// ChangePage.
					if(((ComboBox)sender).SelectedIndex != this.m_page_number) {
						command += Skype.Skype_WordPageChange + ":" + ((ComboBox)sender).SelectedIndex.ToString();
						if(SkypeSendCustomCommand(command)) {
							if(this.comboBox2.Items.Count >= 0) {
								// The memo of the page being left is saved before m_page_number
								// moves to the new page.
								this.conferenceControl1.SaveMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
							}
							this.m_page_number = ((ComboBox)sender).SelectedIndex;
							// The conference control is one-based, so combo index 0 shows page 1.
							this.conferenceControl1.SetPageNumber(this.m_page_number + 1);	
							this.conferenceControl1.SetMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.m_page_number));
						}
						else {
							((ComboBox)sender).SelectedIndex = this.m_page_number;
							throw new Exception("ページ変更に失敗しました。");
						}
					}
				}
			} 
			catch(Exception exce) {
				this.WriteLog(1,"comboBox1_SelectedIndexChanged():" + exce.Message,null);
				this.status.Text = "comboBox1_SelectedIndexChanged():" + exce.Message;
				MessageBox.Show("comboBox1_SelectedIndexChanged():" + exce.Message);
			}
			finally {
				this.SetBusy(false);
			}
		}
		/// <summary>会議画面スタイル変更通知</summary>
		private void conferenceControl1_StyleChanged(object sender, System.EventArgs e) {
			try {
				// A style change of the canvas is only logged.
				this.WriteLog(2,"会議画面スタイル変更通知",null);
			} 
			catch(Exception exce) {
				this.WriteLog(1,"conferenceControl1_StyleChanged():" + exce.Message,null);
				this.status.Text = "conferenceControl1_StyleChanged():" + exce.Message;
				MessageBox.Show("conferenceControl1_StyleChanged():" + exce.Message);
			}
		}

		/// <summary>ファイルのドロップ通知</summary>
		private void conferenceControl1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			// Only the first dropped file is used. It is copied into the conference folder with
			// the next index prefix, overwriting any same-named file, and then sent and added
			// through SetConference.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			FileInfo save_info = null;
			try {
				this.WriteLog(2,"DragDrop -> " + files[0],null);
				save_info = new System.IO.FileInfo(files[0]);
				save_info = save_info.CopyTo(String.Format(this.GetCurrentConferenceDir() + "{0:d4}_{1}",this.comboBox2.Items.Count,save_info.Name),true);
				SetConference(save_info.FullName);
			} 
			catch(Exception exce) {
				this.WriteLog(1,"conferenceControl1_DragDrop():" + exce.Message,null);
				this.status.Text = "conferenceControl1_DragDrop():" + exce.Message;
				MessageBox.Show("conferenceControl1_DragDrop():" + exce.Message);
			}
		}
		/// <summary>ファイルのDragEnter通知</summary>
		private void conferenceControl1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
			// A drop is offered only when the first file passes CheckPicture. Otherwise the effect
			// stays at its default and the canvas shows no drop target.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if(files != null && files.Length > 0 && this.CheckPicture(files[0])) {
				e.Effect = DragDropEffects.Move;
				this.Activate();
			}
		}
		/// <summary>ファイルのDragOver通知</summary>
		private void conferenceControl1_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			// Repeats the DragEnter test on each move so the effect stays set while the pointer is
			// over the canvas.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if(files != null && files.Length > 0 && this.CheckPicture(files[0])) {
				e.Effect = DragDropEffects.Move;
				this.Activate();
			}
		}

		/// <summary>マウスアップ通知</summary>
		private void conferenceControl1_event_MouseUp(ConferenceControl sender,System.Drawing.Point original_start_point,System.Drawing.Point start_point,System.Drawing.Point stop_point,System.Drawing.Drawing2D.GraphicsPath path) {
			try {
				// For the shape tools, start_point is where the last preview ended and stop_point
				// is the release point. The preview from original_start_point to start_point is
				// cleared, the final shape is drawn to stop_point, and one packet is sent for the
				// whole shape. Freehand tools draw and send just the last segment.
				switch(m_pen) {
					// The area-erase frame is cleared and the erase applied with width 1 locally.
					// The packet carries the current pen size and blend 50.
					case EnumPenType.AREA_ERASE: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_AREA_ERASE,1,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap); 
						this.conferenceControl1.DrawConferencePen(EnumPenType.AREA_ERASE,1,this.m_color,100,original_start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap); 
						this.PenPacketSender((int)this.m_pen,m_size,m_color.ToArgb(),50,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					// The clear pass uses twice the pen width, so a box preview drawn at width 3
					// is removed by a width-6 clear.
					case EnumPenType.BOX: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_BOX,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,0,0);
						this.conferenceControl1.DrawConferencePen(EnumPenType.BOX,m_size,this.m_color,255,original_start_point,stop_point,null,null,m_pen_style,0,0);
						this.PenPacketSender((int)this.m_pen,m_size,m_color.ToArgb(),255,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					case EnumPenType.ARC: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_ARC,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,0,0); 
						this.conferenceControl1.DrawConferencePen(EnumPenType.ARC,m_size,this.m_color,255,original_start_point,stop_point,null,null,m_pen_style,0,0); 
						this.PenPacketSender((int)this.m_pen,m_size,m_color.ToArgb(),255,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					case EnumPenType.FILL_BOX: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_BOX,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,1,1);
						this.conferenceControl1.DrawConferencePen(EnumPenType.FILL_BOX,m_size,this.m_color,255,original_start_point,stop_point,null,null,m_pen_style,1,1);
						this.PenPacketSender((int)this.m_pen,m_size,m_color.ToArgb(),255,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					case EnumPenType.FILL_ARC: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_ARC,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,1,1);
						this.conferenceControl1.DrawConferencePen(EnumPenType.FILL_ARC,m_size,this.m_color,255,original_start_point,stop_point,null,null,m_pen_style,1,1);
						this.PenPacketSender((int)this.m_pen,m_size,m_color.ToArgb(),255,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					// A straight line is sent as a PEN segment from the start to the release
					// point, so the receiver draws it through DrawPen's ordinary pen case.
					case EnumPenType.LINE: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_LINE,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap);
						this.conferenceControl1.DrawConferencePen(EnumPenType.PEN,m_size,this.m_color,255,original_start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
						this.PenPacketSender((int)EnumPenType.PEN,m_size,m_color.ToArgb(),255,original_start_point.X,original_start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					// Freehand pen and eraser strokes were already sent segment by segment during
					// the moves; the release adds the final segment.
					case EnumPenType.PEN: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.PEN,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
						this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					case EnumPenType.ERASER: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.ERASER,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
						this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
					// The marker is drawn along the accumulated path on release, while the packet
					// only carries the last segment.
					case EnumPenType.MARKER: {
						this.conferenceControl1.DrawConferencePen(EnumPenType.MARKER,m_size,this.m_color,50,start_point,stop_point,null,path,m_pen_style,m_start_cap,m_end_cap);
						this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
						break;
					}
				}
			}
			catch(Exception exce) {
				this.WriteLog(1,"conferenceControl1_event_MouseUp():" + exce.Message,null);
				this.status.Text = "conferenceControl1_event_MouseUp():" + exce.Message;
			}
		}
		/// <summary>マウスダウン通知</summary>
		private void conferenceControl1_event_MouseDown(ConferenceControl sender,System.Drawing.Point original_start_point,System.Drawing.Point start_point,System.Drawing.Point stop_point,System.Drawing.Drawing2D.GraphicsPath path) {
			// Shape tools start a temporary preview from original_start_point to start_point,
			// which the next MouseMove or MouseUp clears. Freehand tools draw their first segment
			// at once.
			switch(m_pen) {
				case EnumPenType.ARC: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_ARC,m_size,this.m_color,255,original_start_point,start_point,null,null,m_pen_style,0,0); 
					break;
				}
				case EnumPenType.FILL_ARC: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_FILL_ARC,m_size,this.m_color,255,original_start_point,start_point,null,null,m_pen_style,1,1); 
					break;
				}
				case EnumPenType.BOX: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_BOX,m_size,this.m_color,255,original_start_point,start_point,null,null,m_pen_style,0,0);
					break;
				}
				case EnumPenType.FILL_BOX: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_FILL_BOX,m_size,m_color,255,original_start_point,start_point,null,null,m_pen_style,1,1);
					break;
				}
				case EnumPenType.LINE: {
					conferenceControl1.DrawConferencePen(EnumPenType.TEMP_LINE,m_size,m_color,255,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				// The area-erase frame preview is always black, width 1 and opaque, whatever the
				// current colour.
				case EnumPenType.AREA_ERASE: {
					conferenceControl1.DrawConferencePen(EnumPenType.TEMP_AREA_ERASE,1,System.Drawing.Color.Black,255,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				// The pen and eraser draw their first segment locally but send nothing until the
				// mouse moves.
				case EnumPenType.PEN: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.PEN,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				case EnumPenType.ERASER: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.ERASER,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				// The marker is the only tool that sends a packet on mouse down.
				case EnumPenType.MARKER: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_MARKER,m_size,this.m_color,50,start_point,stop_point,null,path,m_pen_style,m_start_cap,m_end_cap);
					this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
					break;
				}
			}
		}
		/// <summary>マウスムーブ通知</summary>
		private void conferenceControl1_event_MouseMove(ConferenceControl sender,System.Drawing.Point original_start_point,System.Drawing.Point start_point,System.Drawing.Point stop_point,System.Drawing.Drawing2D.GraphicsPath path) {
			// Shape tools clear the previous preview (original_start_point to start_point) and
			// draw a new one to stop_point, so only one preview is on screen while dragging.
			// Previews are not sent.
			switch(m_pen) {
				// For example, dragging a line from (10,10) through (30,20) to (50,40) first
				// clears (10,10)-(30,20) and then draws (10,10)-(50,40).
				case EnumPenType.LINE: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_LINE,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_LINE,m_size,this.m_color,100,original_start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				case EnumPenType.AREA_ERASE: {
					conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_AREA_ERASE,1,System.Drawing.Color.Black,255,original_start_point,start_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					conferenceControl1.DrawConferencePen(EnumPenType.TEMP_AREA_ERASE,1,System.Drawing.Color.Black,255,original_start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					break;
				}
				case EnumPenType.FILL_BOX: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_FILL_BOX,m_size * 2,m_color,100,original_start_point,start_point,null,null,m_pen_style,1,1);
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_FILL_BOX,m_size,m_color,100,original_start_point,stop_point,null,null,m_pen_style,1,1);
					break;
				}
				case EnumPenType.FILL_ARC: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_FILL_ARC,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,1,1); 
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_FILL_ARC,m_size,this.m_color,100,original_start_point,stop_point,null,null,m_pen_style,1,1); 
					break;
				}
				case EnumPenType.BOX: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_BOX,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,0,0);
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_BOX,m_size,this.m_color,100,original_start_point,stop_point,null,null,m_pen_style,0,0);
					break;
				}
				case EnumPenType.ARC: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.CLEAR_ARC,m_size * 2,this.m_color,100,original_start_point,start_point,null,null,m_pen_style,0,0);
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_ARC,m_size,this.m_color,100,original_start_point,stop_point,null,null,m_pen_style,0,0);
					break;
				}
				// Each freehand segment is drawn and sent as it is made, so the peer follows the
				// stroke live.
				case EnumPenType.PEN: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.PEN,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
					break;
				}
				case EnumPenType.ERASER: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.ERASER,m_size,this.m_color,50,start_point,stop_point,null,null,m_pen_style,m_start_cap,m_end_cap);
					this.PenPacketSender((int)this.m_pen,m_size,this.m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
					break;
				}
				// During the move the marker is sent as the temporary marker type, which DrawPen
				// on the peer accepts like the other drawable types.
				case EnumPenType.MARKER: {
					this.conferenceControl1.DrawConferencePen(EnumPenType.TEMP_MARKER,m_size,this.m_color,50,start_point,stop_point,null,path,m_pen_style,m_start_cap,m_end_cap);
					this.PenPacketSender((int)EnumPenType.TEMP_MARKER,m_size,m_color.ToArgb(),50,start_point.X,start_point.Y,stop_point.X,stop_point.Y);
					break;
				}
			}
			// Pending messages are processed after each move so the canvas repaints while the
			// mouse is still down.
			Application.DoEvents();
		}

		/// <summary>ペン選択通知</summary>
		private void pen_Click(object sender,System.EventArgs e) {
			int pen_num;

			try {
				// The tool number comes from the clicked picture box's Tag string, so the designer
				// Tags are what tie each icon to a tool.
				pen_num = System.Convert.ToInt32(((PictureBox)sender).Tag.ToString());
				this.WriteLog(2,"ペン選択",null);
				// Any tag that matches no case falls to the default, which selects the plain pen
				// and its cursor.
				switch(pen_num) {
					case (int)EnumPenType.MARKER: {
						m_pen = EnumPenType.MARKER;
						conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_marker);
						break;
					}
					case (int)EnumPenType.ERASER: {
						m_pen = EnumPenType.ERASER;
						conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_eraser);
						break;
					}
					case (int)EnumPenType.AREA_ERASE: {
						m_pen = EnumPenType.AREA_ERASE;
						conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;			
					}
					// Tag 4 opens the text tool instead of changing the current pen. Nothing
					// happens before the first document is loaded.
					case 4: {
						if(comboBox2.Items.Count <= 0) {
							return;
						}
						// The text input dialog is created once and reused, getting the current
						// colour each time it opens.
						if(m_text_input == null) {
							m_text_input = new TextInput(this);
						}
						m_text_input.SetColor(m_color);
						m_text_input.ChangeDisplay();
						if(m_text_input.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
							string command = "";
							string data = "";
							byte[] buffer = null;
							System.Drawing.Point point;
							System.Drawing.SolidBrush brush;
							System.Drawing.Font font;
							System.Drawing.StringFormat format;

							// The point the dialog returns is converted to canvas client
							// coordinates, so both sides place the text at the same spot on the
							// picture.
							point = this.conferenceControl1.pictureBox1.PointToClient(this.m_text_input.m_point);
							brush = new System.Drawing.SolidBrush(m_color);
							font = this.m_text_input.GetFont();
							data = this.m_text_input.GetFontName();
							data += ":";
							data += this.m_text_input.GetStyleName();
							data += ":";
							data += this.m_text_input.GetFontStyle();
							data += ":";
							data += point.X.ToString();
							data += ":";
							data += point.Y.ToString();
							data += ":";
							data += this.m_color.ToArgb();
							data += ":";
							data += this.m_text_input.GetTextData();
							// The fields are joined with colons, encoded as UTF-8 and then Base64,
							// so spaces, colons and non-ASCII text pass through the receiver's
							// split as one field.
							buffer = System.Text.Encoding.UTF8.GetBytes(data);
							data = System.Convert.ToBase64String(buffer);
							command = Skype.Skype_WordDrawTEXT + ":" + data;
							// The text is drawn locally only after the command has been sent.
							if(!SkypeSendCustomCommandNoWait(command)) {
								throw new Exception("テキストを送信できませんでした。");
							}
							// Typographic format with clipping off matches DrawConferenceText on
							// the receiving side, so both render the text alike.
							format = System.Drawing.StringFormat.GenericTypographic;
							format.FormatFlags |= System.Drawing.StringFormatFlags.NoClip;
							conferenceControl1.DrawConferenceText(font,brush,this.m_text_input.GetTextData(),point.X,point.Y,format);		
						}
						// Returning here skips the border update below, so the previous tool stays
						// selected and highlighted.
						return;
					}
					// The line, box, filled box, arc and filled arc tools all use the area-erase
					// cursor.
					case (int)EnumPenType.LINE: {
						this.m_pen = EnumPenType.LINE;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;
					}
					case (int)EnumPenType.BOX: {
						this.m_pen = EnumPenType.BOX;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;
					}
					case (int)EnumPenType.FILL_BOX: {
						this.m_pen = EnumPenType.FILL_BOX;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;
					}
					case (int)EnumPenType.ARC: {
						this.m_pen = EnumPenType.ARC;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;
					}
					case (int)EnumPenType.FILL_ARC: {
						this.m_pen = EnumPenType.FILL_ARC;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_area_erase);
						break;
					}
					default: {
						this.m_pen = EnumPenType.PEN;
						this.conferenceControl1.Cursor = ResourceManager.LoadCursor(CursorName_pen);
						break;
					}
				}
				// Every tool icon loses its border, and then only the clicked one gets a
				// single-line border as the selection mark.
				this.pen_fill_arc.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_arc.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_fill_box.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_box.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_line.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_normal.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_marker.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_eraser.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_area.BorderStyle = System.Windows.Forms.BorderStyle.None;
				this.pen_stamp.BorderStyle = System.Windows.Forms.BorderStyle.None;
				((PictureBox)sender).BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			}
			catch(Exception exce) {
				this.WriteLog(1,"pen_Click():" + exce.Message,null);
				this.status.Text = "pen_Click():" + exce.Message;
				MessageBox.Show("pen_Click():" + exce.Message);
			}
		}
		/// <summary>色選択通知</summary>
		private void color_Click(object sender,System.EventArgs e) {
			this.WriteLog(2,"色選択",null);
			// The colour is the swatch label's background, and the current colour label is
			// repainted to show it.
			m_color = ((Label)sender).BackColor;
			this.color_custom.BackColor = this.m_color;
		}
		/// <summary>カスタム色選択</summary>
		private void color_custom_Click(object sender,System.EventArgs e) {
			this.WriteLog(2,"カスタム色選択",null);
			// Cancelling the dialog keeps the previous colour.
			DialogResult result = this.color_control.ShowDialog();
			if(result == DialogResult.OK) {
				m_color = this.color_control.Color;
				((Label)sender).BackColor = this.m_color;
			}
		}
		/// <summary>小ペン幅選択</summary>
		private void pen_size_little_Click(object sender, System.EventArgs e) {
			this.WriteLog(2,"最小ペンサイズ選択",null);
			// Each pen width comes from the application config. A missing key makes GetValue
			// throw, and during construction that ends form creation.
			m_size = (int)m_config.GetValue("Pen.Size.Little",typeof(int));
			this.pen_size_little.BorderStyle = BorderStyle.FixedSingle;
			this.pen_size_middle.BorderStyle = BorderStyle.None;
			this.pen_size_big.BorderStyle = BorderStyle.None;
		}
		/// <summary>中ペン幅選択</summary>
		private void pen_size_middle_Click(object sender, System.EventArgs e) {
			this.WriteLog(2,"中ペンサイズ選択",null);
			m_size = (int)m_config.GetValue("Pen.Size.Middle",typeof(int));
			this.pen_size_little.BorderStyle = BorderStyle.None;
			this.pen_size_middle.BorderStyle = BorderStyle.FixedSingle;
			this.pen_size_big.BorderStyle = BorderStyle.None;
		}
		/// <summary>大ペン幅選択</summary>
		private void pen_size_big_Click(object sender, System.EventArgs e) {
			this.WriteLog(2,"最大ペンサイズ選択",null);
			m_size = (int)m_config.GetValue("Pen.Size.Big",typeof(int));
			this.pen_size_little.BorderStyle = BorderStyle.None;
			this.pen_size_middle.BorderStyle = BorderStyle.None;
			this.pen_size_big.BorderStyle = BorderStyle.FixedSingle;
		}
		/// <summary>ペンMouseMove通知</summary>
		private void pen_normal_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			// This and the following MouseMove handlers only put a usage hint in the status bar.
			this.status.Text = "ここをクリックすることで、ペン種別をペンに変更できます。";
		}
		/// <summary>マーカーMouseMove通知</summary>
		private void pen_marker_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン種別をマーカーペンに変更できます。";
		}

		/// <summary>消しゴムMouseMove通知</summary>
		private void pen_eraser_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン種別を消しゴムに変更できます。";
		}

		/// <summary>矩形消去ペンMouseMove通知</summary>
		private void pen_area_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン種別を矩形消去ペンに変更できます。";
		}

		/// <summary>テキスト描画MouseMove通知</summary>
		private void pen_stamp_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、テキストを描画することができます。";
		}

		/// <summary>直線描画MouseMove通知</summary>
		private void pen_line_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、線を描画することができます。";
		}

		/// <summary>矩形描画MouseMove通知</summary>
		private void pen_box_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、矩形を描画することができます。";
		}

		/// <summary>矩形(塗り潰し)MouseMove通知</summary>
		private void pen_fill_box_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、矩形(塗り潰し)を描画することができます。";
		}

		/// <summary>楕円描画MouseMove通知</summary>
		private void pen_arc_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、楕円を描画することができます。";
		}

		/// <summary>楕円(塗り潰し)MouseMove通知</summary>
		private void pen_fill_arc_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、楕円(塗り潰し)を描画することができます。";
		}

		/// <summary>ファインダーMouseMove通知</summary>
		private void finder_pen_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックしたまま、任意の画面にドロップすることで、その画面をキャプチャーします。";
		}

		/// <summary>色 赤MouseMove通知</summary>
		private void color_red_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を赤色に変更できます。";
		}

		/// <summary>色 緑MouseMove通知</summary>
		private void color_green_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を緑色に変更できます。";
		}

		/// <summary>色 青MouseMove通知</summary>
		private void color_blue_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を青色に変更できます。";
		}

		/// <summary>色 黄MouseMove通知</summary>
		private void color_yellow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を黄色に変更できます。";
		}

		/// <summary>色 紫MouseMove通知</summary>
		private void color_pink_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を紫色に変更できます。";
		}

		/// <summary>色 任意MouseMove通知</summary>
		private void color_custom_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペン色を任意の色に変更できます。";
		}

		/// <summary>ペンサイズ 小MouseMove通知</summary>
		private void pen_size_little_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペンサイズを最小に変更できます。";
		}

		/// <summary>ペンサイズ 中MouseMove通知</summary>
		private void pen_size_middle_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペンサイズを中に変更できます。";
		}

		/// <summary>ペンサイズ 大MouseMove通知</summary>
		private void pen_size_big_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ペンサイズを最大に変更できます。";
		}

		/// <summary>ステータスバーMouseMove通知</summary>
		private void status_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここには、現在のシステムの状態が表示されます。";
		}
		/// <summary>ページコンボボックスMouseMove通知</summary>
		private void comboBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ページを変更できます。";
		}
		/// <summary>終了ボタンMouseMove通知</summary>
		private void end_button_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、プログラムを終了できます。";
		}
		/// <summary>ファイルボタンMouseMove通知</summary>
		private void file_button_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ファイルを選択できます。";
		}
		/// <summary>ホワイトボボタンMouseMove通知</summary>
		private void white_board_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.status.Text = "ここをクリックすることで、ホワイトボードを作成できます。";
		}

		/// <summary>ビジーフラグをセットする</summary>
		public void SetBusy(bool mode) {
			// Busy disables the whole form, so the user cannot start another operation, and m_busy
			// makes the notification and combo box handlers refuse or revert their work.
			if(mode) {
				this.Enabled = false;
			}
			else {
				this.Enabled = true;
			}
			this.m_busy = mode;
		}

		/// <summary>ビジーフラグを取得する</summary>
		public bool CheckBusy() {
			// This is the only read of m_busy used by the handlers, and it does not wait.
			return this.m_busy;
		}

		/// <summary>Busyがなくなるまでイベントを処理する</summary>
		public bool WaitBusy(int timeout) {
			// Pumps messages until busy clears or timeout milliseconds pass. For example, timeout
			// 3000 gives a limit 3000 ms after the start.
			bool flag = true;
			int limit = Environment.TickCount + timeout;
			try {
				while(this.m_busy) {
					System.Windows.Forms.Application.DoEvents();
					// The wait gives up only after the tick count passes the limit, checked once
					// per message pump.
					if(limit < Environment.TickCount) {
						break;
					}
				}
				// The return value is the busy state at the end, so true means the wait timed out
				// while still busy.
				flag = m_busy;
			}
			catch(Exception exce) {
				this.status.Text = exce.Message;
				this.WriteLog(1,"WaitBusy():" + exce.Message,null);
			}
			return flag;
		}

		/// <summary>カンファレンス画面にテキストを描画する</summary>
		private void DrawConferenceText(string data) {
			// Reverses the encoding made in pen_Click's text case: Base64 to bytes, UTF-8 to text,
			// then the positional fields.
			byte[] buffer = null;
			string text = "";
			System.Drawing.Font font = null;
			System.Drawing.SolidBrush brush = null;
			string[] fields = null;

			try {
				// Fields by position: 0 font family, 1 size, 2 FontStyle value, 3 and 4 position,
				// 5 ARGB colour, 6 text (the rest, ':' included). Any parse failure drops the packet silently.
				buffer = System.Convert.FromBase64String(data);
				text = System.Text.Encoding.UTF8.GetString(buffer);
				fields = text.Split(new char[] {':'},7);
				brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(System.Convert.ToInt32(fields[5])));
				font = new System.Drawing.Font(fields[0],(float)System.Convert.ToDouble(fields[1]),(System.Drawing.FontStyle)System.Convert.ToInt32(fields[2]));
				// Typographic format with clipping off is the same format the sender used when
				// drawing the text locally.
				System.Drawing.StringFormat format = System.Drawing.StringFormat.GenericTypographic;
				format.FormatFlags |= System.Drawing.StringFormatFlags.NoClip;
				conferenceControl1.DrawConferenceText(font,brush,fields[6],System.Convert.ToInt32(fields[3]),System.Convert.ToInt32(fields[4]),format);		
				// The font and brush are created per packet and released after drawing.
				font.Dispose();
				brush.Dispose();
			}
			catch {
			}
		}

		/// <summary>環境設定ボタン押下通知</summary>
		private void button1_Click(object sender, System.EventArgs e) {
			Env env = null;

			// The settings dialog cannot open while another operation holds busy. Busy is then
			// held while the dialog is shown.
			if(this.CheckBusy()) {
				MessageBox.Show("現在処理中です。\r\n処理が終了してから再度実行して下さい。");
				return;
			}
			try {
				this.SetBusy(true);
				env = new Env(this);
				env.ShowDialog(this);
				// When the dialog reports a change through m_update, the program ends through the
				// same path as the exit button, saving the results first.
				if(this.m_update) {
					this.end_button_Click(null,null);
				}
			}
			catch(Exception exce) {
				this.WriteLog(1,"環境設定ボタンクリック通知イベント:\r\n" + exce.Message,null);
				this.status.Text = "環境設定ボタンクリック通知イベント:" + exce.Message;
				MessageBox.Show("環境設定ボタンクリック通知イベント\r\n:" + exce.Message);
			}
			finally {
				this.SetBusy(false);
			}
		}
		/// <summary>緊急同期ボタン押下通知</summary>
		private void button2_Click(object sender, System.EventArgs e) {
			//２回目以降の会議で通信ができない不具合を修正するため、
			//切断→再接続（Disconnect→Connect）を行う。
			this.Disconnect();
			// A failed reconnect is logged and shown, and the button stays enabled for another
			// try.
			if(!this.Connect()) {
				this.WriteLog(1,"緊急同期イベント:緊急同期できませんでした。\r\n",null);
				this.status.Text = "緊急同期イベント:緊急同期できませんでした。";
				MessageBox.Show("緊急同期イベント:\r\n緊急同期できませんでした。");
			}
		}

		/// <summary>筆跡をファイルに保存する</summary>
		private void SaveOut() {
			ImageManager manager = null;
			ImageManager conf_manager = null;
			int i = 0;
			int j = 0;
			string image_name = "";
			System.Drawing.Graphics graph = null;
			System.IO.FileInfo file = null;

			try {
				// The memo of the page on screen is saved first so the export includes the latest
				// handwriting.
				if(this.comboBox2.Items.Count >= 0) {
					this.conferenceControl1.SaveMemo(String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",this.comboBox2.SelectedIndex,this.comboBox1.SelectedIndex));
				}
				// One output TIFF collects every page of every document, in list order.
				manager = new ImageManager();
				for(i = 0;i < this.comboBox2.Items.Count;i++) {
					file = new System.IO.FileInfo(this.GetCurrentConferenceDir() + this.comboBox2.Items[i].ToString());
					conf_manager = new ImageManager(file.FullName);
					// Memo names use the same document and page indexes the handlers save under.
					// For example, document 1 page 0 is read from "0001_0000.jpg".
					for(j = 0;j <conf_manager.PageCount;j++) {
						System.Drawing.Image image;
						System.Drawing.Bitmap memo = null;
						image_name = String.Format(this.GetCurrentMemoDir() + "{0:d4}_{1:d4}.jpg",i,j);
						System.IO.FileInfo memo_file = new System.IO.FileInfo(image_name);
						// A page with no memo file is exported as the plain page.
						if(memo_file.Exists) {
							memo = new System.Drawing.Bitmap(image_name);
						}
						image = conf_manager.GetSpecificPage(j);
						// Each page is drawn onto a new 32-bit ARGB canvas of the page's size,
						// with the memo laid over it at the origin.
						System.Drawing.Bitmap generate_image = new System.Drawing.Bitmap(image.Width,image.Height,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
						graph = System.Drawing.Graphics.FromImage(generate_image);
						graph.DrawImage(image,0,0);
						if(memo_file.Exists) {
							graph.DrawImage(memo,0,0);
						}
						graph.Dispose();
						// The first page of the first document creates "会議結果資料.tiff" in the
						// conference folder with LZW compression; every later page is appended.
						if(i == 0 && j == 0) {
							manager.StartSaveTiff(generate_image,this.GetCurrentConferenceDir() + "会議結果資料.tiff",System.Drawing.Imaging.EncoderValue.CompressionLZW);
						}
						else {
							manager.NextSaveTiff(generate_image);
						}
						// The TIFF holds its own copy of the page, so the canvas, the page and the
						// memo (which keeps its file open) are released here.
						generate_image.Dispose();
						image.Dispose();
						if(memo != null) {
							memo.Dispose();
						}
					}
					conf_manager.Dispose();
				}
				// Closing the TIFF writes the collected pages out. Any failure shows only a
				// message box.
				manager.StopSaveTiff();
			}
			catch(Exception exce) {
				MessageBox.Show(exce.Message);
			}
			// The status bar is cleared on success and on failure alike.
			this.status.Text = "";
		}

		/// <summary>録音開始ボタン押下通知</summary>
		private void rec_button_Click(object sender, System.EventArgs e) {
			ControlList[] list = null;

			// The same button starts and stops recording, and its label and colour show which it
			// will do next.
			if(this.m_sound.IsRecording()) {
				this.m_sound.RecordStop();
				rec_button.ForeColor = System.Drawing.Color.Black;
				rec_button.Text = "録音開始";
			}
			else {
				// Before recording, the mixer control chosen at start-up is selected again by
				// prefix, in case another program changed the input.
				list = m_mixer.GetControlList();
				foreach(ControlList control in list) {
					if(control.name.StartsWith(this.m_mixer_control.name)) {
						this.m_mixer.SelectControl(control);
						break;
					}
				}
				// The counter increments before use, so the first recording of a conference is
				// "00000001.wav" and the second "00000002.wav" in the conference folder.
				this.m_sound_record_count++;
				this.m_sound.Record(String.Format(this.GetCurrentConferenceDir() + "{0:d8}.wav",this.m_sound_record_count),m_sound_input_device);
				rec_button.ForeColor = System.Drawing.Color.Red;
				rec_button.Text = "録音停止";
			}
		}

		/// <summary>ハートビートタイマー イベントプロシージャ</summary>
		private void timer1_Tick(object sender, System.EventArgs e) {
			// The timer disables itself so the message appears once per expiry, and the emergency
			// sync button becomes available to reconnect.
			this.button2.Enabled = true;
			this.timer1.Enabled = false;
			System.Windows.Forms.MessageBox.Show("Skypeとの接続が切断されました。\r\n緊急同期ボタンで再接続を試みて下さい。");
		}
	}
}
