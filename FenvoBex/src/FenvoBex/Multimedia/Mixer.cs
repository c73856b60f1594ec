using System;
using System.Runtime.InteropServices;

namespace FenvoBex.Multimedia
{
	//--------------------------------------------------
	//
	//	Mixerクラス
	//
	//--------------------------------------------------
	public class Mixer : IDisposable
	{
		#region *** クラスで利用する定数の定義 ***
		//-----------------------------------------
		//
		//	クラスで利用する定数の定義
		//
		//-----------------------------------------

		// マルチメディアオブジェクトのベース値
		public const int MMSYSERR_BASE = 0;
		// 波形入出力のベース値
		public const int WAVERR_BASE = 32;

		// すべてのミキサー処理に関するエラーのベース
		public const int MIXERR_BASE = 1024;

		// ミキサー関数が使用する最大文字列長の定数

		// ミキサー デバイスの短い名前に最大文字長
		public const int MIXER_SHORT_NAME_CHARS = 16;
		// ミキサー デバイスの長い名前の最大文字長
		public const int MIXER_LONG_NAME_CHARS = 64;
		// プロダクト名の最大文字長
		public const int MAXPNAMELEN = 32;
		#endregion

		#region *** クラスで利用する列挙型の定義 ***
		//-----------------------------------------
		//
		//	クラスで利用する列挙型の定義
		//
		//-----------------------------------------

		// ミキサー関数の戻り値
		// MMSYSTEM error base
		public enum MMErrors : int
		{
			/// <summary>
			/// Codes 0–21 are general errors, 32–35 are wave errors and 1024–1026 are mixer errors.
			/// The LASTERROR entries repeat the top of each range, so casting a code to a name may
			/// show either one.
			/// </summary>
			MMSYSERR_NOERROR = 0, // 正常終了		
			MMSYSERR_ERROR = 1, // システムに影響＜なし>	
			MMSYSERR_BADDEVICEID = 2, // デバイス識別<誤>	
			MMSYSERR_NOTENABLED = 3, // 未availe		
			MMSYSERR_ALLOCATED = 4, // デバイス<割当済>	
			MMSYSERR_INVALHANDLE = 5, // <誤>デバイス<handle>	
			MMSYSERR_NODRIVER = 6, // <非活性>デバイス		
			MMSYSERR_NOMEM = 7, // メモリ<不足>			
			MMSYSERR_NOTSUPPORTED = 8, // 不サポート関数		
			MMSYSERR_BADERRNUM = 9, // エラーコード<誤>		
			MMSYSERR_INVALFLAG = 10, // フラッグ<誤>			
			MMSYSERR_INVALPARAM = 11, // パラメータ<誤>		
			MMSYSERR_HANDLEBUSY = 12, // <handle>使用中		
			MMSYSERR_INVALIDALIAS = 13, // レジストリ<誤> // 未定				
			MMSYSERR_BADDB = 14, // 設定ファイルエラー
			MMSYSERR_KEYNOTFOUND = 15, // レジストリキー <辞書>	
			MMSYSERR_READERROR = 16, // レジストリ<読込>エラー
			MMSYSERR_WRITEERROR = 17, // レジストリ<書込>エラー
			MMSYSERR_DELETEERROR = 18, // <削除>エラー
			MMSYSERR_VALNOTFOUND = 19, // <辞書値>なし
			MMSYSERR_NODRIVERCB = 20, // デバイスドライバコール不可
			MMSYSERR_MOREDATA = 21, // ＋データ
			/// <summary>
			/// This shares its value 21 with MMSYSERR_MOREDATA.
			/// </summary>
			MMSYSERR_LASTERROR = 21, // last error in range

			// 波形入出力エラー値
			WAVERR_BADFORMAT = WAVERR_BASE + 0, // 形式
			WAVERR_STILLPLAYING = WAVERR_BASE + 1, // 波形データをまだ再生中
			WAVERR_UNPREPARED = WAVERR_BASE + 2, // データブロックは用意されていません
			WAVERR_SYNC = WAVERR_BASE + 3, // 波形データは同期されません
			/// <summary>
			/// This shares its value with WAVERR_SYNC, which is 32 + 3 = 35.
			/// </summary>
			WAVERR_LASTERROR = WAVERR_BASE + 3, // last error in range

			// すべてのミキサー処理に関するエラー値
			MIXERR_INVALLINE = MIXERR_BASE + 0, // ミキサーのライン番号が不正です。
			MIXERR_INVALCONTROL = MIXERR_BASE + 1, // ミキサーのコントロール番号が不正です。
			MIXERR_INVALVALUE = MIXERR_BASE + 2, // ミキサーのコントロールの値が広すぎます。
			/// <summary>
			/// This shares its value with MIXERR_INVALVALUE, which is 1024 + 2 = 1026.
			/// </summary>
			MIXERR_LASTERROR = MIXERR_BASE + 2,
		}
		//-----------------------------------------
		// ミキサーライン情報の取得フラグ
		// #define MIXER_GETLINEINFOF_QUERYMASK (0x0000000FL)
		public enum MIXER_GETLINEINFO : int
		{
			/// <summary>
			/// The low four bits, QUERYMASK 0x0F, select which MIXERLINE field winmm reads. They
			/// are ORed with an object flag such as HANDLE.
			/// </summary>
			DESTINATION = 0x00000000,
			SOURCE = 0x00000001,
			LINEID = 0x00000002,
			/// <summary>
			/// With this mode only dwComponentType needs to be set on input. winmm fills in the
			/// rest of MIXERLINE, including dwLineID.
			/// </summary>
			COMPONENTTYPE = 0x00000003,
			TARGETTYPE = 0x00000004,
			QUERYMASK = 0x0F
		}
		//-----------------------------------------
		//
		//	ミキサー LINE のコンポーネントタイプ
		//	
		//	#define MIXERLINE_COMPONENTTYPE_DST_FIRST     (0x00000000L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_UNDEFINED   (MIXERLINE_COMPONENTTYPE_DST_FIRST + 0L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_DIGITAL     (MIXERLINE_COMPONENTTYPE_DST_FIRST + 1L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_LINE      (MIXERLINE_COMPONENTTYPE_DST_FIRST + 2L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_MONITOR     (MIXERLINE_COMPONENTTYPE_DST_FIRST + 3L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_SPEAKERS    (MIXERLINE_COMPONENTTYPE_DST_FIRST + 4L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_HEADPHONES   (MIXERLINE_COMPONENTTYPE_DST_FIRST + 5L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_TELEPHONE   (MIXERLINE_COMPONENTTYPE_DST_FIRST + 6L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_WAVEIN     (MIXERLINE_COMPONENTTYPE_DST_FIRST + 7L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_VOICEIN     (MIXERLINE_COMPONENTTYPE_DST_FIRST + 8L)
		//	#define MIXERLINE_COMPONENTTYPE_DST_LAST      (MIXERLINE_COMPONENTTYPE_DST_FIRST + 8L)
		//
		//	#define MIXERLINE_COMPONENTTYPE_SRC_FIRST     (0x00001000L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_UNDEFINED   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 0L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_DIGITAL     (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 1L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_LINE      (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 2L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_MICROPHONE   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 3L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_SYNTHESIZER   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 4L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_COMPACTDISC   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 5L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_TELEPHONE   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 6L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_PCSPEAKER    (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 7L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_WAVEOUT     (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 8L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_AUXILIARY   (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 9L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_ANALOG     (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 10L)
		//	#define MIXERLINE_COMPONENTTYPE_SRC_LAST      (MIXERLINE_COMPONENTTYPE_SRC_FIRST + 10L)
		//
		//-----------------------------------------
		public enum MIXERLINE_COMPONENTTYPE : int
		{
			// Destinations. Audio signals leaving the device. 
			// たとえば、特定のミキサー デバイスのアナログ波形出力の結線セットには、少なくとも、
			// スピーカー（MIXERLINE_COMPONENTTYPE_DST_SPEAKERS）と Wave 出力
			// （MIXERLINE_COMPONENTTYPE_DST_WAVEIN）のディスティネーションが含まれているとき、および、
			// スピーカーの出力を Wave 出力デバイスで録音するときのどちらでも使います。
			DST_FIRST = 0x00000000,
			// このデバイスのディスティネーション、あるいは未定義の他の結線を識別します。
			DST_UNDEFINED = (DST_FIRST + 0),
			// ディストネーションは直接(デジタル方式による接続先装置)へリンクされます。たとえば、DAC、デジタルデータストリームセパレータ、CD-ROM ドライブ、MPEG デコーダです。
			DST_DIGITAL = (DST_FIRST + 1),
			// このミキサー ディスティネーションは、アナログ増幅器の出力に立ち、外部ではあるが本機構のアナログ回路、あるいはオフボード接続ラインレベル入力もしくはラインレベル出力にリンクしている行番号です。	
			DST_LINE = (DST_FIRST + 2),
			//このミキサーディスティネーションは、このミキサー機構の外にある専用スピーカー増幅器へつながる行番号です（たとえば、外部スピーカーに接続された power-amplified サブウーファ出力）。
			DST_MONITOR = (DST_FIRST + 3),
			// オーディオ出力コンポーネント
			DST_SPEAKERS = (DST_FIRST + 4),
			DST_HEADPHONES = (DST_FIRST + 5),
			DST_TELEPHONE = (DST_FIRST + 6),
			/// <summary>
			/// The recording destination. Every lookup in this class starts from this line.
			/// </summary>
			DST_WAVEIN = (DST_FIRST + 7),
			DST_VOICEIN = (DST_FIRST + 8),
			/// <summary>
			/// DST_LAST repeats DST_VOICEIN (8), so destinations occupy 0–8.
			/// </summary>
			DST_LAST = (DST_FIRST + 8),

			// Sources. Audio signals entering the device. 
			SRC_FIRST = 0x00001000,
			SRC_UNDEFINED = (SRC_FIRST + 0),
			SRC_DIGITAL = (SRC_FIRST + 1),
			SRC_LINE = (SRC_FIRST + 2),
			/// <summary>
			/// 0x1000 + 3 = 0x1003. Passing this to FindControl selects the microphone item if the
			/// mixer offers one.
			/// </summary>
			SRC_MICROPHONE = (SRC_FIRST + 3),
			SRC_SYNTHESIZER = (SRC_FIRST + 4),
			SRC_COMPACTDISC = (SRC_FIRST + 5),
			SRC_TELEPHONE = (SRC_FIRST + 6),
			SRC_PCSPEAKER = (SRC_FIRST + 7),
			SRC_WAVEOUT = (SRC_FIRST + 8),
			SRC_AUXILIARY = (SRC_FIRST + 9),
			SRC_ANALOG = (SRC_FIRST + 10),
			/// <summary>
			/// SRC_LAST repeats SRC_ANALOG, so sources occupy 0x1000–0x100A.
			/// </summary>
			SRC_LAST = (SRC_FIRST + 10)

		}

		//-----------------------------------------
		//
		//	ミキサー関数が返す特定の コントロール 値を識別
		//
		//	#define MIXERCONTROL_CONTROLF_UNIFORM  0x00000001L
		//	#define MIXERCONTROL_CONTROLF_MULTIPLE  0x00000002L
		//	#define MIXERCONTROL_CONTROLF_DISABLED  0x80000000L
		//
		//-----------------------------------------
		public enum MIXERCONTROL_CONTROLFLAG : uint
		{
			// メンバーフィールド値
			UNIFORM = 0x00000001,
			/// <summary>
			/// Set when the control has cMultipleItems items, as a MUX does.
			/// </summary>
			MULTIPLE = 0x00000002,
			/// <summary>
			/// The top bit, so this enum is uint. It would not fit a positive int.
			/// </summary>
			DISABLED = 0x80000000
		}


		//-----------------------------------------
		//
		//	ミキサー関数が返す特定の制御タイプ
		//
		//	#define MIXERCONTROL_CT_CLASS_MASK       (0xF0000000L)
		//	#define MIXERCONTROL_CT_CLASS_CUSTOM      (0x00000000L)
		//	#define MIXERCONTROL_CT_CLASS_METER       (0x10000000L)
		//	#define MIXERCONTROL_CT_CLASS_SWITCH      (0x20000000L)
		//	#define MIXERCONTROL_CT_CLASS_NUMBER      (0x30000000L)
		//	#define MIXERCONTROL_CT_CLASS_SLIDER      (0x40000000L)
		//	#define MIXERCONTROL_CT_CLASS_FADER      (0x50000000L)
		//	#define MIXERCONTROL_CT_CLASS_TIME       (0x60000000L)
		//	#define MIXERCONTROL_CT_CLASS_LIST       (0x70000000L)

		//	#define MIXERCONTROL_CT_SUBCLASS_MASK      (0x0F000000L)

		//	#define MIXERCONTROL_CT_SC_SWITCH_BOOLEAN   (0x00000000L)
		//	#define MIXERCONTROL_CT_SC_SWITCH_BUTTON   (0x01000000L)

		//	#define MIXERCONTROL_CT_SC_METER_POLLED   (0x00000000L)

		//	#define MIXERCONTROL_CT_SC_TIME_MICROSECS  (0x00000000L)
		//	#define MIXERCONTROL_CT_SC_TIME_MILLISECS  (0x01000000L)

		//	#define MIXERCONTROL_CT_SC_LIST_SINGLE   (0x00000000L)
		//	#define MIXERCONTROL_CT_SC_LIST_MULTIPLE  (0x01000000L)

		//	#define MIXERCONTROL_CT_UNITS_MASK      (0x00FF0000L)
		//	#define MIXERCONTROL_CT_UNITS_CUSTOM     (0x00000000L)
		//	#define MIXERCONTROL_CT_UNITS_BOOLEAN     (0x00010000L)
		//	#define MIXERCONTROL_CT_UNITS_SIGNED     (0x00020000L)
		//	#define MIXERCONTROL_CT_UNITS_UNSIGNED    (0x00030000L)
		//	#define MIXERCONTROL_CT_UNITS_DECIBELS    (0x00040000L)
		//	#define MIXERCONTROL_CT_UNITS_PERCENT    (0x00050000L)
		//
		//	#define MIXERCONTROL_CONTROLTYPE_CUSTOM              (MIXERCONTROL_CT_CLASS_CUSTOM | MIXERCONTROL_CT_UNITS_CUSTOM)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_BOOLEANMETER         (MIXERCONTROL_CT_CLASS_METER | MIXERCONTROL_CT_SC_METER_POLLED | MIXERCONTROL_CT_UNITS_BOOLEAN)
		//	#define MIXERCONTROL_CONTROLTYPE_SIGNEDMETER          (MIXERCONTROL_CT_CLASS_METER | MIXERCONTROL_CT_SC_METER_POLLED | MIXERCONTROL_CT_UNITS_SIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_PEAKMETER (MIXERCONTROL_CONTROLTYPE_SIGNEDMETER + 1)
		//	#define MIXERCONTROL_CONTROLTYPE_UNSIGNEDMETER         (MIXERCONTROL_CT_CLASS_METER | MIXERCONTROL_CT_SC_METER_POLLED | MIXERCONTROL_CT_UNITS_UNSIGNED)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_BOOLEAN             (MIXERCONTROL_CT_CLASS_SWITCH | MIXERCONTROL_CT_SC_SWITCH_BOOLEAN | MIXERCONTROL_CT_UNITS_BOOLEAN)
		//	#define MIXERCONTROL_CONTROLTYPE_ONOFF                (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 1)
		//	#define MIXERCONTROL_CONTROLTYPE_MUTE                 (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 2)
		//	#define MIXERCONTROL_CONTROLTYPE_MONO                 (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 3)
		//	#define MIXERCONTROL_CONTROLTYPE_LOUDNESS             (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 4)
		//	#define MIXERCONTROL_CONTROLTYPE_STEREOENH            (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 5)
		//	#define MIXERCONTROL_CONTROLTYPE_BASS_BOOST        (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 0x00002277)
		//	#define MIXERCONTROL_CONTROLTYPE_BUTTON        (MIXERCONTROL_CT_CLASS_SWITCH | MIXERCONTROL_CT_SC_SWITCH_BUTTON | MIXERCONTROL_CT_UNITS_BOOLEAN)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_DECIBELS         (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_DECIBELS)
		//	#define MIXERCONTROL_CONTROLTYPE_SIGNED         (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_SIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_UNSIGNED         (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_UNSIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_PERCENT         (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_PERCENT)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_SLIDER          (MIXERCONTROL_CT_CLASS_SLIDER | MIXERCONTROL_CT_UNITS_SIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_PAN           (MIXERCONTROL_CONTROLTYPE_SLIDER + 1)
		//	#define MIXERCONTROL_CONTROLTYPE_QSOUNDPAN         (MIXERCONTROL_CONTROLTYPE_SLIDER + 2)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_FADER          (MIXERCONTROL_CT_CLASS_FADER | MIXERCONTROL_CT_UNITS_UNSIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_VOLUME           (MIXERCONTROL_CONTROLTYPE_FADER + 1)
		//	#define MIXERCONTROL_CONTROLTYPE_BASS          (MIXERCONTROL_CONTROLTYPE_FADER + 2)
		//	#define MIXERCONTROL_CONTROLTYPE_TREBLE          (MIXERCONTROL_CONTROLTYPE_FADER + 3)
		//	#define MIXERCONTROL_CONTROLTYPE_EQUALIZER        (MIXERCONTROL_CONTROLTYPE_FADER + 4)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_SINGLESELECT        (MIXERCONTROL_CT_CLASS_LIST | MIXERCONTROL_CT_SC_LIST_SINGLE | MIXERCONTROL_CT_UNITS_BOOLEAN)
		//	#define MIXERCONTROL_CONTROLTYPE_MUX            (MIXERCONTROL_CONTROLTYPE_SINGLESELECT + 1)
		//	#define MIXERCONTROL_CONTROLTYPE_MULTIPLESELECT       (MIXERCONTROL_CT_CLASS_LIST | MIXERCONTROL_CT_SC_LIST_MULTIPLE | MIXERCONTROL_CT_UNITS_BOOLEAN)
		//	#define MIXERCONTROL_CONTROLTYPE_MIXER           (MIXERCONTROL_CONTROLTYPE_MULTIPLESELECT + 1)
		//	
		//	#define MIXERCONTROL_CONTROLTYPE_MICROTIME         (MIXERCONTROL_CT_CLASS_TIME | MIXERCONTROL_CT_SC_TIME_MICROSECS | MIXERCONTROL_CT_UNITS_UNSIGNED)
		//	#define MIXERCONTROL_CONTROLTYPE_MILLITIME         (MIXERCONTROL_CT_CLASS_TIME | MIXERCONTROL_CT_SC_TIME_MILLISECS | MIXERCONTROL_CT_UNITS_UNSIGNED)
		//
		//-----------------------------------------
		public enum MIXERCONTROL_CONTROLTYPE : uint
		{
			//#define MIXERCONTROL_CONTROLTYPE_CUSTOM 0x00000000L
			// メンバー値には、コントロールの動作を記述していません。
			CUSTOM = 0x00000000,

			//#define MIXERCONTROL_CONTROLTYPE_BOOLEANMETER 0x10010000L
			// このメーターのサンプルは、ブール値TRUEまたはFALSEです。
			BOOLEANMETER = 0x10010000,

			//#define MIXERCONTROL_CONTROLTYPE_SIGNEDMETER 0x10020000L
			// このメーターはサンプルを符号付整数としてレポートし、アプリケーションはレポートした値を解釈しています。
			SIGNEDMETER = 0x10020000,
			//#define MIXERCONTROL_CONTROLTYPE_PEAKMETER (MIXERCONTROL_CONTROLTYPE_SIGNEDMETER + 1)
			// 信号の波形の最高振幅で構成されているメーターのサンプルは、最新のサンプルを計算してからメーターを読み込みます。
			// この方法で最高の振幅を報告し、ClassID によって、オーディオ処理ソフトウェアは CPU を上げずに信号振幅を測定できます。
			//
			// Legal	SIGNED値は、この制御を処理するドライバで却下されます。
			PEAKMETER = (SIGNEDMETER + 1),

			//#define MIXERCONTROL_CONTROLTYPE_UNSIGNEDMETER 0x10030000L
			// このメーターはサンプルを符号なし整数としてレポートし、アプリケーションはレポートした値を解釈しています
			UNSIGNEDMETER = 0x10030000,

			//#define MIXERCONTROL_CONTROLTYPE_BOOLEAN 0x20010000L
			// この値を処理する方法は、 fdwControl メンバの MIXERCONTROL_CONTROLF_UNIFORM フラグを設定するかどうかによって異なります。
			// また、設定していない場合は、 cMultipleItems メンバの値にもよります。
			// MIXERCONTROL_CONTROLF_UNIFORM フラグが設定されていて、 cMultipleItems が1より大きく設定されている場合は、
			// ドライバは (単一の) ブール値を cMultipleItems コントロールのすべてに適用します。これらのコントロールの一種が
			// ステレオ スライダーです。
			// fdwControl メンバに、MIXERCONTROL_CONTROLF_UNIFORM フラグが設定されている場合で、
			// cMultipleItems が1に設定されている場合は、ドライバは、ブール値を1つの単純なコントロールに適用します。
			// これの一種がボタン-ステレオラインの代わりにターゲッティングしたステレオマルチプレクサです。
			// MIXERCONTROL_CONTROLF_UNIFORM は、通常の値を処理する方法を決定するとき、
			// cMultipleItems の値はスイッチコントロールの処理方にほとんど影響しません。
			// また、MIXERCONTROL_CONTROLF_UNIFORM は設定されていません。
			BOOLEAN = 0x20010000,
			//---------------------------------------------------------------------
			// #define MIXERCONTROL_CONTROLTYPE_ONOFF       (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 1)
			// cMultipleItems メンバは、 fdwControl メンバの MIXERCONTROL_CONTROLF_UNIFORM がクリアされ、  
			// dwControlType メンバが MIXERCONTROL_CONTROLTYPE_BOOLEAN に設定されている場合のみ、
			// MIXERCONTROL_CONTROLTYPE_ONOFF と比較されます。-----------------------------
			ONOFF = (BOOLEAN + 1),

			// #define MIXERCONTROL_CONTROLTYPE_MUTE       (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 2)
			MUTE = (BOOLEAN + 2),

			//---------------------------------------------------------------------
			// #define MIXERCONTROL_CONTROLTYPE_MONO       (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 3)
			// buffer contains an array of MIXERCONTROLDETAILS_BOOLEAN structures; 
			// each structure corresponds to a channel on a multiple-

			// cChannels メンバフィールドの値は、このコントロールに設定されているチャネルの数を定義します。
			// ブール値のコントロールのほとんどの内容では、ミキサーデバイスが値を適用する方法と、
			// dwControlType and fdwControl メンバフィールドの MIXERCONTROL_CONTROLF_UNIFORM フラグと
			// cChannels メンバは、共存しています。
			// dwControlType メンバフィールドの値が MIXERCONTROL_CONTROLTYPE_ONOFF or
			// MIXERCONTROL_CONTROLTYPE_MUTE で、MIXERCONTROL_CONTROLF_UNIFORM マスクにより
			// はっきりと値の有無が確認されている場合は、ドライバはチャネルのすべてにブール値を適用します。
			// このコントロールが mono derivative MIXERCONTROL_CONTROLTYPE_MONO 
			// 値の場合、cChannels メンバには ミキサーデバイスによって設定されたチャネルの数が含まれています。
			// ただしここでは、各チャネルははブール値です。
			// dwControlType メンバフィールドが MIXERCONTROL_CONTROLTYPE_MONO ではく、
			// MIXERCONTROL_CONTROLF_UNIFORM でもない場合、
			// cChannels メンバフィールドの値は、ドライバによって使用されマルチプルチャネル
			// (ステレオのように）値の配列を処理し、各 MIXERCONTROLDETAILS_BOOLEAN 構造が
			// マルチプルチャネルコントロールの 1つのチャネルと調和している場合
			// バッファーは、 MIXERCONTROLDETAILS_BOOLEAN 構造の配列が含まれています。
			// cChannels メンバの値が1 の場合、各構造はかわりに、
			// マルチプルセレクトコントロールをするために用います。
			//---------------------------------------------------------------------
			MONO = (BOOLEAN + 3),

			// #define MIXERCONTROL_CONTROLTYPE_LOUDNESS   (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 4)
			LOUDNESS = (BOOLEAN + 4),

			// #define MIXERCONTROL_CONTROLTYPE_STEREOENH  (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 5)
			STEREOENH = (BOOLEAN + 5),

			// #define MIXERCONTROL_CONTROLTYPE_BASS_BOOST (MIXERCONTROL_CONTROLTYPE_BOOLEAN + 0x00002277)
			BASS_BOOST = (BOOLEAN + 0x00002277),

			// #define MIXERCONTROL_CONTROLTYPE_BUTTON       (MIXERCONTROL_CT_CLASS_SWITCH | MIXERCONTROL_CT_SC_SWITCH_BUTTON | MIXERCONTROL_CT_UNITS_BOOLEAN)
			// スイッチコントロール: ソフトウェアアプリケーションはそのコントロールに新たなオーディオ状態(ON/OFF)
			// を設定できるので、アプリケーションがファシリティを再設定したとき、
			// ミキサーデバイスは機能でき、現在の状態が決まります
			// アプリケーションがミキサーAPIを使ってサウンドを再生中に、サーボコントロール状態（デバイス自身
			// 無効にセット）のアーチファクトで渡すことができない場合、
			// デバイスも状態値を無視する傾向があります、再生中はデバイスの設定を変更することを推奨します。
			// #define MIXERCONTROL_CT_XX_YYY 
			// はφをXXをYYを分類し、コントロールが動作できるようにします。
			// もし、MIXERCONTROL_CT_SC_?????? フラグが設定されていれば、コントロールはコントロールサブクラスを示します。
			// もし、MIXERCONTROL_CT_UNIT_?????? フラグが設定されていれば、
			// これはコントロールの Unit タイプメンバを識別します
			BUTTON = 0x21010000,

			//#define MIXERCONTROL_CONTROLTYPE_DECIBELS   (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_DECIBELS)
			// MIXERCONTROL_CONTROLTYPE_DECIBELS は、
			// dBに基づきを数字のコントロールを識別する番号値です。番号のコントロールは、
			// 数値指向のコントロールのラージグループ用の総称的なインターフェースを供給します。
			// 通常アプリケーションは、数字のコントロールが何を供給するかを知っている必要はなく、
			// 通常は解釈のない数字を直接扱うことができます。
			// cMultipleItems メンバの解釈は、ブール値に使われるものと同じです。
			// cMultipleItems を1に、あるいは
			// MIXERCONTROL_CONTROLF_UNIFORM フラグが設定されていれば、
			// コントロールはある程度多くのコントロールの上に単独の均一な数値を適用し、
			// cMultipleItems の値はマルチプルコントロールの数を識別します。
			// dBに基づく数値は、数値の前にいくつかの dB を持ち、サンプルはDwordにスケールされます。
			DECIBELS = 0x30040000,

			//#define MIXERCONTROL_CONTROLTYPE_SIGNED   (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_SIGNED)
			// MIXERCONTROL_CONTROLTYPE_SIGNED は、
			// 符号つきの数によってコントロールに貢献する数のコントロールを識別する番号値です。
			SIGNED = 0x30020000,

			//#define MIXERCONTROL_CONTROLTYPE_UNSIGNED (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_UNSIGNED)
			// MIXERCONTROL_CONTROLTYPE_UNSIGNED は、
			// 符号なしの数によってコントロールに貢献する数のコントロールを識別する番号値です。
			UNSIGNED = 0x30030000,

			//#define MIXERCONTROL_CONTROLTYPE_PERCENT  (MIXERCONTROL_CT_CLASS_NUMBER | MIXERCONTROL_CT_UNITS_PERCENT)
			// MIXERCONTROL_CONTROLTYPE_PERCENT は、
			// パーセント値によってコントロールに貢献する数のコントロールを識別する番号値です。
			PERCENT = 0x30050000,

			//#define MIXERCONTROL_CONTROLTYPE_SLIDER   (MIXERCONTROL_CT_CLASS_SLIDER | MIXERCONTROL_CT_UNITS_SIGNED)
			// スライダーコントロール：直線的で数字ベースのスライダーコントロール。
			// パンコントロール：コントロールはライン、メモリーサーフェイス、メディアソースの訳で音の方向の調整に用いられています。
			//スライダーコントロールの高いボリュームに対応し、範囲の大半の値は分からないようにつなげています。
			// ！！！！ ドライバはこのコントロールを測定単位に値を返して欲しくないとき無視できます！！！！
			SLIDER = 0x40020000,
			// #define MIXERCONTROL_CONTROLTYPE_PAN      (MIXERCONTROL_CONTROLTYPE_SLIDER + 1)

			PAN = (SLIDER + 1),

			// #define MIXERCONTROL_CONTROLTYPE_QSOUNDPAN   (MIXERCONTROL_CONTROLTYPE_SLIDER + 2)
			QSOUNDPAN = (SLIDER + 2),

			// #define MIXERCONTROL_CONTROLTYPE_FADER    (MIXERCONTROL_CT_CLASS_FADER | MIXERCONTROL_CT_UNITS_UNSIGNED)
			FADER = 0x50030000,
			// #define MIXERCONTROL_CONTROLTYPE_VOLUME (MIXERCONTROL_CONTROLTYPE_FADER + 1)
			//	
			// フェーダーコントロールは、一般的な直線的なスライダーコントロールです。
			// バランス、バイト、トレブルをコントロールします。
			// 数値ベースのコントロールをフェードさせるボリュームは、
			// デジタルデータハーフストリームのボリュームをうっすらと変える部分とコントロールを示します。
			// ドライバーは、この単位に値を返す必要がないため、このコントロールを無視してよい
			VOLUME = (FADER + 1),

			// #define MIXERCONTROL_CONTROLTYPE_BASS (MIXERCONTROL_CONTROLTYPE_FADER + 2)
			BASS = (FADER + 2),

			// #define MIXERCONTROL_CONTROLTYPE_TREBLE    (MIXERCONTROL_CONTROLTYPE_FADER + 3)
			TREBLE = (FADER + 3),

			// #define MIXERCONTROL_CONTROLTYPE_EQUALIZER   (MIXERCONTROL_CONTROLTYPE_FADER + 4)
			EQUALIZER = (FADER + 4),

			// #define MIXERCONTROL_CONTROLTYPE_SINGLESELECT (MIXERCONTROL_CT_CLASS_LIST | MIXERCONTROL_CT_SC_LIST_SINGLE | MIXERCONTROL_CT_UNITS_BOOLEAN)
			SINGLESELECT = 0x70010000,

			// #define MIXERCONTROL_CONTROLTYPE_MUX    (MIXERCONTROL_CONTROLTYPE_SINGLESELECT + 1)
			MUX = (SINGLESELECT + 1),

			// #define MIXERCONTROL_CONTROLTYPE_MULTIPLESELECT (MIXERCONTROL_CT_CLASS_LIST | MIXERCONTROL_CT_SC_LIST_MULTIPLE | MIXERCONTROL_CT_UNITS_BOOLEAN)
			MULTIPLESELECT = 0x71010000,

			// #define MIXERCONTROL_CONTROLTYPE_MIXER    (MIXERCONTROL_CONTROLTYPE_MULTIPLESELECT + 1)
			MIXER = (MULTIPLESELECT + 1),

			// #define MIXERCONTROL_CONTROLTYPE_MICROTIME  (MIXERCONTROL_CT_CLASS_TIME | MIXERCONTROL_CT_SC_TIME_MICROSECS | MIXERCONTROL_CT_UNITS_UNSIGNED)
			MICROTIME = 0x60030000,

			// #define MIXERCONTROL_CONTROLTYPE_MILLITIME  (MIXERCONTROL_CT_CLASS_TIME | MIXERCONTROL_CT_SC_TIME_MILLISECS | MIXERCONTROL_CT_UNITS_UNSIGNED)
			MILLITIME = 0x61030000

		}
		/// <summary>
		/// The class, subclass and units fields occupy separate bit ranges: bits 28–31, 24–27 and
		/// 16–23. A control type is their OR plus a small offset. For example, MUX = 0x70000000 |
		/// 0x00010000 + 1 = 0x70010001.
		/// </summary>
		public enum MIXERCONTROL_CT_CLASS : uint
		{
			MASK = 0xF0000000,
			CUSTOM = 0x00000000,
			METER = 0x10000000,
			SWITCH = 0x20000000,
			NUMBER = 0x30000000,
			SLIDER = 0x40000000,
			FADER = 0x50000000,
			TIME = 0x60000000,
			LIST = 0x70000000,
			/// <summary>
			/// Several subclass names share the value 0 or 0x01000000. The meaning of a subclass
			/// depends on the class it is combined with.
			/// </summary>
			MIXERCONTROL_CT_SUBCLASS_MASK = 0x0F000000,
			MIXERCONTROL_CT_SC_SWITCH_BOOLEAN = 0x00000000,
			MIXERCONTROL_CT_SC_SWITCH_BUTTON = 0x01000000,
			MIXERCONTROL_CT_SC_METER_POLLED = 0x00000000,
			MIXERCONTROL_CT_SC_TIME_MICROSECS = 0x00000000,
			MIXERCONTROL_CT_SC_TIME_MILLISECS = 0x01000000,
			MIXERCONTROL_CT_SC_LIST_SINGLE = 0x00000000,
			MIXERCONTROL_CT_SC_LIST_MULTIPLE = 0x01000000,
			/// <summary>
			/// Masking with 0x00FF0000 extracts the units. For example, 0x50030001 &amp; 0x00FF0000
			/// = 0x00030000, which means unsigned.
			/// </summary>
			MIXERCONTROL_CT_UNITS_MASK = 0x00FF0000,
			MIXERCONTROL_CT_UNITS_CUSTOM = 0x00000000,
			MIXERCONTROL_CT_UNITS_BOOLEAN = 0x00010000,
			MIXERCONTROL_CT_UNITS_SIGNED = 0x00020000,
			MIXERCONTROL_CT_UNITS_UNSIGNED = 0x00030000,
			MIXERCONTROL_CT_UNITS_DECIBELS = 0x00040000,
			MIXERCONTROL_CT_UNITS_PERCENT = 0x00050000,
		}

		//-----------------------------------------
		//
		//	ミキサー関数が返す特定のコントロール値を識別
		//
		//	#define MIXER_GETCONTROLDETAILSF_VALUE   (0x00000000L)
		//	#define MIXER_GETCONTROLDETAILSF_LISTTEXT (0x00000001L)
		//
		//	#define MIXER_GETCONTROLDETAILSF_QUERYMASK (0x0000000FL)
		//
		//-----------------------------------------
		public enum MIXER_GETCONTROLDETAILSFLAG : int
		{
			// メンバー値
			VALUE = 0x00000000,
			/// <summary>
			/// LISTTEXT fills MIXERCONTROLDETAILS_LISTTEXT entries with item names instead of
			/// values.
			/// </summary>
			LISTTEXT = 0x00000001,
			QUERYMASK = 0x0000000F
		}
		//-----------------------------------------
		//
		//	ミキサー関数が返す特定の LINECONTROLS値を識別
		//
		//	#define MIXER_GETLINECONTROLSF_ALL    (0x00000000L)
		//	#define MIXER_GETLINECONTROLSF_ONEBYID   (0x00000001L)
		//	#define MIXER_GETLINECONTROLSF_ONEBYTYPE (0x00000002L)
		//
		//	#define MIXER_GETLINECONTROLSF_QUERYMASK (0x0000000FL)
		//
		//-----------------------------------------
		public enum MIXER_GETLINECONTROLSFLAG : int
		{
			// メンバー値
			ALL = 0x00000000,
			/// <summary>
			/// ONEBYID reads dwControlID and ONEBYTYPE reads dwControlType, the two overlapping
			/// fields at offset 8.
			/// </summary>
			ONEBYID = 0x00000001,
			ONEBYTYPE = 0x00000002,
			QUERYMASK = 0x0000000F
		}
		//-----------------------------------------
		//
		//	ミキサー関数が返す特定の SetControlDetails値を識別
		//
		//	#define MIXER_SETCONTROLDETAILSF_VALUE   (0x00000000L)
		//	#define MIXER_SETCONTROLDETAILSF_CUSTOM   (0x00000001L)
		//
		//	#define MIXER_SETCONTROLDETAILSF_QUERYMASK (0x0000000FL)
		//
		//-----------------------------------------
		public enum MIXER_SETCONTROLDETAILSFLAG : int
		{
			// メンバー値
			VALUE = 0x00000000,
			/// <summary>
			/// CUSTOM is the mode that uses hwndOwner. The select code uses VALUE.
			/// </summary>
			CUSTOM = 0x00000001,
			QUERYMASK = 0x0000000F
		}
		//-----------------------------------------
		//
		//	ミキサーオブジェクトフラッグ
		//	
		//	#define MIXER_OBJECTF_HANDLE  0x80000000L
		//	#define MIXER_OBJECTF_MIXER   0x00000000L
		//	#define MIXER_OBJECTF_HMIXER   (MIXER_OBJECTF_HANDLE|MIXER_OBJECTF_MIXER)
		//	#define MIXER_OBJECTF_WAVEOUT   0x10000000L
		//	#define MIXER_OBJECTF_HWAVEOUT   (MIXER_OBJECTF_HANDLE|MIXER_OBJECTF_WAVEOUT)
		//	#define MIXER_OBJECTF_WAVEIN   0x20000000L
		//	#define MIXER_OBJECTF_HWAVEIN   (MIXER_OBJECTF_HANDLE|MIXER_OBJECTF_WAVEIN)
		//	#define MIXER_OBJECTF_MIDIOUT   0x30000000L
		//	#define MIXER_OBJECTF_HMIDIOUT   (MIXER_OBJECTF_HANDLE|MIXER_OBJECTF_MIDIOUT)
		//	#define MIXER_OBJECTF_MIDIIN   0x40000000L
		//	#define MIXER_OBJECTF_HMIDIIN   (MIXER_OBJECTF_HANDLE|MIXER_OBJECTF_MIDIIN)
		//	#define MIXER_OBJECTF_AUX    0x50000000L
		//
		//-----------------------------------------
		public enum MIXER_OBJECTFLAG : uint
		{
			/// <summary>
			/// The high bit marks the first argument of a mixer call as an open handle rather than
			/// a device ID. The remaining values in bits 28–30 name the device kind it belongs to.
			/// </summary>
			HANDLE = 0x80000000,

			MIXER = 0x00000000,
			/// <summary>
			/// HMIXER equals HANDLE because MIXER is 0. The calls in this class pass HANDLE with
			/// their query flags.
			/// </summary>
			HMIXER = (HANDLE | MIXER),

			WAVEOUT = 0x10000000,
			HWAVEOUT = (HANDLE | WAVEOUT),

			WAVEIN = 0x20000000,
			HWAVEIN = (HANDLE | WAVEIN),

			MIDIOUT = 0x30000000,
			HMIDIOUT = (HANDLE | MIDIOUT),

			MIDIIN = 0x40000000,
			HMIDIIN = (HANDLE | MIDIIN),

			/// <summary>
			/// AUX has no handle form because it has no HANDLE combination here.
			/// </summary>
			AUX = 0x50000000
		}


		// cbStruct  このデータ構造のサイズ（バイト）
		// dwControlID この構造体参照されるコントロールの識別子。
		//   mixerGetControlDetails と mixerSetControlDetails のとき、
		//   dwControlID は、cbStruct メンバの値によって判断される構造の終わりを超えてはいけない値へ
		//   設定されなければなりません。
		// cChannels このコントロールに設定されているチャネルの数。
		//   ブール値のコントロールのほとんどにおいて、
		//   dwControlType フィールドの値が MIXERCONTROL_CONTROLTYPE_ONOFF あるいは
		//   MIXERCONTROL_CONTROLTYPE_MUTE ならば、ミキサーデバイスはどのように値を適用しているか、
		//   また MIXERCONTROL_CONTROLF_UNIFORM フラグとして MIXERCONTROL_CONTROLF_UNIFORM サラグ
		//   cChannels メンバを互換的に dwControlType および fdwControl メンバフィールドに設定しています。
		//   MIXERCONTROL_CONTROLF_UNIFORM フラグが設定されていれば、
		//   ドライバはブール値をこのコントロールに設定されているチャネルすべてにアタッチします。
		//
		//   このコントロールが mono derivative type の場合、MIXERCONTROL_CONTROLTYPE_MONO
		//   cChannels メンバはミキサーデバイスによって設定されているチャネルの数をおさめています、
		//   しかしここでは、各チャネルはブール値です。
		//
		//   dwControlType メンバフィールドが MIXERCONTROL_CONTROLTYPE_MONO 以外は、
		//   また、 MIXERCONTROL_CONTROLF_UNIFORM でない場合は、
		//   cChannels メンバの値はドライバによって使用されている MIXERCONTROL_CHANNEL_BOOLEAN
		//   の配列を処理し、各 MIXERCONTROLDETAILS_BOOLEAN がマルチプルチャンネルのコントロールの
		//   チャンネルの1つと一致する場合は，配列を処理します。
		//
		//   cChannels メンバが1の場合、代わりの使用は、 multiple-select control を処理します。
		//
		// cMultipleItems = cbDetails x paDetails
		//   この構造によって定義されているサイズ付きの cBuffers メンバによって定義されている配列を含む、
		//   アプリケーションから分け与えられるバッファーへのポインター。
		//   したがって、バッファー中でサンプルデータとして利用可能なものをブール値の ミキサーコントロール の
		//   reportsそれ故ドライバはそうすることができます。
		//   ただし、99.9 とカーネルモード ドライバ（KMD）通常測定単位での解釈は
		//   「和音を読み出せなければならないことを言ってすべき」意味の
		//   サンプルデータの中のリードグループです。

		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
		public struct MIXERCONTROLDETAILS
		{
			/// <summary>
			/// Packed to 1 byte like the native struct. hwndOwner and cMultipleItems are a union
			/// as wide as a pointer at offset 12, so cbDetails and paDetails follow it at 16 and 20
			/// in a 32-bit process and at 20 and 24 in a 64-bit one. The list and select code
			/// write cMultipleItems, while hwndOwner belongs only to the CUSTOM set mode.
			/// </summary>
			public UInt32 cbStruct;			// size in bytes of MIXERCONTROLDETAILS
			public UInt32 dwControlID;		// control id to get/set details on
			public UInt32 cChannels;		// number of channels in paDetails array
			public IntPtr hwndOwner;		// for MIXER_SETCONTROLDETAILSF_CUSTOM
			/// <summary>
			/// This is stored in hwndOwner, so writing either one overwrites the other.
			/// </summary>
			public UInt32 cMultipleItems { get { return (UInt32)(long)hwndOwner; } set { hwndOwner = (IntPtr)(long)value; } }	// if _MULTIPLE, the number of items per channel
			public UInt32 cbDetails;		// size of _one_ details_XX struct
			public IntPtr paDetails;		// pointer to array of details_XX structs

		}
		//-----------------------------------------
		//
		// MIXERLINE 構造度は1つのミキサーラインについての情報を含んでいます
		// #define MIXERLINE_LINEF_ACTIVE   0x00000001L
		// #define MIXERLINE_LINEF_DISCONNECTED 0x00008000L
		// #define MIXERLINE_LINEF_SOURCE   0x80000000L
		//
		//-----------------------------------------

		// cbStruct このデータ構造のサイズ (バイト)。
		//  サイズは、利用可能な構造メンバのすべてをアクセスするのに十分なものでなければなりません。
		//  しかしながら、cbStructで表される全体の構造はドライバが集積バッファーを用いて記録する
		//  未サポートの情報を含むには広過ぎてはいけません。
		//
		// dwDestination 指定した MIXERLINE 構造のディスティネーションインデックスを含んでいます。
		//  ミキサーラインのディスティネーションは、ミキサーデバイス内でのオーディオ切断先です。
		//  
		// dwSource メンバはもしあるなら指定された MIXERLINE 構造のソースインデックスを含んでいます。
		//  ミキサーラインのソースは、、ミキサーデバイスでのオーディオ着信部分です。
		//
		// dwLineID は MIXERLINE 構造のディネーションおよびソースインデックスのようなコントロールで
		//  指定します。
		//
		// fdwLine MIXERLINE 構造の状態フラグを含んでいます。
		//  オーディオソースラインをポイントする MIXERLINE 構造は、
		//  MIXERLINE_LINEF_SOURCE ビットを設定しています。そうでなければ、フラグは0に等しくなってます。
		//  デバイス特有のフラグ（MIXERLINE_LINEF_ACTIVE のような）は、 fdwLine メンバのビットから
		//  (0, 1, 2, 3, 4, 5, 6...UINT_MAX - 16)の範囲開始によって定義されます。
		//  標準のフラグは、fdwLine メンバの高位部の15ビットを取っておきます。
		//  現時点で定義したラインステータスフラッグは、
		//  MIXERLINE_LINEF_ACTIVE および MIXERLINE_LINEF_DISCONNECTED.です。
		//
		// dwUser メンバフィールドはドライバから利用できません。
		//  アプリケーションが dwUser を使用するとき、そのドライバが値をおぼえていて、
		//  比較をして、取り戻します。
		//
		// dwComponentType はオーディオ経路の部分から特性をラインオブジェクトへ置くのに
		//  ミキサー機構が利用できるディスティネーションおよびソースコンポーネントタイププログラムを
		//  全体にわたりディスティネーションおよびソースコンポーネント形式から具体的な値を戻す
		//  識別フラグセットを（この処理がマルチメディアファンクションを使用する）SDKヘッダーファイルに
		//  定義します。この SDK の将来のバージョンではユーザーはより多くのラインタイプを使用できます。
		//
		// cChannels メンバは、このラインがデジタルオーディオチャネルに関連する最大の数
		//  送ります。または、受け取ります。このラインが送るチャネルの数はこのラインで受信する
		//  チャネルの数と必ずしも一致しません。なぜならチャネルは全ての動的な結線なので
		//  ミキサーデバイスの機能でオーディオを取り扱います。cChannel フィールドの値は1よりも
		//  小さくてはいけません。
		//
		// cConnections ディスティネーションラインにおいてのメンバフィールドは、
		//  ミキサーディバイスの設定されていないソースへのソースラインの数用の最大の
		//  カタログを含みます（結線）。cConnections  フィールドの値は、
		//  情報を要求されたライン recieve の一番の数より小さくならないのと同じぐらい大きくならないけれども、
		//  ソースラインのこのメンバによって戻された値は data.Thereforeはこのソースラインから
		//  辿り着くことができるミキサー送りのパスの数を利用できません。
		//
		// cControl メンバは、ライン用のコントロールの一番の数用のカタログを ミキサー
		//  デバイスが設定することを含みます。cControl メンバの値が0である場合、
		//  ミキサーデバイスはチャネルに関わるコントロールを持ちません。
		//
		// szShortName メンバは、ミキサーラインを識別する短い null-terminated 文字列を含みます。
		//  文字列は GUI 環境において短い表現には適しているけれども、多くの最初のローバーの
		//  キーボードに負けない文字の中での表現には充分です。
		//
		// szName は、そのタイプからミキサーラインを識別する null-terminateds 文字列を含みます。
		//  標準として使われる文字列はビジーではないという論調であるので、
		//  忙しい標準ではないライン用のこの規則を阻止しないならば、ドライバによって供給されます。
		//  
		// target メンバーは特定のオーディオターゲットデバイスを持つ個々のコンポーネントへの
		//  ライン合致を含みます。
		//  
		// fadwTarget フィールドが MIXERLINE_TARGETTYPE_UNDEFINED 以外の場合に、
		//  target メンバは次の条件を満します。
		//  - dwDastination メンバフィールドによって指定されているディスティネーションラインについて、
		//   他のディスティネーションラインは standaedized migoonent type
		//   （MIXERLINE_COMPONENTTYPE_DST_SPEAKERS と MIXERLINE_COMPONENTTYPE_DST_HEADPHONES のように）
		//   を用います。一般的に、同じ standardized ディストネーションコンポーネントタイプを用います。
		//  - そのタイプ用のデバイス特化が名称によって指定されています（「ヘッドフォン」や
		//   「ローカルスピーカー」のような）登録のキーバリューからの名称を利得コンポーネントシンボルを置きます。
		//  - リアルタイムデバイスの Global-unique 識別子を供給されます。そのデバイスは、
		//   waveform-output や waveform-input やデバイスのようにより更に特化せられます。
		//   この識別子は、製造者の ID (MID) と、その製造者のプロダクション ID (PID) と、
		//   そのデバイスのドライバーのバージョン番号から成り立ち、特定のオーディオデバイスは
		//   少し特化させられます。場合によって、target メンバは多くのターゲットのプロダクト IDs と
		//   バージョンナンバリングと関連しているデバイスを識別するためにドライバによって設定されるかもしれません。
		//   不定の値 (-1 ）の場合は、MID は関わっているすべてのプロダクト IDs とバージョンナンバーを
		//   示すことができます。供給されているミキサー機構の関数は、
		//   ドライババージョンが MAXPNAMELEN（32）ドライバ依存文字よりも長くないことが要求されます
		//   （たとえば、文字列としての比較が必要です）。この強い命令により、アプリケーションは
		//   （制限 (3.1+) 性格にもかかわらず Windows GUI のもとで Samba DAC のように）
		//   よく識別されたオーディオデバイスに訴えることが容易くなり、再び認識する前に
		//   変えられるドライバを集めたに顕著な追加のバージョン情報に訴えることを避けます。
		//-----------------------------------------


		//         MIXERLINE_TARGETTYPE_UNDEFINED 0      
		//         MIXERLINE_TARGETTYPE_WAVEOUT 1
		//         MIXERLINE_TARGETTYPE_WAVEIN 2
		//         MIXERLINE_TARGETTYPE_MIDIOUT 3
		//         MIXERLINE_TARGETTYPE_MIDIIN 4
		//         MIXERLINE_TARGETTYPE_AUX 5		
		//-----------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct MIXERLINETARGET
		{
			/// <summary>
			/// Target type values run from 0 (undefined) to 5 (aux), as listed above.
			/// </summary>
			public UInt32 dwType;                    // MIXERLINE_TARGETTYPE_xxxx
			public UInt32 dwDeviceID;                // target device ID of device type
			public UInt16 wMid;                      // of target device
			public UInt16 wPid;                      // "    "
			public UInt32 vDriverVersion;            // " "
			/// <summary>
			/// A fixed 32-character field, MAXPNAMELEN. The marshaller trims at the first null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
			public string szPname;                   // " "

		}

		/// <summary>
		/// Pack = 2 and the fixed string lengths fix the marshalled size. cbStruct is taken from
		/// Marshal.SizeOf, so the callers always report exactly this layout to winmm.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		internal struct MIXERLINE
		{
			public UInt32 cbStruct;
			public UInt32 dwDestination;
			public UInt32 dwSource;
			public UInt32 dwLineID;
			public UInt32 fdwLine;
			public IntPtr dwUser;
			/// <summary>
			/// This is typed as the component enum, so DST_ and SRC_ values can be set and read
			/// directly. It marshals as a 4-byte int.
			/// </summary>
			public MIXERLINE_COMPONENTTYPE dwComponentType;
			public UInt32 cChannels;
			public UInt32 cConnections;
			public UInt32 cControls;

			/// <summary>
			/// The strings are fixed at 16 and 64 characters in line with MIXER_SHORT_NAME_CHARS
			/// and MIXER_LONG_NAME_CHARS. The marshalled size depends on both.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
			public string szShortName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
			public string szName;

			/// <summary>
			/// The target block is embedded inline, so its size counts towards cbStruct.
			/// </summary>
			public MIXERLINETARGET Target;

		};

		//-----------------------------------------
		//
		// MIXERCAPS 構造体は、ミキサーデバイスの性能についての情報を含む。
		//
		// #define MIXERCAPS_DRIVERVERSION_MAJOR(version) (version >> 8)
		// #define MIXERCAPS_DRIVERVERSION_MINOR(version) (version & 0x00FF)
		//
		//-----------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct MIXERCAPS
		{
			// Product Manufacturer Identifier(MID)
			public Int16 wMid;
			// Product Identifier(PID)
			public Int16 wPid;

			// DriverVersion;
			// 上位8ビット :Version ( Major版とDLL版 )
			// 下位8ビット :Revision ( minor GUI版 )
			// MSD( Most Significant Decimal: 上位Dword ) ：Version 
			// LSD( Least Significant Decimal: 下位Dword ) ：Revision

			public Int32 vDriverVersion;
			// Product name
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			// 実行可能なミキサー機構の関数をビットフラッグするプロダクト
			public Int32 fdwSupport;

			// mixerGetLineInfo( ) で発生するライン接続先番号
			public Int32 cDestinations;

		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Auto)]
		public struct MIXERLINECONTROLS
		{
			[FieldOffset(0)]
			public UInt32 cbStruct;			// size in bytes of MIXERLINECONTROLS
			[FieldOffset(4)]
			public UInt32 dwLineID;			// line id (from MIXERLINE.dwLineID)
			/// <summary>
			/// dwControlID and dwControlType share offset 8. ONEBYID reads the ID and ONEBYTYPE
			/// reads the type, so only the one matching the flag is meaningful.
			/// </summary>
			[FieldOffset(8)]
			public UInt32 dwControlID;		// MIXER_GETLINECONTROLSF_ONEBYID
			[FieldOffset(8)]
			public MIXERCONTROL_CONTROLTYPE dwControlType;	// MIXER_GETLINECONTROLSF_ONEBYTYPE
			[FieldOffset(12)]
			public UInt32 cControls;		// count of controls pmxctrl points to
			[FieldOffset(16)]
			public UInt32 cbmxctrl;			// size in bytes of _one_ MIXERCONTROL
			[FieldOffset(20)]
			public IntPtr pamxctrl;			// pointer to first MIXERCONTROL array
		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct MIXERCONTROLDETAILS_BOOLEAN
		{
			// ブール値の値フィールド。
			//このフィールドが0の場合は各ブール値のコントロールがオフを参照します。
			//フィールドが、0以外の場合、各ブール値のコントロールがオンを参照します。
			//フィールドの値は、各別のブール値のコントロールの文脈から解釈されなければなりません。
			public UInt32 fValue;
		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct MIXERCONTROLDETAILS_LISTTEXT
		{
			// マルチプルチェンジネル・コントロール・リスト用のアイテムの識別を含んでいるアドレス、
			// そのアイテムは identifies をカウントしていた ミキサーコントロール データへのアクセスのために
			// シンボルラインを置きます。
			// dwParam1 フィールドのフォーマットはコントロールタイプメンバによって決められます。
			// 例えば（フィールドが MIXERCONTROL_CONTROLTYPE_CUSTOM タイプをする 場合
			//  dwParam1 フィールドは、カスタムコントロール上にドライバスペシフィックディテールの格納に
			//  利用できます）
			public UInt32 dwParam1;

			// dwParam2  マルチプルチャネルコントロール用のアイテムの第2の識別子の含んでいるアドレス、
			// そのアイテムは id を identifies を アイテムを表現するテキスト値をロックする
			// シンボルラインを置きます。dwParam2 フィールドは、どちらか一方のdwParam1と同様に、
			// こちらが供給された識別子同じ識別子になることができます。
			// それは、 小さな識別子が全ての大きな識別子を扱えるからです。
			// dwParam2 フィールドのフォーマットはコントロールタイプメンバによって決められます。
			// 例えば（フィールドが MIXERCONTROL_CONTROLTYPE_CUSTOM タイプをする 場合
			//  dwParam2 フィールドは、カスタムコントロール上にドライバスペシフィックディテールの格納に
			//  利用できます）
			public uint dwParam2;

			//L"szName" 文字列情報
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
			public string szName;      // text of setting
		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Sequential)]
		public struct MIXERCONTROL
		{
			public UInt32 cbStruct;
			public UInt32 dwControlID;		// unique control id for mixer device
			public UInt32 dwControlType;	// MIXERCONTROL_CONTROLTYPE_xxx
			public UInt32 fdwControl;		// MIXERCONTROL_CONTROLF_xxx
			public UInt32 cMultipleItems;	// if MIXERCONTROL_CONTROLF_MULTIPLE set
			/// <summary>
			/// Without a CharSet the strings marshal as one byte per character: 20 + 16 = 36 for
			/// szName, 36 + 64 = 100 for Bounds, and 100 + 24 = 124 for Metrics. Changing the
			/// character set would move every offset after 20.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
			public string szShortName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
			public string szName;
			/// <summary>
			/// Bounds and Metrics are each 24 bytes, six UInt32 values, so the whole struct
			/// marshals to 148 bytes. This is the size given to winmm as cbmxctrl.
			/// </summary>
			public MIXERCONTROL_BOUNDS Bounds;
			public MIXERCONTROL_METRICS Metrics;
		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Explicit)]
		public struct MIXERCONTROL_BOUNDS
		{
			/// <summary>
			/// lMinimum/lMaximum and dwMinimum/dwMaximum overlay the same 8 bytes. Which view
			/// applies depends on whether the control's unit is signed or unsigned.
			/// </summary>
			[FieldOffset(0)]
			public int lMinimum;
			[FieldOffset(4)]
			public int lMaximum;

			[FieldOffset(0)]
			public uint dwMinimum;
			[FieldOffset(4)]
			public uint dwMaximum;

			/// <summary>
			/// The reserved fields pad the union to 24 bytes so that Metrics lands at offset 124 in
			/// MIXERCONTROL.
			/// </summary>
			[FieldOffset(0)]
			public uint dwReserved1;
			[FieldOffset(4)]
			public uint dwReserved2;
			[FieldOffset(8)]
			public uint dwReserved3;
			[FieldOffset(12)]
			public uint dwReserved4;
			[FieldOffset(16)]
			public uint dwReserved5;
			[FieldOffset(20)]
			public uint dwReserved6;
		}
		//-----------------------------------------
		[StructLayout(LayoutKind.Explicit)]
		public struct MIXERCONTROL_METRICS
		{
			/// <summary>
			/// cSteps and cbCustomData overlay offset 0. Only one of them is meaningful for a given
			/// control type.
			/// </summary>
			[FieldOffset(0)]
			public uint cSteps;			// number of steps between lMinimum and lMaximum

			[FieldOffset(0)]
			public uint cbCustomData;		// size in bytes of the custom data

			/// <summary>
			/// The reserved fields keep the union at 24 bytes, the size the native structure
			/// reserves.
			/// </summary>
			[FieldOffset(0)]
			public uint dwReserved1;
			[FieldOffset(4)]
			public uint dwReserved2;
			[FieldOffset(8)]
			public uint dwReserved3;
			[FieldOffset(12)]
			public uint dwReserved4;
			[FieldOffset(16)]
			public uint dwReserved5;
			[FieldOffset(20)]
			public uint dwReserved6;
		}
		#endregion

		#region *** DLL から参照するメソッドの定義 ***
		//-----------------------------------------
		//
		//	DLL から参照するメソッドの定義
		//
		//-----------------------------------------

		// ミキサー デバイスを開きます。
		[DllImport("winmm.dll")]
		public static extern int mixerOpen(out IntPtr phmx, IntPtr pMxId,
			IntPtr dwCallback, IntPtr dwInstance, MIXER_OBJECTFLAG fdwOpen);

		// ミキサー デバイスの 1 本のオーディオ ライン（アナログの場合はリード線のような）
		// に関連するさまざまな情報を返します。
		[DllImport("winmm.dll")]
		internal static extern int mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, UInt32 fdwInfo);
		//hmxobj		様々な種類のハンドルが可能
		// fdwInfo	open flags ORed with MIXER_GETLINEINFOF_*
		//		MIXER_GETLINEINFOF_DESTINATION - use dwDestination
		//		MIXER_GETLINEINFOF_SOURCE - use dwDestination and dwSource
		//		MIXER_GETLINEINFOF_LINEID - use dwLineID
		//		MIXER_GETLINEINFOF_COMPONENTTYPE - use dwComponentType
		//		MIXER_GETLINEINFOF_TARGETTYPE - use Target

		// ミキサー デバイスを閉じます
		[DllImport("winmm.dll")]
		public static extern int mixerClose(IntPtr hmx);

		// 指定されたオーディオ ライン（line）に関連付けられているすべてのコントロール（コンポーネント） 
		// のパラメータを返します。
		[DllImport("winmm.dll")]
		public static extern int mixerGetLineControls(IntPtr hmxobj,
			ref MIXERLINECONTROLS pmxlc, UInt32 fdwControls);

		// オーディオ ライン上にある特定のコントロールの現在のステータス、
		// またはコントロールで利用できるすべてのリストのテキストを取得します。

		// hmxobj_void32	Handle of the mixer device object
		// MIXERCONTROLDETAILS FAR *lpmxcd,	
		// MIXER_GETCONTROLDETAILSF_LISTTEXT	Control details

		[DllImport("winmm.dll")]
		public static extern int mixerGetControlDetails(IntPtr hmxobj,
			ref MIXERCONTROLDETAILS pmxcd, UInt32 fdwDetailsmixer);

		// ソフトウェア アプリケーションが、新しいオーディオ ステータスを、
		// ミキサー デバイス上の特定のコントロールに設定することを可能にします。

		// hmxobj_void32	Handle of the mixer device object
		// MIXERCONTROLDETAILS FAR *lpmxcd,
		// ステートメンバは、コントロール詳細に基づいて起動するわけではありません。

		// MIXER_SETCONTROLDETAILSF_CUSTOM	Set custom parameters
		// MIXER_SETCONTROLDETAILSF_VALUE	Set all details

		[DllImport("winmm.dll")]
		public static extern int mixerSetControlDetails(IntPtr hmxobj,
			ref MIXERCONTROLDETAILS pmxcd, UInt32 fdwDetails);

		// 特定のミキサー デバイスのプロダクト名、ソフトウェア ドライバのバージョン、
		// コントロールの数、サポートされている機能といった性能に関する情報を返します

		// uMxId_void32	Mixer ID
		// MIXERCAPS FAR *pmxcaps,
		// cbmxcaps_void32	Structure skeleton

		[DllImport("winmm.dll", CharSet = CharSet.Ansi)]
		public static extern int mixerGetDevCaps(
			int uMxId, ref MIXERCAPS pmxcaps, int cbmxcaps);

		// システムに搭載されているミキサー デバイスの数を返します。

		[DllImport("winmm.dll", SetLastError = true)]
		public static extern int mixerGetNumDevs();

		#endregion

		#region *** メンバー変数の定義 ***
		//-----------------------------------------
		//
		// メンバー変数の定義
		//
		//-----------------------------------------
		private IntPtr m_hMixer;
		/// <summary>
		/// The line ID of the DST_WAVEIN destination, set each time the MUX control is looked up.
		/// </summary>
		private UInt32 m_dwLineID;
		/// <summary>
		/// The ID of the MUX control on that line. It is passed as dwControlID to every get and set
		/// call.
		/// </summary>
		private UInt32 m_dwSelectControlID;
		/// <summary>
		/// The item count of the MUX control. It sizes every details buffer and bounds every loop
		/// over items.
		/// </summary>
		private UInt32 m_dwMultipleItems;
		/// <summary>
		/// This is written only by FindControl and read only by SelectControl().
		/// </summary>
		private UInt32 m_dwIndex;
		/// <summary>
		/// This holds the message of the last caught exception. Every public operation except Open
		/// and Close calls ClearLastError first, which empties it.
		/// </summary>
		public string m_last_error = string.Empty;
		/// <summary>
		/// This is set from every winmm call made by the list and select methods, so it always
		/// reflects the most recent call, successful or not.
		/// </summary>
		public MMErrors m_last_error_code = MMErrors.MMSYSERR_NOERROR;
		#endregion

		#region *** メソッドの定義 ***
		//-----------------------------------------
		//
		// メソッドの定義
		//
		//-----------------------------------------
		//コンストラクター -----------------------------------------
		public Mixer()
		{
			try
			{
				// m_hMixer is always zero in a new instance, so Open always runs. Any exception
				// and the returned error code are discarded. A failed open shows up only later, as
				// null or false results and the values in m_last_error and m_last_error_code.
				if (m_hMixer == IntPtr.Zero)
				{
					// ミキサーオブジェクトをオープンする
					Open();
				}
			}
			catch
			{
			}
		}
		//デストラクター -----------------------------------------
#pragma warning disable CA1063
		public virtual void Dispose()
#pragma warning restore CA1063
		{
			try
			{
				// Dispose closes the handle only if it is still open, so calling Dispose twice, or
				// after Close, does nothing more.
				if (m_hMixer != IntPtr.Zero)
				{	// ミキサーオブジェクトをクローズする
					Close();
				}
			}
			catch
			{
			}
		}
		//Open -----------------------------------------
		public MMErrors Open()
		{
			// This stays MMSYSERR_ERROR unless the early return is taken or winmm supplies a code.
			MMErrors err_num = MMErrors.MMSYSERR_ERROR;
			try
			{
				if (m_hMixer != IntPtr.Zero)
				{
					// 既にオープンしていれば成功とする
					return MMErrors.MMSYSERR_NOERROR;
				}

				// This clears the field before the out parameter fills it. The early return above
				// guarantees it was already zero here.
				m_hMixer = IntPtr.Zero;
				// The MIXER flag makes winmm take IntPtr.Zero as mixer ID 0, the first mixer
				// device. No callback is registered, so line changes are not reported.
				err_num = (MMErrors)mixerOpen(out m_hMixer, 
					IntPtr.Zero,
					IntPtr.Zero,
					IntPtr.Zero, 
					MIXER_OBJECTFLAG.MIXER);

				// Open builds the control list straight away so that m_dwLineID,
				// m_dwSelectControlID and m_dwMultipleItems are filled before any Select call. If
				// the list cannot be built, the code from that step replaces the mixerOpen result;
				// a failed mixerOpen keeps its own code.
				if (err_num == MMErrors.MMSYSERR_NOERROR && GetControlList() == null)
				{
					//エラー
					err_num = m_last_error_code;
				}
			}
			catch (Exception ex)
			{
				err_num = MMErrors.MMSYSERR_ERROR;
				m_last_error = ex.Message;
			}
			return err_num;
		}
		//Close -----------------------------------------
		public MMErrors Close()
		{
			MMErrors err_num = MMErrors.MMSYSERR_ERROR;
			try
			{
				if (m_hMixer == IntPtr.Zero)
				{
					// 既にクローズしていれば成功とする
					return MMErrors.MMSYSERR_NOERROR;
				}

				err_num = (MMErrors)mixerClose(m_hMixer);

				// The handle is cleared only when winmm confirms the close. After a failed close
				// m_hMixer still holds it, so Close or Dispose can try again.
				if (err_num == MMErrors.MMSYSERR_NOERROR)
				{
					m_hMixer = IntPtr.Zero;
				}
			}
			catch (Exception ex)
			{
				m_last_error = ex.Message;
				err_num = MMErrors.MMSYSERR_ERROR;
			}
			return err_num;
		}
		//エラー情報をクリアする -----------------------------------------
		public void ClearLastError()
		{
			m_last_error = string.Empty;
			m_last_error_code = MMErrors.MMSYSERR_NOERROR;
		}
		//エラー情報を取得する -----------------------------------------
		public MMErrors GetLastErrorCode()
		{
			return m_last_error_code;
		}
		//エラー情報を取得する -----------------------------------------
		public string GetLastError()
		{
			return m_last_error;
		}
		//コントロールリストを作成する -----------------------------------------
		public ControlList[] GetControlList()
		{
			// This returns one entry per item of the recording destination's MUX control, or null
			// on failure. It clears the last error first and updates the cached line ID, control
			// ID and item count.
			ControlList[] list = null;
			IntPtr pList_mixercontrol = IntPtr.Zero;
			IntPtr pmxcdMultipleItems = IntPtr.Zero;
			try
			{
				// エラー情報のクリア
				ClearLastError();

				if (m_hMixer == IntPtr.Zero)
				{	// ミキサーがオープンされていなければNG
					return null;
				}

				MIXERLINE pmxl = new MIXERLINE();
				pmxl.cbStruct = (uint)Marshal.SizeOf(pmxl);
				pmxl.dwComponentType = MIXERLINE_COMPONENTTYPE.DST_WAVEIN;

				// The assignment both records the winmm result in m_last_error_code and yields it
				// for the check below. After a successful call, m_last_error_code stays
				// MMSYSERR_NOERROR.
				MMErrors err_num = (m_last_error_code = (MMErrors)mixerGetLineInfo(
					m_hMixer, ref pmxl, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETLINEINFO.COMPONENTTYPE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"GetControlList():" +
						"WAVEIN録音コンポーネントのディスティネーションライン番号取得エラー=" +
						m_last_error_code);
				}

				//対応するディスティネーションラインを記録する
				m_dwLineID = pmxl.dwLineID;

				MIXERLINECONTROLS pmxlc = new MIXERLINECONTROLS();
				pmxlc.cbStruct = (uint)Marshal.SizeOf(pmxlc);
				pmxlc.dwLineID = m_dwLineID;
				// ONEBYTYPE reads dwControlType, which shares offset 8 with dwControlID, and asks
				// for just one control. That is why cControls is 1 and only one MIXERCONTROL is
				// allocated.
				pmxlc.dwControlType = MIXERCONTROL_CONTROLTYPE.MUX;
				pmxlc.cControls = 1;
				pList_mixercontrol = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MIXERCONTROL)));
				pmxlc.pamxctrl = pList_mixercontrol;
				pmxlc.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));

				err_num = (m_last_error_code = (MMErrors)mixerGetLineControls(
					m_hMixer, ref pmxlc, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETLINECONTROLSFLAG.ONEBYTYPE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"GetControlList():" +
						"録音コントロール情報取得(MIXERCONTROL構造体)エラー=" +
						m_last_error_code);
				}

				// The MUX control ID and its item count are cached in fields. GetCurrentControl
				// and both SelectControl overloads reuse them, so every call to this method
				// refreshes what they act on.
				MIXERCONTROL ctrl = (MIXERCONTROL)Marshal.PtrToStructure(pList_mixercontrol, typeof(MIXERCONTROL));
				m_dwSelectControlID = ctrl.dwControlID;
				m_dwMultipleItems = ctrl.cMultipleItems;

				// This holds one MIXERCONTROLDETAILS_LISTTEXT per MUX item. If the count is 0,
				// zero bytes are requested, the loop below never runs, and an empty array is
				// returned rather than null.
				pmxcdMultipleItems = Marshal.AllocHGlobal(
					(int)(m_dwMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT))));

				MIXERCONTROLDETAILS pmxcd = new MIXERCONTROLDETAILS();
				pmxcd.cbStruct = (uint)Marshal.SizeOf(pmxcd);
				pmxcd.dwControlID = m_dwSelectControlID;
				// For list text a single channel is used. winmm then expects cMultipleItems
				// entries, each cbDetails bytes long, at paDetails.
				pmxcd.cChannels = 1;
				pmxcd.cMultipleItems = m_dwMultipleItems;
				pmxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT));
				pmxcd.paDetails = pmxcdMultipleItems;

				// LISTTEXT asks for the name of each MUX item instead of its on/off value.
				err_num = (m_last_error_code = (MMErrors)mixerGetControlDetails(
					m_hMixer, ref pmxcd, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETCONTROLDETAILSFLAG.LISTTEXT));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"GetControlList():" +
						"録音コントロール情報取得（各アイテム情報）エラー=" +
						m_last_error_code);
				}

				// Array position, index and MUX item order are the same, so list[i].index can be
				// written back as the selection position.
				list = new ControlList[m_dwMultipleItems];
				for (UInt32 i = 0; i < m_dwMultipleItems; ++i)
				{
					MIXERCONTROLDETAILS_LISTTEXT controlDetailsListText =
						(MIXERCONTROLDETAILS_LISTTEXT)Marshal.PtrToStructure(
						(IntPtr)((long)pmxcdMultipleItems + (Marshal.SizeOf(
						typeof(MIXERCONTROLDETAILS_LISTTEXT)) * i)),
						typeof(MIXERCONTROLDETAILS_LISTTEXT));

					list[i] = new ControlList();
					list[i].index = (int)i;
					list[i].name = controlDetailsListText.szName;
				}
			}
			catch (Exception ex)
			{
				m_last_error = ex.Message;
				// Any failure, whether a winmm error or a marshalling exception, returns null. The
				// text is in m_last_error and the winmm code in m_last_error_code.
				list = null;
			}
			finally
			{
				// The finally block frees both unmanaged buffers whether the method returns
				// normally, returns early or throws. Each pointer is freed only if it was
				// allocated.
				if (pmxcdMultipleItems != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pmxcdMultipleItems);
				}
				if (pList_mixercontrol != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pList_mixercontrol);
				}
			}
			return list;
		}
		//任意のミキサーコンポーネントを録音コンポーネントとして選択する -----------------------------------------
		public bool FindControl(MIXERLINE_COMPONENTTYPE SrcType)
		{
			bool ret = false;
			IntPtr pList_mixercontrol = IntPtr.Zero;
			IntPtr pmxcdMultipleItems = IntPtr.Zero;
			try
			{
				// エラー情報のクリア
				ClearLastError();

				if (m_hMixer == IntPtr.Zero)
				{	// ミキサーがオープンされていなければNG
					return false;
				}

				MIXERLINE pmxl = new MIXERLINE();
				pmxl.cbStruct = (uint)Marshal.SizeOf(pmxl);
				pmxl.dwComponentType = MIXERLINE_COMPONENTTYPE.DST_WAVEIN;

				// This looks up the recording destination line in the same way as GetControlList:
				// a mixer handle plus lookup by component type DST_WAVEIN.
				MMErrors err_num = (m_last_error_code = (MMErrors)mixerGetLineInfo(
					m_hMixer, ref pmxl, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETLINEINFO.COMPONENTTYPE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"FindControl():" +
						"WAVEIN録音コンポーネントのディスティネーションライン番号取得エラー=" +
						m_last_error_code);
				}

				//対応するディスティネーションラインを記録する
				m_dwLineID = pmxl.dwLineID;

				MIXERLINECONTROLS pmxlc = new MIXERLINECONTROLS();
				pmxlc.cbStruct = (uint)Marshal.SizeOf(pmxlc);
				pmxlc.dwLineID = m_dwLineID;
				pmxlc.dwControlType = MIXERCONTROL_CONTROLTYPE.MUX;
				pmxlc.cControls = 1;
				pList_mixercontrol = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MIXERCONTROL)));
				pmxlc.pamxctrl = pList_mixercontrol;
				pmxlc.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));

				err_num = (m_last_error_code = (MMErrors)mixerGetLineControls(
					m_hMixer, ref pmxlc, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETLINECONTROLSFLAG.ONEBYTYPE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"FindControl():" +
						"録音コントロール情報取得(MIXERCONTROL構造体)エラー=" +
						m_last_error_code);
				}

				MIXERCONTROL ctrl = (MIXERCONTROL)Marshal.PtrToStructure(pList_mixercontrol, typeof(MIXERCONTROL));
				m_dwSelectControlID = ctrl.dwControlID;
				m_dwMultipleItems = ctrl.cMultipleItems;

				pmxcdMultipleItems = Marshal.AllocHGlobal(
					(int)(m_dwMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT))));

				MIXERCONTROLDETAILS pmxcd = new MIXERCONTROLDETAILS();
				pmxcd.cbStruct = (uint)Marshal.SizeOf(pmxcd);
				pmxcd.dwControlID = m_dwSelectControlID;
				pmxcd.cChannels = 1;
				pmxcd.cMultipleItems = m_dwMultipleItems;
				pmxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT));
				pmxcd.paDetails = pmxcdMultipleItems;

				err_num = (m_last_error_code = (MMErrors)mixerGetControlDetails(
					m_hMixer, ref pmxcd, (uint)MIXER_OBJECTFLAG.HANDLE |
					(uint)MIXER_GETCONTROLDETAILSFLAG.LISTTEXT));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"FindControl():" +
						"録音コントロール情報取得（各アイテム情報）エラー=" + m_last_error_code);
				}

				for (UInt32 i = 0; i < m_dwMultipleItems; ++i)
				{
					MIXERCONTROLDETAILS_LISTTEXT controlDetailsListText =
						(MIXERCONTROLDETAILS_LISTTEXT)Marshal.PtrToStructure(
						(IntPtr)((long)pmxcdMultipleItems + (Marshal.SizeOf(typeof(
						MIXERCONTROLDETAILS_LISTTEXT)) * i)),
						typeof(MIXERCONTROLDETAILS_LISTTEXT));

					// For a MUX control, winmm fills dwParam2 of each list-text entry with the
					// component type of the source line behind that item. That is why it can be
					// compared with SrcType directly, for example SRC_MICROPHONE = 0x1000 + 3 =
					// 0x1003. The loop stops at the first match, and the position found becomes
					// the index that SelectControl() writes.
					if (controlDetailsListText.dwParam2 == (uint)SrcType)
					{
						m_dwIndex = i;
						ret = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				m_last_error = ex.Message;
				ret = false;
			}
			finally
			{
				// Both buffers are freed here on every exit path. The early return before
				// allocation leaves both pointers zero, so nothing is freed then.
				if (pmxcdMultipleItems != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pmxcdMultipleItems);
				}
				if (pList_mixercontrol != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pList_mixercontrol);
				}
			}
			return ret;
		}
		//現在選択済みのミキサーコンポーネントを取得する -----------------------------------------
		public ControlList GetCurrentControl()
		{
			IntPtr pBools = IntPtr.Zero;
			ControlList[] List = null;
			ControlList ctrl = null;
			int i = 0;
			try
			{
				// Rebuilding the list here also refreshes the cached control ID and item count
				// that the value read below depends on.
				List = GetControlList();
				if (List == null)
				{
					throw new Exception(
						"GetCurrentControl():" +
						"コントロールリスト取得エラー=" + m_last_error_code);
				}

				pBools = Marshal.AllocHGlobal(
					(int)(m_dwMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN))));

				MIXERCONTROLDETAILS pmxcd = new MIXERCONTROLDETAILS();
				pmxcd.cbStruct = (uint)Marshal.SizeOf(pmxcd);
				pmxcd.dwControlID = m_dwSelectControlID;
				pmxcd.cChannels = 1;
				pmxcd.cMultipleItems = m_dwMultipleItems;
				pmxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN));
				pmxcd.paDetails = pBools;

				MMErrors err_num = (m_last_error_code = (MMErrors)mixerGetControlDetails(
					m_hMixer, ref pmxcd,
					(uint)MIXER_OBJECTFLAG.HANDLE | (uint)MIXER_GETCONTROLDETAILSFLAG.VALUE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"GetCurrentControl():" +
						"現在の選択状態を取得エラー=" + m_last_error_code);
				}

				// The first nonzero entry is taken as the active source. If no entry is set, ctrl
				// stays null even though no error is recorded.
				for (i = 0; i < m_dwMultipleItems; ++i)
				{
					unsafe
					{
						// Each MIXERCONTROLDETAILS_BOOLEAN is a single UInt32, so stepping an int
						// pointer by i lands on item i. For example, item 3 starts 3 × 4 = 12
						// bytes into pBools. If that struct ever gains a field, this stride and
						// the buffer size above must change together.
						uint* pBool = (uint*)pBools + i;
						if (*pBool != 0)
						{
							ctrl = List[i];
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ctrl = null;
				m_last_error = ex.Message;
			}
			finally
			{
				// pBools is freed on every path, including when the list could not be built and
				// nothing was allocated.
				if (pBools != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pBools);
				}
			}
			return ctrl;
		}
		//任意のミキサーコンポーネントを録音コンポーネントとして選択する -----------------------------------------
		public bool SelectControl()
		{
			bool ret = false;
			IntPtr pBools = IntPtr.Zero;
			try
			{
				// エラー情報のクリア
				ClearLastError();

				// The size comes from the m_dwMultipleItems cached by the last GetControlList or
				// FindControl. Until one of them has succeeded, the count and control ID are 0.
				pBools = Marshal.AllocHGlobal(
					(int)(m_dwMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN))));

				MIXERCONTROLDETAILS pmxcd = new MIXERCONTROLDETAILS();
				pmxcd.cbStruct = (uint)Marshal.SizeOf(pmxcd);
				pmxcd.dwControlID = m_dwSelectControlID;
				pmxcd.cChannels = 1;
				pmxcd.cMultipleItems = m_dwMultipleItems;
				pmxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN));
				pmxcd.paDetails = pBools;

				// Reading the current state first checks that the cached control ID and item count
				// are still accepted before anything is written. pmxcd is then passed unchanged to
				// mixerSetControlDetails, pointing at the same pBools buffer.
				MMErrors err_num = (m_last_error_code = (MMErrors)mixerGetControlDetails(
					m_hMixer, ref pmxcd,
					(uint)MIXER_OBJECTFLAG.HANDLE | (uint)MIXER_GETCONTROLDETAILSFLAG.VALUE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"Select():現在の選択状態を取得エラー=" + m_last_error_code);
				}

				for (UInt32 i = 0; i < m_dwMultipleItems; ++i)
				{
					unsafe
					{
						// The selection is written one-hot: only the entry at m_dwIndex is 1 and
						// every other entry is 0. For example, with 4 items and m_dwIndex = 2 the
						// buffer becomes 0, 0, 1, 0. Every entry is overwritten, so the values
						// read just before do not affect what is set.
						uint* pBool = (uint*)pBools + i;
						*pBool = (uint)((i == m_dwIndex) ? 1 : 0);
					}
				}

				err_num = (m_last_error_code = (MMErrors)mixerSetControlDetails(
					m_hMixer, ref pmxcd,
					(uint)MIXER_OBJECTFLAG.HANDLE | (uint)MIXER_SETCONTROLDETAILSFLAG.VALUE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"Select():選択状態設定エラー=" + m_last_error_code);
				}
				ret = true;
			}
			catch (Exception ex)
			{
				m_last_error = ex.Message;
				ret = false;
			}
			finally
			{
				if (pBools != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pBools);
				}
			}
			return ret;
		}
		//任意のミキサーコンポーネントを録音コンポーネントとして選択する -----------------------------------------
		public bool SelectControl(ControlList ctrl)
		{
			bool ret = false;
			IntPtr pBools = IntPtr.Zero;
			try
			{
				// エラー情報のクリア
				ClearLastError();

				// The size comes from the m_dwMultipleItems cached by the last GetControlList or
				// FindControl. The ctrl passed in should come from a list built against the same
				// control, or its index may point past the items.
				pBools = Marshal.AllocHGlobal(
					(int)(m_dwMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN))));

				MIXERCONTROLDETAILS pmxcd = new MIXERCONTROLDETAILS();
				pmxcd.cbStruct = (uint)Marshal.SizeOf(pmxcd);
				pmxcd.dwControlID = m_dwSelectControlID;
				pmxcd.cChannels = 1;
				pmxcd.cMultipleItems = m_dwMultipleItems;
				pmxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN));
				pmxcd.paDetails = pBools;

				// Reading the current state first checks that the cached control ID and item count
				// are still accepted before anything is written. The same pmxcd and buffer are
				// reused for the set call.
				MMErrors err_num = (m_last_error_code = (MMErrors)mixerGetControlDetails(
					m_hMixer, ref pmxcd,
					(uint)MIXER_OBJECTFLAG.HANDLE | (uint)MIXER_GETCONTROLDETAILSFLAG.VALUE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"Select():現在の選択状態を取得エラー=" + m_last_error_code);
				}

				for (UInt32 i = 0; i < m_dwMultipleItems; ++i)
				{
					unsafe
					{
						// Same one-hot pattern as in SelectControl(), keyed on ctrl.index. That
						// index is the item's position in the MUX array as numbered by
						// GetControlList. A null ctrl throws here, the catch swallows it, and the
						// method returns false.
						uint* pBool = (uint*)pBools + i;
						*pBool = (uint)((i == ctrl.index) ? 1 : 0);
					}
				}

				err_num = (m_last_error_code = (MMErrors)mixerSetControlDetails(
					m_hMixer, ref pmxcd,
					(uint)MIXER_OBJECTFLAG.HANDLE | (uint)MIXER_SETCONTROLDETAILSFLAG.VALUE));

				if (err_num != MMErrors.MMSYSERR_NOERROR)
				{
					//エラー
					throw new Exception(
						"Select():選択状態設定エラー=" + m_last_error_code);
				}
				ret = true;
			}
			catch (Exception ex)
			{
				m_last_error = ex.Message;
				ret = false;
			}
			finally
			{
				if (pBools != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pBools);
				}
			}

			return ret;
		}
		#endregion
	}
}
