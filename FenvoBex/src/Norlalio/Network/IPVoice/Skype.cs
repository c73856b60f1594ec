/*
 * Connects a Windows Forms window to the Skype desktop API through window messages, and uses it to
 * run a channel between several peers over one Skype application. Text commands go out as
 * WM_COPYDATA through SkypeSendCommand. Replies come back into WndProc, which passes them to
 * SkypeCommandProc and from there to SkypeApplicationCommandProc or SkypeAlterCommandProc. Call,
 * partner-handle and stream replies fill m_member_list with one MemberRec per peer, and every send
 * loop walks that list. File chunks and user commands travel per member as stream writes or
 * datagrams; senders pump messages with Application.DoEvents until the reply handlers set each
 * member's status to 1 (ACK) or -1 (NACK), or until m_timeout runs out.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace Norlalio.Network.IPVoice {
	/// <summary>
	/// A Form because the Skype API answers by sending window messages to this.Handle. Every reply
	/// is handled in WndProc, so the message loop must run, directly or through the DoEvents loops
	/// below, before any reply is seen.
	/// </summary>
	public class Skype : System.Windows.Forms.Form {

		#region Const

		/// <summary>
		/// Every CREATE, ALTER, GET and DELETE APPLICATION command here uses this one application
		/// name.
		/// </summary>
		public const string Skype_ApplicationName = "inside_meeting";
		public const string Skype_CreateApplication = "CREATE APPLICATION ";
		public const string Skype_DeleteApplication = "DELETE APPLICATION ";
		public const string Skype_SearchActiveCalls = "SEARCH ACTIVECALLS ";
		public const string Skype_OpenSearch = "OPEN SEARCH ";
		public const string Skype_AlterApplication = "ALTER APPLICATION ";
		public const string Skype_GetCall = "GET CALL "; //PARTNER_HANDLE
		public const string Skype_SetCall = "SET CALL ";

		public const string Skype_OpenFileTransfer = "OPEN FILETRANSFER ";//PARTNER_HANDLE
		public const string Skype_Focus = "FOCUS ";

		public const string Skype_CURRENTUSERHANDLE = "CURRENTUSERHANDLE";
		public const string Skype_WordHUNGUP = "HUNGUP";
		public const string Skype_WordERROR = "ERROR";
		public const string Skype_WordCONNECT = "CONNECT";
		public const string Skype_WordDISCONNECT = "DISCONNECT";
		public const string Skype_WordCONNECTING = "CONNECTING";
		public const string Skype_WordDELETE = "DELETE";
		public const string Skype_WordCALL = "CALL";
		public const string Skype_WordCALLS = "CALLS";
		public const string Skype_WordAPPLICATION = "APPLICATION";
		public const string Skype_WordALTER = "ALTER";
		public const string Skype_WordREAD = "READ";
		public const string Skype_WordWRITE = "WRITE";
		public const string Skype_WordDatagram = "DATAGRAM";
		public const string Skype_WordSTATUS = "STATUS";
		public const string Skype_WordSUBJECT = "SUBJECT";
		public const string Skype_WordSKYPEVERSION = "SKYPEVERSION";
		public const string Skype_WordDURATION = "DURATION";
		public const string Skype_WordROUTING = "ROUTING";
		public const string Skype_WordRING = "RINGING";
		public const string Skype_WordFINISHED = "FINISHED";
		public const string Skype_WordPARTNER_HANDLE = "PARTNER_HANDLE";
		public const string Skype_WordINPROGRESS = "INPROGRESS";
		public const string Skype_WordSTREAMS = "STREAMS";
		public const string Skype_WordRECEIVED = "RECEIVED";
		public const string Skype_WordMinimize = "MINIMIZE";
		public const string Skype_WordFocus = "FOCUS";
		public const string Skype_WordACK = "ACK";
		public const string Skype_WordNACK = "NACK";
		public const string Skype_WordEND = "END";
		public const string Skype_WordFileSendCancel = "FileSendCancel";
		public const string Skype_WordADD_USER = "ADD_USER";
		public const string Skype_WordDELL_USER = "DELL_USER";
		public const string Skype_WordUSER_COMMAND = "USER_COMMAND";
		public const string Skype_WordUSER_NoWaitCOMMAND = "USER_NO_WAIT_COMMAND";

		/// <summary>
		/// TRANSFER-START is followed by ':' and the Base64 of the UTF-8 file name, so the receiver
		/// splits on ':' to get the name back.
		/// </summary>
		public const string Skype_WordSTART_TRANS = "TRANSFER-START";
		public const string Skype_WordSTART_DATA = "TRANSFER-DATA";
		public const string Skype_WordSTART_END = "TRANSFER-END";
		public const string Skype_WordSTART_ACK = "TRANSFER-ACK";
		public const string Skype_WordSTART_NACK = "TRANSFER-NACK";

		/// <summary>
		/// Its payload is a ';'-separated list of partner_handle:stream_number:call_number entries
		/// built by SendConnectList.
		/// </summary>
		public const string Skype_WordConnectLIST = "CONNECT-LIST";

		public const string Skype_WordWhiteboardChange = "WHITE_BOARD_CHANGE";
		public const string Skype_WordPageChange = "PAGE_CHANGE";
		public const string Skype_WordSubjectChange = "SUBJECT_CHANGE";
		public const string Skype_WordDrawPen = "DRAW_PEN";
		public const string Skype_WordDrawTEXT = "DRAW_TEXT";

		private const string MSG_APP_TITLE = "InsideConference for Windows";
		private const int MAX_MESSAGE = 10000;
		/// <summary>
		/// Used by Connect and SkypeConnect so that the discover message reaches every top-level
		/// window.
		/// </summary>
		private const int HWND_BROADCAST = 0xFFFF;
		private const int WM_COPYDATA = 0x004A;
		private const string skypeControlAPIDiscover = "skypeControlAPIDiscover";
		private const string skypeControlAPIAttach = "skypeControlAPIAttach";
		private const int WM_FAILURE = 0;
		private const int WM_SUCCESS = 1;
		/// <summary>
		/// Attach results arrive in the LParam of the registered attach message; WndProc maps these
		/// four codes onto SkypeAttachStatus.
		/// </summary>
		private const int SKYPECONTROLAPI_ATTACH_SUCCESS = 0;
		private const int SKYPECONTROLAPI_ATTACH_PENDING_AUTHORIZATION = 1;
		private const int SKYPECONTROLAPI_ATTACH_REFUSED = 2;
		private const int SKYPECONTROLAPI_ATTACH_NOT_AVAILABLE = 3;

		#endregion // Const ----------------------------------------------------------------------

		#region SkypeApplicationStatus
		public enum SkypeApplicationStatus : uint {
			/// <summary>アプリケーションの作成が要求中</summary>
			create_requirement = 0x0000,
			/// <summary>アプリケーションが作成された</summary>
			created = 0x0001,
			/// <summary>通信相手情報の送信要求中</summary>
			connect_requirement = 0x0010,
			/// <summary>通信開始前の状態</summary>
			connected = 0x0011,
			/// <summary>ストリーム情報の送信要求中</summary>
			streams = 0x0020,
			/// <summary>データの送信中</summary>
			write = 0x0030,
			/// <summary>データ送信コマンドの送信中</summary>
			sending = 0x0031,
			/// <summary>受信済みストリーム情報の送信要求中</summary>
			received = 0x0040,
			/// <summary>データの受信中</summary>
			read = 0x0041,
			/// <summary>コマンド送信中</summary>
			datagram = 0x0050,
			/// <summary>アプリケーションの切断要求中</summary>
			disconnect_requirement = 0x1000,
			/// <summary>切断済み</summary>
			disconnected = 0x1001,
			/// <summary>アプリケーションの削除要求中</summary>
			delete_requirement = 0x2000,
			/// <summary>当アプリケーションは削除された</summary>
			deleted = 0x2001,
			/// <summary>アプリケーション不明</summary>
			none = 0xffff
		}
		#endregion // SkypeApplicationStatus -----------------------------------------------------

		#region class UserStatus
		public class UserStatus {
			public static string UNKNOWN    = "UNKNOWN";
			public static string ONLINE     = "ONLINE";
			public static string OFFLINE    = "OFFLINE";
			public static string SKYPEME    = "SKYPEME";
			public static string AWAY       = "AWAY";
			public static string NA         = "NA";
			public static string DND        = "DND";
			public static string INVISIBLE  = "INVISIBLE";
			public static string LOGGEDOUT  = "LOGGEDOUT";
		}
		#endregion // class UserStatus -------------------------------------------------------------

		#region class MemberRec -----------------------------------

		/// <summary>
		/// One peer of the session. A record made from a call starts with only call_number set.
		/// Records made from STREAMS or CONNECT-LIST replies start with partner_handle (and
		/// stream_number) but no call number; SetPartnerHandle removes such a record once a call
		/// with the same handle reports that handle.
		/// </summary>
		public class MemberRec {
			public string					call_number		= string.Empty;
			public string					partner_handle	= string.Empty;
			public string					stream_number	= string.Empty;
			/// <summary>
			/// Filled from CALL n DURATION replies by SetConectedTimeWithNumber.
			/// </summary>
			public long						connected_time	= 0;
			/// <summary>
			/// 0 while a reply from this peer is awaited, 1 after its ACK, -1 after its NACK. The
			/// send loops reset it to 0 before each send and then poll it.
			/// </summary>
			public long						status			= 0;
			public object					user_data		= null;
			public MemberRec(){}
		}

		#endregion // class MemberRec ---------------------------

		/// <summary>
		/// 0 until the first STREAMS reply that lists at least one stream while members exist. It
		/// then becomes 1 for one stream or 2 for more. RemoveCallNumber puts it back to 0 once no
		/// call remains.
		/// </summary>
		public					int				m_host_flag				= 0;
		public					string			m_skype_version			= string.Empty;
		public					SkypeAttachStatus	m_attach_status		= SkypeAttachStatus.none;
		public					SkypeApplicationStatus m_application_status= SkypeApplicationStatus.none;

		/// <summary>
		/// Own Skype handle, set from a CURRENTUSERHANDLE reply and cleared on attach success.
		/// STREAMS and CONNECT-LIST entries carrying this handle are skipped, so the user is not
		/// recorded as a peer.
		/// </summary>
		public					string			m_current_id			= string.Empty;

		/// <summary>
		/// Milliseconds; used as the SendMessageTimeout limit and as the deadline of every polling
		/// loop.
		/// </summary>
		private					int				m_timeout				= 30 * 1000;
		private					string			m_last_error			= "";

		/// <summary>
		/// Skype's window handle from a successful attach. 0 means not attached, and
		/// SkypeSendCommand refuses to send while it is 0. WndProc only accepts WM_COPYDATA whose
		/// wParam equals it.
		/// </summary>
		private					int				skypeHandler			= 0;
		/// <summary>
		/// Message ids registered by name in the constructor. RegisterWindowMessage returns the
		/// same id for the same name in every process, which is how this window and Skype agree on
		/// them.
		/// </summary>
		private					int				WM_SKYPECONTROLAPIDISCOVER = 0;
		private					int				WM_SKYPECONTROLAPIATTACH= 0;

		public					ArrayList		m_member_list			= null;

		/// <summary>
		/// Bytes per file chunk and the longest custom command allowed. It starts at 20480 and only
		/// shrinks when SetPacketSize is called, which caps it at 900.
		/// </summary>
		public					int				m_packet_size			= 20 * 1024;
		/// <summary>
		/// Receiving side of a file transfer: opened on TRANSFER-START, written for each data
		/// chunk, closed on END and deleted on FileSendCancel.
		/// </summary>
		private FileInfo FileInfoObject = null;
		private FileStream FileStreamObject = null;

		protected			AutoResetEvent		m_request_signal = new AutoResetEvent(false);
		protected			AutoResetEvent		m_answer_signal = new AutoResetEvent(false);

		#region Event Handler

		/// <summary>
		/// Sees every incoming message as '&lt;- ' plus its text and every outgoing one as '-&gt; '
		/// plus its text. For incoming messages, returning true skips the built-in handling; for
		/// outgoing ones the return value is ignored.
		/// </summary>
		public  delegate    bool EventHandler_CommandProc(string message);
		public  event       EventHandler_CommandProc  event_CommandProc  = null;

		public  delegate    void EventHandler_Connect();
		public  event       EventHandler_Connect  event_Connect  = null;

		public  delegate    void EventHandler_Disconnect();
		public  event       EventHandler_Disconnect  event_Disconnect  = null;

		public  delegate    void EventHandler_CallConnect(string call_number);
		public  event       EventHandler_CallConnect  event_CallConnect  = null;

		public  delegate    void EventHandler_CallDisconnect(string call_number);
		public  event       EventHandler_CallDisconnect  event_CallDisconnect  = null;

		public  delegate    void EventHandler_Error(string error);
		public  event       EventHandler_Error  event_Error  = null;

		/// <summary>
		/// Receives the decoded file name with its directory parts removed and may replace it. True
		/// accepts the transfer and creates the file at that path; false refuses it with a NACK.
		/// </summary>
		public  delegate    bool EventHandler_StartReceiveData(ref string file_name);
		public  event       EventHandler_StartReceiveData  event_StartReceiveData  = null;

		/// <summary>
		/// Called after the chunk has already been written and flushed. Its return picks ACK or
		/// NACK, and a NACK makes a sender that is waiting for chunk replies stop with an error.
		/// </summary>
		public  delegate    bool EventHandler_ReceiveData(byte[] data);
		public  event       EventHandler_ReceiveData  event_ReceiveData  = null;

		public  delegate    bool EventHandler_CancelReceiveData();
		public  event       EventHandler_CancelReceiveData  event_CancelReceiveData  = null;

		/// <summary>
		/// Asked by SkypeSendFile once per member for every chunk; false aborts the send and makes
		/// it send FileSendCancel.
		/// </summary>
		public  delegate    bool EventHandler_SendDataProgress();
		public  event       EventHandler_SendDataProgress event_SendDataProgress = null;

		public delegate bool EventHandler_StopReceiveData(string file_name);
		public event EventHandler_StopReceiveData event_StopReceiveData = null;

		/// <summary>
		/// Raised from the STREAMS reply at the moment the host flag leaves 0.
		/// </summary>
		public  delegate    void EventHandler_SystemConnecting();
		public  event       EventHandler_SystemConnecting  event_SystemConnecting  = null;

		/// <summary>
		/// Raised on a DELETE reply, and by RemoveCallNumber when no call remains.
		/// </summary>
		public delegate		void EventHandler_SystemDisconnect();
		public event		EventHandler_SystemDisconnect event_SystemDisconnect = null;

		public  delegate    void EventHandler_ReceiveUserCommand(string data);
		public  event       EventHandler_ReceiveUserCommand  event_ReceiveUserCommand  = null;

		#endregion // Event Handler 
		/// <summary>
		/// The two message ids must be registered before Connect broadcasts, and before WndProc
		/// compares incoming messages against them.
		/// </summary>
		public Skype() {
			WM_SKYPECONTROLAPIDISCOVER	= RegisterWindowMessageA(skypeControlAPIDiscover);
			WM_SKYPECONTROLAPIATTACH	= RegisterWindowMessageA(skypeControlAPIAttach);
			m_member_list	= new ArrayList();
		}

		/// <summary>
		/// Closes a partly received file and empties the member list. Exceptions are swallowed so
		/// that base.Dispose still runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if(FileStreamObject != null) {
					FileStreamObject.Close();
					FileStreamObject = null;
				}
				m_member_list.Clear();
			} catch {
			}
			base.Dispose(disposing);
		}

		#region Internal CommandMessage API

		[DllImport("user32.dll", EntryPoint="RegisterWindowMessage")]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public static extern int RegisterWindowMessageA(string lpString);

		#endregion // Internal CommandMessage API

		#region Internal API

		[DllImport("User32.dll", EntryPoint="SendMessage")]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public static extern int	SendMessage( int hwnd,	int uMsg,int wParam,ref COPYDATASTRUCT lParam);

		[DllImport("User32.dll", EntryPoint="PostMessage")]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public static extern int	PostMessage( int hwnd,	int uMsg,int wParam,ref COPYDATASTRUCT lParam);

		public struct COPYDATASTRUCT 
		{ 
			public IntPtr dwData; 
			public int cbData; 
			public IntPtr lpData; 
		} 

		public struct CopyDataStruct
		{
			public string ID;
			public int Length;
			public string Data;
		}

		#endregion // Internal API

		/// <summary>
		/// Handles the registered discover and attach messages and Skype's WM_COPYDATA replies.
		/// Everything else, and any message whose handling threw, goes on to base.WndProc.
		/// </summary>
		protected override void WndProc(ref Message m) {

			string				s				= string.Empty;
			try {
				//【 Skype 接続 開始 】 ---------------------------------------------------------------
				if( m.Msg == this.WM_SKYPECONTROLAPIDISCOVER) {
					m_attach_status = SkypeAttachStatus.none;
					m.Result = new IntPtr( 1 );
					return;
				}
				//【 Skype 接続 終了 】 ---------------------------------------------------------------
				if( m.Msg == this.WM_SKYPECONTROLAPIATTACH) {
					// The attach message carries its result code in LParam and Skype's window
					// handle in WParam.
					switch (m.LParam.ToInt32()) {
						case SKYPECONTROLAPI_ATTACH_SUCCESS:
							m_attach_status = SkypeAttachStatus.Success;
							m_current_id	= "";
							// A zero WParam leaves the earlier handle in place.
							if(m.WParam.ToInt32() != IntPtr.Zero.ToInt32()) {
								skypeHandler = m.WParam.ToInt32();
							}
							//------------------------------------------------
							if(!this.SkypeSendCommand(Skype_CreateApplication + Skype_ApplicationName)) {
								throw new Exception(this.m_last_error);
							}
							//------------------------------------------------
							this.SearchCallNumber(true);
							if(event_Connect != null) {
								event_Connect();
							}
							break;
						// No event here; a later attach message carries the final result.
						case SKYPECONTROLAPI_ATTACH_PENDING_AUTHORIZATION:
							m_attach_status = SkypeAttachStatus.PendingAuthorizaion;
							break;

						// A refused or unavailable attach leaves skypeHandler unchanged and raises
						// event_Disconnect.
						case SKYPECONTROLAPI_ATTACH_REFUSED:
							m_attach_status = SkypeAttachStatus.Refused;
							if (event_Disconnect != null) {
								event_Disconnect();
							}
							break;

						case SKYPECONTROLAPI_ATTACH_NOT_AVAILABLE:
							m_attach_status = SkypeAttachStatus.NotAvailable;
							if (event_Disconnect != null) {
								event_Disconnect();
							}
							break;
					}
					m.Result = new IntPtr( 1 );
					return;
				}
				//----------------------------------------------------------------
				//【 送られてきたコマンドメッセージを処理 】 ------------------------------------------
				if( m.Msg == WM_COPYDATA && m.WParam == (IntPtr)skypeHandler) {
					CopyDataStruct			cds				= new CopyDataStruct();
					string					message;

					// CopyDataStruct's three fields line up with COPYDATASTRUCT's dwData, cbData
					// and lpData, so Data is read as the string at the data pointer.
					cds				= (CopyDataStruct)m.GetLParam(typeof( CopyDataStruct ));
					message			= cds.Data.Trim();
					// The '<- ' prefix makes word 0 of the later split '<-', so the handlers find
					// the command word at index 1. Example: 'CALL 12 STATUS INPROGRESS' splits to
					// ['<-','CALL','12','STATUS','INPROGRESS'].
					s				= "<- " +  message;

					if( event_CommandProc != null ) {
						if(event_CommandProc( s ) == true) {
							m.Result = new IntPtr( 1 );
							return;
						}
					}
					this.SkypeCommandProc( s  , cds);
					m.Result = new IntPtr( 1 );
					return;
				}
			} catch( Exception ee ) {
				m_last_error = ee.Message;
				if (this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
			base.WndProc( ref m );
		}

		#region Public Function
		/// <summary>
		/// Only starts the attach. It broadcasts the discover message with this window's handle in
		/// wParam and an empty payload, and returns true when the broadcast returned nonzero. The
		/// attach result arrives later in WndProc, which stores skypeHandler and raises
		/// event_Connect or event_Disconnect.
		/// </summary>
		public bool Connect() {
			string					discover_data		= string.Empty;
			int						iReturn			= 0;
			bool					send_OK			= false;
			try {
				this.ClearLastError();
				// Cleared first so that commands cannot be sent until a new attach success stores
				// Skype's handle.
				skypeHandler = 0;

				// An empty ANSI buffer is allocated only so that lpData points somewhere; cbData
				// is 0. It is freed right after the synchronous SendMessage returns.
				IntPtr lpbuf = Marshal.StringToHGlobalAnsi( discover_data );
				COPYDATASTRUCT	cds				= new COPYDATASTRUCT();

				cds.dwData				= IntPtr.Zero;
				cds.cbData				= discover_data.Length;
				cds.lpData				= lpbuf;

				iReturn = SendMessage( HWND_BROADCAST, this.WM_SKYPECONTROLAPIDISCOVER , (int)this.Handle, ref cds);
				Marshal.FreeHGlobal(lpbuf);

				if(iReturn == 0) {
					throw new Exception("Connect():Skypeに接続できませんでした。( ErrorCode=" + iReturn.ToString() + " )");
				}
				send_OK			= true;
			} catch(Exception e) {
				send_OK = false;
				m_last_error = e.Message;
			}
			return send_OK;
		}
		/// <summary>
		/// Hangs up listed calls, deletes the application and forgets the Skype window. When not
		/// attached, SkypeSendCommand fails on the zero handle, so this returns false with that
		/// error and event_Disconnect is not raised.
		/// </summary>
		public bool Disconnect() {
			bool	retVal			= false;
			bool	connected		= false;
			try {
				this.ClearLastError();
				SkypeDisconnectCall();
				// Recorded before skypeHandler is cleared, so event_Disconnect is raised only for
				// a session that was attached.
				if(this.skypeHandler != 0) { connected = true; }

				if(!SkypeSendCommand(Skype_DeleteApplication + Skype_ApplicationName)) {
					throw new Exception(m_last_error);
				}
				this.skypeHandler = 0;
				this.ClearMemberList();
				if(this.event_Disconnect != null) {
					if(connected) this.event_Disconnect();
				}
				retVal = true;
			} catch( Exception e ) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		/// <summary>
		/// Pumps the message queue for the whole timeout in milliseconds, with no early exit, so
		/// replies are handled meanwhile. The result is false once the wait ends.
		/// </summary>
		public bool WaitResult( int timeout ) {
			bool					retVal			= true;
			int						stop_time		= 0;
			stop_time		= Environment.TickCount + timeout;
			try {
				do {
					Application.DoEvents();
				} while(stop_time >= Environment.TickCount);
				retVal		= false;
			} catch(Exception e) {
				m_last_error = e.Message;
				retVal		= false;
			}
			return retVal;
		}
		/// <summary>
		/// Sends command as a USER_COMMAND datagram to every member, then waits until each one has
		/// answered. A receiver replies with an ACK datagram, which SkypeApplicationCommandProc
		/// turns into status 1 through SetStatus; any -1 (NACK) ends the wait with an error. With
		/// an empty member list the wait ends at once and the result is true.
		/// </summary>
		public bool SkypeSendCustomCommand(string command) {
			bool						retVal			= false;
			int							started_time	= 0;
			string						s				= "";
			bool						check			= false;

			try {
				if(command == string.Empty) {
					throw new Exception("SkypeSendCustomCommand():コマンドが指定されていません。");
				}
				// The length is compared in characters. With the 900 cap, a 901-character command
				// is refused; with a packet size of 0, every non-empty command is refused.
				if(command.Length > this.GetPacketSize()) {
					throw new Exception("SkypeSendCustomCommand():コマンドサイズエラー:MaxSize=" + this.GetPacketSize());
				}
				// Each status is reset to 0 just before that member's send, so only replies to
				// this command count.
				foreach(MemberRec mr in this.m_member_list) {
					mr.status				= 0;
					// Example: for member h with stream 2 and command 'x 1', the text is 'ALTER
					// APPLICATION inside_meeting DATAGRAM h:2 USER_COMMAND x 1'.
					s						= Skype_AlterApplication + Skype_ApplicationName + " "
											+ Skype_WordDatagram + " "
											+ mr.partner_handle + ":"
											+ mr.stream_number + " "
											+ Skype_WordUSER_COMMAND;
					s						+= " " + command;

					if(!SkypeSendCommand(s)) {
						throw new Exception("ユーザー定義コマンドの送信に失敗しました。");
					}
					Application.DoEvents();
				}
				//- Timeout 確認ループ処理
				started_time			= Environment.TickCount + this.m_timeout;
				do {
					Application.DoEvents();

					if(started_time < Environment.TickCount) {
						throw new Exception("SkypeSendCustomCommand():タイムアウト");
					}
					check			= true;
					foreach(MemberRec mr in this.m_member_list) {
						if(mr.status == 0) {
							check	= false;
						} else if(mr.status == -1) {
							throw new Exception("SkypeSendCustomCommand():コマンドキャンセル");
						}
					}
				} while(!check);
				retVal = true;
			} catch(Exception e) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		/// <summary>
		/// Sends the same datagram as SkypeSendCustomCommand but tagged USER_NO_WAIT_COMMAND.
		/// Receivers only raise event_ReceiveUserCommand for it and send no ACK, so nothing waits
		/// here, and true only means Skype took every send.
		/// </summary>
		public bool SkypeSendCustomCommandNoWait(string command) {
			bool						retVal			= false;
			string						s				= "";

			try {
				if(command == string.Empty) {
					throw new Exception("コマンドが指定されていません。");
				}
				if(command.Length > this.GetPacketSize()) {
					throw new Exception("コマンドサイズエラー:MaxSize=" + this.GetPacketSize());
				}
				foreach(MemberRec mr in this.m_member_list) {
					mr.status				= 0;
					s						= Skype_AlterApplication + Skype_ApplicationName + " "
											+ Skype_WordDatagram + " "
											+ mr.partner_handle + ":"
											+ mr.stream_number + " "
											+ Skype_WordUSER_NoWaitCOMMAND;
					s						+= " " + command;

					if(!SkypeSendCommand(s)) {
						throw new Exception("ユーザー定義コマンドの送信に失敗しました。");
					}
					Application.DoEvents();
				}
				retVal = true;
			} catch(Exception e) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		//Command送信
		public bool SkypeSendCancelSendFile() {
			bool						retVal			= false;
			string						s				= "";

			try {
				foreach(MemberRec mr in this.m_member_list) {
					s		= Skype_AlterApplication
							+ Skype_ApplicationName + " " + Skype_WordDatagram + " "
							+ mr.partner_handle + ":"
							+ mr.stream_number
							+ " " + Skype_WordFileSendCancel;
					if(!SkypeSendCommand(s)) {
						throw new Exception("ファイル転送キャンセルコマンドの送信に失敗しました。");
					}
					Application.DoEvents();
				}
				retVal = true;
			} catch(Exception e) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		//File送信
		public bool SkypeSendFile(string file_name, bool mode) {
			bool						retVal				= false;
			System.IO.FileInfo			fi					= null;
			System.IO.FileStream		fs					= null;

			string						command				= "";
			long						read_size			= 0;
			bool						check				= false;
			int							start_time			= 0;
			byte[]						buffer_data			= null;
			bool						retry				= true;
			string						base64				= "";

			try {
				try {
					ClearLastError();
					fi = new System.IO.FileInfo(file_name);
					fs = fi.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

					#region -start
					foreach(MemberRec mr in this.m_member_list) {
						mr.status				= 0;
						// Only the name, not the full path, is sent, as Base64 of its UTF-8 bytes.
						// The Base64 alphabet has no space or colon, so the name cannot break the
						// receiver's space and ':' splitting.
						buffer_data				= System.Text.Encoding.UTF8.GetBytes(fi.Name);
						base64					= Convert.ToBase64String(buffer_data);

						command					= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordWRITE + " "
												+ mr.partner_handle + ":"
												+ mr.stream_number + " ";
						command				+= Skype_WordSTART_TRANS + ":" + base64;

						//- 【file_name】コマンドを送信
						if(!SkypeSendCommand(command)) {
							throw new Exception("ファイル転送開始コマンドの送信に失敗しました。");
						}
						Application.DoEvents();
					}
					//- Timeout 確認ループ処理
					start_time				= Environment.TickCount + this.m_timeout;
					// A receiver's acceptance comes back as an ACK datagram (status 1) and a
					// refusal as a NACK (-1), which aborts the transfer here.
					do {
						Application.DoEvents();
						if(start_time < Environment.TickCount) {
							throw new Exception("SkypeSendFile():タイムアウト");
						}
						check				= true;
						foreach(MemberRec mr in this.m_member_list) {
							if(mr.status == 0) {
								check		= false;
							} else if(mr.status == -1) {
								throw new Exception("SkypeSendFile():ファイル転送キャンセル");
							}
						}
					} while(!check);
					#endregion // -start 送信

					buffer_data				= new byte[GetPacketSize()];
					// check is true once the wait above has ended, so the chunk loop starts.
					retry					= check;
					#region 送信
					while(retry) {
						// Example with a packet size of 900: a 2000-byte file reads 900, 900 and
						// 200. The short read of 200 clears retry, so that chunk is the last one.
						// An 1800-byte file reads 900, 900, then 0, which breaks before anything
						// more is sent.
						read_size				= fs.Read(buffer_data, 0, this.GetPacketSize());
						if(read_size < this.GetPacketSize()) retry = false;
						if(read_size <= 0) break;
						Application.DoEvents();
						// 900 bytes become 1200 Base64 characters, a single word without spaces
						// for the receiver's split.
						base64					= Convert.ToBase64String(buffer_data, 0, (int)read_size);

						foreach(MemberRec mr in this.m_member_list) {
							if(this.event_SendDataProgress != null) {
								if(!event_SendDataProgress()) {
									throw new Exception("ファイル転送コマンドの送信をキャンセルしました。");
								}
							}
							mr.status				= 0;
							command					= Skype_AlterApplication + Skype_ApplicationName + " "
													+ Skype_WordWRITE + " "
													+ mr.partner_handle + ":"
													+ mr.stream_number + " ";
							command					+= base64;
							//- 転送コマンドを送信
							if(!SkypeSendCommand(command)) {
								throw new Exception("ファイル転送コマンドの送信に失敗しました。");
							}
							//- Timeout 確認ループ処理
							start_time				= Environment.TickCount + this.m_timeout;
							// With mode false no ACK is awaited, and chunks go out back to back.
							while(mode) {
								Application.DoEvents();
								if(start_time < Environment.TickCount) {
									throw new Exception("SkypeSendFile():タイムアウト");
								}
								if(mr.status == 1) {
									break;
								} else if(mr.status == -1) {
									throw new Exception("SkypeSendFile():データ送信コマンドのキャンセルを受信しました。");
								}
							}
						}
						Application.DoEvents();
					}
					#endregion // 送信

					#region 終了
					// END is sent without waiting. The receiver closes its file and raises
					// event_StopReceiveData.
					foreach(MemberRec mr in this.m_member_list) {
						mr.status				= 0;
						command					= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordWRITE + " "
												+ mr.partner_handle + ":"
												+ mr.stream_number + " ";
						command				+= Skype_WordEND;

						//- 転送終了コマンドを送信
						if(!SkypeSendCommand(command)) {
							throw new Exception("ファイル転送終了コマンドの送信に失敗しました。");
						}
						Application.DoEvents();
					}
					#endregion // 終了
					retVal = true;
				} catch(Exception e) {
					// Tells the members to drop their partial file; the result of this call is not
					// checked.
					this.SkypeSendCancelSendFile();
					retVal = false;
					m_last_error = e.Message;
				}
			} finally {
				if(fs != null) fs.Close();
			}
			return retVal;
		}

		/// <summary>
		/// Every outgoing command passes through here. It reports the text to event_CommandProc,
		/// then sends it to Skype's window with SendMessageTimeout, blocking for up to m_timeout
		/// ms. Skype's answer is not returned here; it arrives as a separate WM_COPYDATA handled by
		/// WndProc. m_last_error is cleared first, so after a false result it holds this failure.
		/// </summary>
		public bool SkypeSendCommand(string command) {
			IntPtr						lres			= IntPtr.Zero;
			CopyDataStruct				ds				= new CopyDataStruct();
			bool						retVal			= false;

			try {
				ClearLastError();
				// The hook sees the command before it is checked, even an empty one.
				if(event_CommandProc != null) {
					event_CommandProc("-> " + command);
				}

				if(command == string.Empty) {
					throw new Exception("SkypeSendCommand():パラメタが指定されていません。");
				}
				if(skypeHandler == 0) {
					throw new Exception("Skypeに接続されていません。( skypeHandler == 0 )");
				}
				ds.ID			= "1";
				ds.Data			= command;
				// Length counts the ANSI bytes Data is marshalled to, plus one for a terminator.
				// CopyDataStruct is marshalled as the lParam of WM_COPYDATA.
				ds.Length		= Encoding.Default.GetByteCount(ds.Data) + 1;
				IntPtr		pdwResult;
				lres			= SendMessageTimeout( (IntPtr)skypeHandler, WM_COPYDATA, this.Handle,ref ds,SendMessageTimeoutFlags.SMTO_BLOCK , (uint)m_timeout, out pdwResult);

				// SendMessageTimeout returns 0 when it fails or times out, so the code shown in
				// this message is 0.
				if(lres == IntPtr.Zero) {
					throw new Exception("Skypeにコマンドを送信できませんでした。( ErrorCode=" + lres.ToString() + " )");
				}
				retVal = true;
			} catch(Exception e) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		[DllImport("user32.dll", EntryPoint="SendMessageTimeout")]
		public static extern IntPtr SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags flags, uint timeout, out IntPtr result);

		[Flags]
		public enum SendMessageTimeoutFlags : uint {
			SMTO_NORMAL             = 0x0,
			SMTO_BLOCK              = 0x1,
			SMTO_ABORTIFHUNG        = 0x2,
			SMTO_NOTIMEOUTIFNOTHUNG = 0x8
		}

		[DllImport("user32.dll", EntryPoint="SendMessageTimeout")]
		public static extern IntPtr SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, ref CopyDataStruct lParam, SendMessageTimeoutFlags flags, uint timeout, out IntPtr result);

		/// <summary>
		/// Sends FOCUS; true only means Skype received the command.
		/// </summary>
		public bool SetFocus() {
			this.ClearLastError();
			return this.SkypeSendCommand(Skype_WordFocus);
		}
		public bool SetMinimize() {
			this.ClearLastError();
			return this.SkypeSendCommand(Skype_WordMinimize);
		}
		/// <summary>
		/// With clear_mode the member list is emptied first. The CALLS reply is handled later in
		/// SkypeCommandProc, so true only means SEARCH ACTIVECALLS was sent.
		/// </summary>
		public bool SearchCallNumber(bool clear_mode) {
			bool					retVal			= false;
			int						started_time	= 0;

			try {
				ClearLastError();
				started_time	= Environment.TickCount;
				if(this.skypeHandler == 0) {
					throw new Exception("Skypeに接続されていません。( skypeHandler == 0 )");
				}
				if(clear_mode) {
					this.ClearMemberList();
				}

				if(!SkypeSendCommand(Skype_SearchActiveCalls)) {
					throw new Exception(this.m_last_error);
				}
				retVal			= true;
			} catch(Exception e) {
				this.m_last_error = e.Message;
			}
			return retVal;
		}
		/// <summary>
		/// Asks for the call's partner handle; the reply reaches SetPartnerHandle through
		/// SkypeCommandProc.
		/// </summary>
		public bool SearchPartnerHandle(string call_number) {
			bool					iReturn			= false;
			int						started_time	= 0;

			try {
				//- Timeout計測
				started_time	= Environment.TickCount;
				if(skypeHandler == 0) {
					throw new Exception("GetPartnerHandle():Skypeに接続されていません。( skypeHandler == 0 )");
				}
				if(call_number == string.Empty) {
					throw new Exception("GetPartnerHandle():回線が接続されていません。( call_number == null )");
				}
				if(!SkypeSendCommand(Skype_GetCall + call_number + " " +  Skype_WordPARTNER_HANDLE)) {
					throw new Exception(this.m_last_error);
				}
				iReturn			= true;
			} catch(Exception e) {
				this.m_last_error = e.Message;
			}
			return iReturn;
		}

		#endregion // Public Function

		#region 受信処理
		/// <summary>
		/// Dispatches one incoming reply on its command word at index 1. It updates the member
		/// list, stores the version or the own handle, or hands APPLICATION and ALTER replies on.
		/// Any exception, including one for too few words, ends in event_Error.
		/// </summary>
		private void SkypeCommandProc( string message, CopyDataStruct cds ) {
			string []			word_list			= null;
			string []			address_list		= null;
			int					i					= 0;

			try {
				word_list = message.Split( ' ' );
				// For CALL replies, word 2 is the call number, word 3 the property and word 4 its
				// value. INPROGRESS adds a member and FINISHED removes it; ROUTING and RINGING are
				// recognised and ignored.
				if( word_list[1] == Skype_WordCALL ) {
					if(word_list[3] == Skype_WordSTATUS) {
						if(word_list[4] == Skype_WordINPROGRESS) {
							AddCallNumber(word_list[2]);
						} else if(word_list[4] == Skype_WordROUTING) {
						} else if(word_list[4] == Skype_WordRING) {
						} else if(word_list[4] == Skype_WordFINISHED) {
							RemoveCallNumber(word_list[2]);
						}
					} else if(word_list[3] == Skype_WordDURATION) {
						// The value is parsed as Int64; a non-numeric value throws and is reported
						// through event_Error.
						SetConectedTimeWithNumber(word_list[2],Convert.ToInt64(word_list[4]));
					} else if(word_list[3] == Skype_WordSUBJECT) {
					} else if(word_list[3] == Skype_WordPARTNER_HANDLE) {
						// Stores the handle and connects the application to that partner, then
						// asks for the application's streams; the STREAMS reply fills in stream
						// numbers in SkypeApplicationCommandProc.
						SetPartnerHandle(word_list[2],word_list[4]);
						SkypeSendCommand("GET APPLICATION " + Skype_ApplicationName + " " + Skype_WordSTREAMS);
					}
				} else if (word_list[1] == Skype_WordSKYPEVERSION) {
					this.m_skype_version = word_list[2];
				} else if(word_list[1] == Skype_WordDELETE) {
					if(this.event_SystemDisconnect != null) {
						event_SystemDisconnect();
					}
				} else if(word_list[1] == Skype_WordAPPLICATION) {
					SkypeApplicationCommandProc(word_list, cds);
				} else if(word_list[1] == Skype_WordALTER) {
					SkypeAlterCommandProc(word_list, cds);
				} else if(word_list[1] == Skype_CURRENTUSERHANDLE) {
					this.m_current_id = word_list[2];
				} else if(word_list[1] == Skype_WordCALLS) {
					if(word_list.Length >= 3) {
						for(i = 2; i < word_list.Length; i++) {
							if(word_list[i].Trim().Length > 0) {
								address_list	= word_list[i].Split(',');
								AddCallNumber(address_list[0]);
							}
						}
					}
				} else if( word_list[1] == Skype_WordERROR ) {
					throw new Exception( message );
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		#region SkypeAlterCommandProc
		/// <summary>
		/// Handles 'ALTER APPLICATION name ...' replies. A READ reply carries what a peer wrote to
		/// its stream. After the '&lt;-' prefix, word 5 is handle:stream and word 6 the payload: an
		/// ACK or NACK, END, FileSendCancel, a user command, a TRANSFER-START, or otherwise a
		/// Base64 data chunk. A RECEIVED reply is answered with a READ request.
		/// </summary>
		public void SkypeAlterCommandProc(string [] split, CopyDataStruct cds) {
			string [] split_list = null;
			string response		= "";
			string file_name	= "";
			byte[] buffer_data = null;
			string[] split_list2 = null;

			try {
				if(!((split[2] == Skype_WordAPPLICATION) && (split.Length >= 6))) return;
				// Splitting on ':' and '=' gives [handle, stream, ...]. Responses go back to that
				// handle and stream, while SetStatus matches only the handle.
				split_list		= split[5].Split(':', '=');
				if(split[4] == Skype_WordREAD) {
					if(split[6] == Skype_WordACK) {
						SetStatus(split_list[0], 1);
					} else if(split[6] == Skype_WordNACK) {
						SetStatus(split_list[0], -1);
					} else if(split[6] == Skype_WordEND) {
						if(FileStreamObject != null) {
							FileStreamObject.Close();
							FileStreamObject = null;
						}
						if(this.event_StopReceiveData != null) {
							// FileInfoObject is still set after the stream is closed, so its full
							// path goes to the handler.
							event_StopReceiveData(FileInfoObject.FullName);
						}
					} else if(split[6] == Skype_WordFileSendCancel) {
						// The partly received file is deleted; a cancel with no file open (a
						// refused start) leaves the files received before alone.
						if(FileStreamObject != null) {
							FileStreamObject.Close();
							FileStreamObject = null;
							FileInfoObject.Delete();
						}
						if(this.event_CancelReceiveData != null) {
							event_CancelReceiveData();
						}
					} else if(split[6] == Skype_WordUSER_NoWaitCOMMAND) {
						if(this.event_ReceiveUserCommand != null) {
							// The command text is words 7 onward, joined again with spaces.
							event_ReceiveUserCommand(string.Join(" ", split, 7, split.Length - 7));
						}
					} else if(split[6] == Skype_WordUSER_COMMAND) {
						// The USER_COMMAND is acknowledged before the handler runs, so the
						// sender's wait ends even if the handler throws.
						response		= Skype_AlterApplication + Skype_ApplicationName + " "
										+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
						this.SkypeSendCommand(response);
						if(this.event_ReceiveUserCommand != null) {
							event_ReceiveUserCommand(string.Join(" ", split, 7, split.Length - 7));
						}
					} else if(split[6].StartsWith(Skype_WordSTART_TRANS)) {
						// Without a start handler the request is neither accepted nor refused, so
						// the sender waits until its timeout.
						if(event_StartReceiveData != null) {
							// A file still open from an unfinished transfer is closed, and kept
							// rather than deleted, before a new one starts.
							if(FileStreamObject != null) {
								FileStreamObject.Close();
								FileStreamObject = null;
							}
							split_list2			= split[6].Split(':');
							buffer_data			= Convert.FromBase64String(split_list2[1]);
							// GetFileName keeps only the last part of the path. A relative name is
							// resolved against the current directory unless the handler changes
							// it.
							file_name			= Path.GetFileName(System.Text.Encoding.UTF8.GetString(buffer_data));
							if(event_StartReceiveData(ref file_name)) {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
								this.SkypeSendCommand(response);

								FileInfoObject = new System.IO.FileInfo(file_name);
								// FileMode.Create truncates an existing file of that name.
								FileStreamObject = FileInfoObject.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
							} else {
								//--CANCEL
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordNACK;
								this.SkypeSendCommand(response);
							}
						}
					} else {
						// Without a data handler the chunk is not written and no ACK or NACK is
						// sent.
						if(event_ReceiveData != null) {
							buffer_data		= Convert.FromBase64String(split[6]);
							FileStreamObject.Write(buffer_data, 0, buffer_data.Length);
							this.FileStreamObject.Flush();

							if(event_ReceiveData(buffer_data)) {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
								this.SkypeSendCommand(response);

							} else {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordNACK;
								this.SkypeSendCommand(response);
							}
						}
					}
				} else if(split[4] == Skype_WordRECEIVED) {
					//- データ受信受理
					if(split.Length >= 5) {
						split_list	= split[5].Split(':', '=');
						if(split_list.Length >= 2) {
							this.SkypeSendCommand(Skype_AlterApplication + Skype_ApplicationName + " " + Skype_WordREAD + " " +  split_list[0] + ":" + split_list[1]);
						}
					}
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		#endregion // SkypeAlterCommandProc
		#region SkypeAlterCommand
		/// <summary>
		/// Handles 'APPLICATION name ...' replies, where word 3 selects the action: STREAMS records
		/// the peers' streams and shares the connect list, RECEIVED requests a READ, and DATAGRAM
		/// carries peer messages. The datagram payloads mirror those in the READ branch of
		/// SkypeAlterCommandProc, but the payload sits at word 5 and user command text starts at
		/// word 6.
		/// </summary>
		public void SkypeApplicationCommandProc(string [] split, CopyDataStruct cds) {
			string []			split_list			= null;
			byte[]				buffer_data			= null;
			string				response			= "";
			string				file_name			= "";
			string []			split_list2			= null;
			int					i		= 0;
			try {
				split_list			= null;
				if(split[3] == Skype_WordCONNECTING) {
				} else if(split[3] == Skype_WordSTREAMS) {
					// Example: '<- APPLICATION inside_meeting STREAMS a:1' splits into 5 words and
					// sets the flag to 1; '... STREAMS a:1 b:1' splits into 6 and sets it to 2.
					// Either raises event_SystemConnecting once, since the flag is then no longer
					// 0.
					if(m_host_flag == 0) {//- 自分が一斉メッセージのホスト
						if(m_member_list.Count > 0) {
							if (split.Length > 5) {
								m_host_flag = 2;
								if (this.event_SystemConnecting != null) {
									this.event_SystemConnecting();
								}
							} else if (split.Length > 4) {
								m_host_flag = 1;
								if (this.event_SystemConnecting != null) {
									this.event_SystemConnecting();
								}
							}
						}
					}
					//- ストリーム番号を記録
					for(i = 4; i < split.Length; i++) {
						split_list			= split[i].Split(':', '=');
						if(split_list[0] == m_current_id) continue;				//- つながった相手が自分のネームの場合は、最初のメンバーレコードにいれない
						SetStreamNumber(split_list[0], split_list[1]);
					}
					// Runs after every STREAMS reply, whatever the host flag holds.
					SendConnectList();
				} else if(split[3] == Skype_WordRECEIVED) {
					//- データ受信受理
					if((split.Length > 4) && (split[4].Length > 0)) {
						split_list	= split[4].Split(':', '=');
						if(split_list.Length >= 2) {
							this.SkypeSendCommand(Skype_AlterApplication + Skype_ApplicationName + " " + Skype_WordREAD + " " +  split_list[0] + ":" + split_list[1]);
						}
					}
				} else if(split[3] == Skype_WordDatagram && split.Length >= 5) {
					split_list	= split[4].Split(':', '=');
					if(split[5] == Skype_WordACK) {
						SetStatus(split_list[0], 1);
					} else if(split[5] == Skype_WordNACK) {
						SetStatus(split_list[0], -1);
					} else if(split[5] == Skype_WordConnectLIST) {
						// Only word 6 is passed, so the list arrives whole only while no handle,
						// stream or call number in it contains a space.
						SetConnectList(split[6]);
					} else if(split[5] == Skype_WordEND) {
						if(FileStreamObject != null) {
							FileStreamObject.Close();
							FileStreamObject = null;
						}
						if(this.event_StopReceiveData != null) {
							event_StopReceiveData(FileInfoObject.FullName);
						}
					} else if(split[5] == Skype_WordFileSendCancel) {
						if(FileStreamObject != null) {
							FileStreamObject.Close();
							FileStreamObject = null;
							FileInfoObject.Delete();
						}
						if(this.event_CancelReceiveData != null) {
							event_CancelReceiveData();
						}
					} else if(split[5] == Skype_WordUSER_NoWaitCOMMAND) {
						if(this.event_ReceiveUserCommand != null) {
							event_ReceiveUserCommand(string.Join(" ", split, 6, split.Length - 6));
						}
					} else if(split[5] == Skype_WordUSER_COMMAND) {
						response		= Skype_AlterApplication + Skype_ApplicationName + " "
										+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
						this.SkypeSendCommand(response);
						if(this.event_ReceiveUserCommand != null) {
							event_ReceiveUserCommand(string.Join(" ", split, 6, split.Length - 6));
						}
					} else if(split[5].StartsWith(Skype_WordSTART_TRANS)) {
						if(event_StartReceiveData != null) {
							if(FileStreamObject != null) {
								FileStreamObject.Close();
								FileStreamObject = null;
							}
							split_list2			= split[5].Split(':');
							buffer_data			= Convert.FromBase64String(split_list2[1]);
							file_name			= Path.GetFileName(System.Text.Encoding.UTF8.GetString(buffer_data));
							if(event_StartReceiveData(ref file_name)) {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
								this.SkypeSendCommand(response);

								FileInfoObject = new System.IO.FileInfo(file_name);
								FileStreamObject = FileInfoObject.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
							} else {
								//--CANCEL
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordNACK;
								this.SkypeSendCommand(response);
							}
						}
					} else {
						if(event_ReceiveData != null) {
							buffer_data		= Convert.FromBase64String(split[5]);
							FileStreamObject.Write(buffer_data, 0, buffer_data.Length);
							this.FileStreamObject.Flush();

							if(event_ReceiveData(buffer_data)) {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordACK;
								this.SkypeSendCommand(response);

							} else {
								response		= Skype_AlterApplication + Skype_ApplicationName + " "
												+ Skype_WordDatagram + " " + split_list[0] + ":" + split_list[1] + " " + Skype_WordNACK;
								this.SkypeSendCommand(response);
							}
						}
					}
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		#endregion // SkypeAlterCommand
		#endregion // 受信処理
		#region OBSOLETE
		#region OBSOLETE:Connect
		/// <summary>
		/// Blocking form of Connect. It refuses to run while attached, broadcasts discover, then
		/// pumps messages until WndProc stores Skype's handle on attach success. A refused or
		/// unavailable attach leaves the handle 0, so the method returns false only once m_timeout
		/// has passed.
		/// </summary>
		public bool SkypeConnect() {
			string					discover_data			= string.Empty;
			int						iReturn			= 0;
			bool					retVal			= false;
			int						started_time	= 0;
			try {
				this.ClearLastError();
				//- タイムアウト設定
				started_time		= Environment.TickCount + this.m_timeout;
				if(IsConnect()) {
					throw new Exception("SkypeConnect():既にSkypeに接続されています。");
				}
				skypeHandler = 0;

				IntPtr lpbuf = Marshal.StringToHGlobalAnsi( discover_data );
				COPYDATASTRUCT	cds				= new COPYDATASTRUCT();

				cds.dwData			= IntPtr.Zero;
				cds.cbData			= discover_data.Length;
				cds.lpData			= lpbuf;

				iReturn = SendMessage( HWND_BROADCAST, this.WM_SKYPECONTROLAPIDISCOVER , (int)this.Handle, ref cds);
				Marshal.FreeHGlobal(lpbuf);

				if(iReturn == 0) {
					throw new Exception("SkypeConnect():Skypeに接続できませんでした。( ErrorCode=" + iReturn.ToString() + " )");
				}
				do {
					Application.DoEvents();

					if(skypeHandler == 0) {
						if(Environment.TickCount > started_time) {
							throw new Exception("SkypeConnect():タイムアウト " + this.m_timeout.ToString() + " ms ");
						}
						continue;
					}
					break;
				} while(true);
				retVal			= true;
			} catch(Exception e) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		#endregion // OBSOLETE:Connect
		#region OBSOLETE:Disconnect
		/// <summary>
		/// Sends 'ALTER CALL n HANGUP' for every member that has a call number, then empties the
		/// list. It returns true when not attached or when no members are listed. A failed hang-up
		/// makes it return false, but the remaining ones are still sent.
		/// </summary>
		public bool SkypeDisconnectCall() {
			bool					retVal			= false;
			string					command			= "";

			try {
				this.ClearLastError();
				//- Call 状態以外は終了
				if(!IsConnect()) return true;
				if(!IsCall()) return true;

				retVal			= true;
				foreach(MemberRec mr in this.m_member_list) {
					if(mr.call_number != string.Empty) {
						command		= Skype_WordALTER + " " + Skype_WordCALL + " " + mr.call_number;
						command		+= " HANGUP";
						if(!SkypeSendCommand(command)) { retVal = false; }
					}
				}
				ClearMemberList();
			} catch(Exception e) {
				m_last_error = e.Message;
			}
			return retVal;
		}
		/// <summary>
		/// Unlike Disconnect, this fails while any member is listed instead of hanging up calls.
		/// </summary>
		public bool SkypeDisconnect() {
			bool					retVal			= false;
			try {
				this.ClearLastError();

				if(!IsConnect()) {
					throw new Exception("SkypeDisconnectCall():Skypeに接続されていません。");
				}
				if(IsCall()) {
					throw new Exception("SkypeDisconnectCall():現在通話中です。");
				}
				// skypeHandler is cleared only after DELETE is sent, because SkypeSendCommand
				// refuses to send when it is 0.
				if(!SkypeSendCommand(Skype_DeleteApplication + Skype_ApplicationName)) {
					throw new Exception(m_last_error);
				}
				this.skypeHandler = 0;
				ClearMemberList();
				if(this.event_Disconnect != null) this.event_Disconnect();
				retVal = true;
			} catch( Exception e ) {
				retVal = false;
				m_last_error = e.Message;
			}
			return retVal;
		}
		#endregion // OBSOLETE:Disconnect
		#region OBSOLETE:COMMANDS
		/// <summary>
		/// Drops the first member with this call number after sending DISCONNECT for its
		/// handle:stream; a failed DISCONNECT keeps that member. When no remaining member has a
		/// call number, including when the list is empty, the host flag resets, the list is cleared
		/// (stream-only members too) and event_SystemDisconnect is raised.
		/// </summary>
		protected void RemoveCallNumber(string number) {
			int						i				= 0;
			MemberRec				mr				= null;
			bool					allRemove		= true;
			try {
				for(i = 0; i < m_member_list.Count; i ++) {
					mr = (MemberRec)m_member_list[i];
					if(number == mr.call_number) {
						if(!SkypeSendCommand(Skype_AlterApplication + Skype_ApplicationName + " " + Skype_WordDISCONNECT + " " + mr.partner_handle + ":" + mr.stream_number)) {
							throw new Exception("APPLICATION 切断エラー:" + mr.partner_handle + ":" + mr.stream_number);
						}
						m_member_list.RemoveAt(i);
						if(this.event_CallDisconnect != null) {
							this.event_CallDisconnect(number);
						}
						break;
					}
				}
				if(m_member_list.Count <= 0) {
					allRemove = true;
				} else {
					allRemove					= true;
					foreach(MemberRec m in this.m_member_list) {
						if(m.call_number != string.Empty) {
							allRemove			= false;
						}
					}
				}
				if(allRemove) {
					m_host_flag		= 0;
					ClearMemberList();
					if(this.event_SystemDisconnect != null) {
						event_SystemDisconnect();
					}
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		#endregion // OBSOLETE:COMMANDS
		#region OBSOLETE:Event Handlers ?
		/// <summary>
		/// A duplicate call number is ignored. For a new call, the partner handle is requested
		/// first. The record is added and event_CallConnect raised only if that request was sent;
		/// the handle itself is filled in later by SetPartnerHandle.
		/// </summary>
		protected void AddCallNumber(string number) {
			MemberRec				mr				= null;
			bool					add_rec			= false;

			try {
				foreach(MemberRec m in this.m_member_list) {
					if(number == m.call_number) {
						add_rec		= true;
						break;
					}
				}
				if(!add_rec) {
					if(!SkypeSendCommand(Skype_GetCall + number + " " + Skype_WordPARTNER_HANDLE)) {
						throw new Exception(m_last_error);
					}

					mr						= new MemberRec();
					mr.call_number			= number;
					m_member_list.Add(mr);
					if(this.event_CallConnect != null) {
						this.event_CallConnect(number);
					}
				}

            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		protected void SetPartnerHandle(string number, string handle) {
			try {
				//- 相手が追加したつもりになっている既存のレコードを削除する。
				foreach(MemberRec m in this.m_member_list) {
					if(handle == m.partner_handle && m.call_number == string.Empty) {
						m_member_list.Remove(m);
						break;
					}
				}
				//- PartnerHandleをセットする。
				foreach(MemberRec m in this.m_member_list) {
					if(number == m.call_number) {
						m.partner_handle		= handle;
						if(!SkypeSendCommand(Skype_AlterApplication + Skype_ApplicationName + " " + Skype_WordCONNECT + " " + m.partner_handle)) {
							throw new Exception(this.m_last_error);
						}
						break;
					}
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		/// <summary>
		/// number is a partner handle here. The first record with that handle gets the stream id.
		/// Otherwise a new stream-only record is added, but only when the list already has members,
		/// so streams reported before any member is known are dropped.
		/// </summary>
		protected void SetStreamNumber(string number, string id) {
			MemberRec				mr				= null;
			try {
				foreach(MemberRec m in this.m_member_list) {
					if(number == m.partner_handle) {
						m.stream_number = id;
						return;
					}
				}
				if(this.m_member_list.Count > 0) {
					mr							= new MemberRec();
					mr.partner_handle			= number;
					mr.stream_number			= id;
					this.m_member_list.Add(mr);
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
            }
		}
		/// <summary>
		/// Returns the last record with this handle, or null when none matches.
		/// </summary>
		protected MemberRec GetConnect(string partner_handle) {
			MemberRec				mr				= null;

			try {
				foreach(MemberRec m in this.m_member_list) {
					if(m.partner_handle == partner_handle) {
						mr		= m;
					}
				}
            } catch {
			}
			return mr;
		}
		/// <summary>
		/// Example: 'a:1:10;b:2:;' splits into 'a:1:10', 'b:2:' and an empty entry. The empty entry
		/// is skipped, and a or b is added and connected when it is neither the own handle nor
		/// already listed. A failed CONNECT removes the new record and stops the rest of the list.
		/// </summary>
		protected void SetConnectList(string list) {
			MemberRec				mr				= null;
			string []				connect_list	= null;
			string []				word_list		= null;

			try {
				connect_list			= list.Split(';');
				if(connect_list == null) return;

				foreach(string connect in connect_list) {
					word_list			= connect.Split(':');
					if((connect_list != null) && (word_list[0].Length > 0) && (word_list[0] != this.m_current_id)) {
						mr				= this.GetConnect(word_list[0]);

						if(mr == null) {
							mr					= new MemberRec();
							mr.partner_handle	= word_list[0];
							this.m_member_list.Add(mr);

							if(!SkypeSendCommand(Skype_AlterApplication + Skype_ApplicationName + " " + Skype_WordCONNECT + " " + mr.partner_handle)) {
								this.m_member_list.Remove(mr);
								throw new Exception(this.m_last_error);
							}
						}
					}
				}
            } catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
		}
		/// <summary>
		/// With at least two members, builds 'handle:stream:call;' for each member that has a
		/// handle and sends it as a CONNECT-LIST datagram to every member. Peers then connect to
		/// one another through SetConnectList.
		/// </summary>
		protected void SendConnectList() {
			StringBuilder			sb				= new StringBuilder();
			string					command			= "";
			bool					sent			= true;
			try {
				if(this.m_member_list.Count < 2) return;
				foreach(MemberRec mr in this.m_member_list) {
					if(mr.partner_handle.Length > 0) {
						sb.Append(mr.partner_handle + ":" + mr.stream_number + ":" + mr.call_number + ";");
					}
				}

				//- 一斉メッセージにアンサー。ホストからの送信
				foreach(MemberRec mr in this.m_member_list) {
					command					= Skype_AlterApplication
											+ Skype_ApplicationName + " " + Skype_WordDatagram + " "
											+ mr.partner_handle + ":"+ mr.stream_number
											+ " " + Skype_WordConnectLIST + " " + sb.ToString();

					//- 送信コマンド
					if(!SkypeSendCommand(command)) {
						sent				= false;
					}
					Application.DoEvents();
				}
				// A member the list failed to reach does not stop it reaching the others.
				if(!sent) {
					throw new Exception("接続リストの送信に失敗しました。");
				}
			} catch(Exception e) {
				this.m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
		}
		#endregion // OBSOLETE:Event Handlers ?
		#region OBSOLETE:Not Used
		/// <summary>
		/// Sets the status of the first record with this handle; the send loops poll it.
		/// </summary>
		protected void SetStatus(string handle, long status) {
			try {
				foreach(MemberRec mr in m_member_list) {
					if(handle == mr.partner_handle) {
						mr.status = status;
						break;
					}
				}
			} catch(Exception e) {
				m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
		}
		protected void SetConectedTimeWithHandle(string handle, long time) {
			try {
				foreach(MemberRec mr in m_member_list) {
					if(handle == mr.partner_handle) {
						mr.connected_time = time;
						break;
					}
				}
			} catch(Exception e) {
				m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
		}
		protected void SetConectedTimeWithNumber(string number, long time) {
			try {
				foreach(MemberRec mr in m_member_list) {
					if(number == mr.call_number) {
						mr.connected_time = time;
						break;
					}
				}
			} catch(Exception e) {
				m_last_error = e.Message;
				if(this.event_Error != null) {
					this.event_Error(m_last_error);
				}
			}
		}
		/// <summary>
		/// Returns the handle of the first record with this call number, or an empty string when
		/// none matches.
		/// </summary>
		protected string GetPartnerHandle(string number) {
			string					handle			= string.Empty;

			try {
				this.ClearLastError();
				foreach(MemberRec mr in this.m_member_list) {
					if(number == mr.call_number) {
						handle = mr.partner_handle;
						break;
					}
				}
			} catch(Exception e) {
				handle = string.Empty;
				m_last_error = e.Message;
			}
			return handle;
		}
		#endregion // OBSOLETE:Not Used
		#endregion // OBSOLETE
		
		#region Public Method

		/// <summary>
		/// Returns the list object this class updates, so its contents change as replies arrive.
		/// </summary>
		public ArrayList GetMemberList() {
			return m_member_list;
		}
		/// <summary>
		/// Milliseconds; no range is checked.
		/// </summary>
		public void SetTimeout(int timeout) {
			m_timeout		= timeout;
		}
		public int GetTimeout() {
			return m_timeout;
		}
		public string GetLastError() {
			return m_last_error;
		}
		public void ClearLastError() {
			m_last_error		= "";
		}
		public int GetPacketSize() {
			return this.m_packet_size;
		}
		/// <summary>
		/// Sizes above 900 are capped at 900; smaller values, zero included, are kept as given.
		/// </summary>
		public void SetPacketSize(int size) {
			if(size > 900) size = 900;
			this.m_packet_size	= size;
		}

		/// <summary>
		/// The first four values equal the SKYPECONTROLAPI_ATTACH codes that WndProc maps from.
		/// none is the starting value and is set again by a discover message.
		/// </summary>
		public enum SkypeAttachStatus : uint {
			/// <summary>標準 アプリケーションで接続が許可されたことが確認された</summary>
			Success					= 0x0000,
			/// <summary>
			/// このアプリケーションのこのユーザーに最初に接続を許可した時の状態
			/// </summary>
			PendingAuthorizaion		= 0x0001,
			/// <summary>ユーザーに拒否された状態</summary>
			Refused					= 0x0002,
			/// <summary>Skypeが利用できない状態</summary>
			NotAvailable			= 0x0003,
			Available				= 0x8001,
			/// <summary>(初期値","実行直前")</summary>
			none					= 0xffff
		}
		public void ClearMemberList() {
			this.m_member_list.Clear();
		}
		/// <summary>
		/// Clears the stored handle, asks for it, and pumps messages until the CURRENTUSERHANDLE
		/// reply sets it again. On timeout or send failure it returns an empty string and leaves
		/// the reason in m_last_error.
		/// </summary>
		public string GetCurrentID() {
			int						stopWatch		= 0;
			try {
				this.m_current_id = string.Empty;

				if(!SkypeSendCommand("GET " + Skype_CURRENTUSERHANDLE)) {
					throw new Exception(m_last_error);
				}

				stopWatch		= Environment.TickCount + this.m_timeout;
				do {
					Application.DoEvents();

					if(stopWatch < Environment.TickCount) {
						throw new Exception("SkypeSendFile():タイムアウト");
					}
				} while(!(this.m_current_id != string.Empty));
				return this.m_current_id;
			} catch(Exception e) {
				this.m_last_error = e.Message;
				return string.Empty;
			}
		}
		/// <summary>
		/// Works like GetCurrentID, but waits for the SKYPEVERSION reply.
		/// </summary>
		public string GetSkypeVersion() {
			int						stopWatch		= 0;
			try {
				this.m_skype_version = string.Empty;

				if(!SkypeSendCommand("GET " + Skype_WordSKYPEVERSION)) {
					throw new Exception(m_last_error);
				}

				stopWatch		= Environment.TickCount + this.m_timeout;
				do {
					Application.DoEvents();

					if(stopWatch < Environment.TickCount) {
						throw new Exception("SkypeSendFile():タイムアウト");
					}
				} while(!(this.m_skype_version != string.Empty));
				return this.m_skype_version;
			} catch(Exception e) {
				this.m_last_error = e.Message;
				return string.Empty;
			}
		}
		public bool IsConnect() {
			if (skypeHandler != 0) {
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// True only while attached and with at least one member, whether that member came from a
		/// call or from a stream.
		/// </summary>
		public bool IsCall() {
			if(IsConnect()) {
				if(m_member_list.Count > 0) {
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}

		#endregion // Public Method
	}
}
