/*
 * Enables a named privilege in the current process's access token, then uses it to log off, shut
 * down or restart the local machine, or to schedule or cancel a shutdown of a named machine. Every
 * public operation first calls Enable for the privilege it needs, and makes the system call only
 * when Enable reports success. All errors are swallowed: each method returns false instead of
 * throwing, and no error code is passed on.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace FenvoBex.Security
{
	/// <summary>
	/// PRIVILEGE の概要の説明です。
	/// </summary>

	public class PRIVILEGE
	{
		/// <summary>
		/// Holds one privilege entry. Luid carries the 64-bit locally unique identifier filled in
		/// by LookupPrivilegeValue, and Attributes holds SE_PRIVILEGE_* flags.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=4)]
		public struct LUID_AND_ATTRIBUTES 
		{
			public long  Luid;
			public int Attributes;
		}

		/// <summary>
		/// Fixed to a single entry, matching ANYSIZE_ARRAY of 1. With Pack=4, the count sits at
		/// offset 0, Luid at 4 and Attributes at 12, for 16 bytes in total, with no padding after
		/// the count.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=4)]
		public struct TOKEN_PRIVILEGES 
		{
			public int PrivilegeCount;
			public LUID_AND_ATTRIBUTES Privileges ;
		}

		/// <summary>
		/// These are the privilege names passed to Enable. LookupPrivilegeValue resolves each one
		/// to its LUID on the local system.
		/// </summary>
		public const string SE_CREATE_TOKEN_NAME            = "SeCreateTokenPrivilege";
		public const string SE_ASSIGNPRIMARYTOKEN_NAME      = "SeAssignPrimaryTokenPrivilege";
		public const string SE_LOCK_MEMORY_NAME             = "SeLockMemoryPrivilege";
		public const string SE_INCREASE_QUOTA_NAME          = "SeIncreaseQuotaPrivilege";
		public const string SE_UNSOLICITED_INPUT_NAME       = "SeUnsolicitedInputPrivilege";
		public const string SE_MACHINE_ACCOUNT_NAME         = "SeMachineAccountPrivilege";
		public const string SE_TCB_NAME                     = "SeTcbPrivilege";
		public const string SE_SECURITY_NAME                = "SeSecurityPrivilege";
		public const string SE_TAKE_OWNERSHIP_NAME          = "SeTakeOwnershipPrivilege";
		public const string SE_LOAD_DRIVER_NAME             = "SeLoadDriverPrivilege";
		public const string SE_SYSTEM_PROFILE_NAME          = "SeSystemProfilePrivilege";
		public const string SE_SYSTEMTIME_NAME              = "SeSystemtimePrivilege";
		public const string SE_PROF_SINGLE_PROCESS_NAME     = "SeProfileSingleProcessPrivilege";
		public const string SE_INC_BASE_PRIORITY_NAME       = "SeIncreaseBasePriorityPrivilege";
		public const string SE_CREATE_PAGEFILE_NAME         = "SeCreatePagefilePrivilege";
		public const string SE_CREATE_PERMANENT_NAME        = "SeCreatePermanentPrivilege";
		public const string SE_BACKUP_NAME                  = "SeBackupPrivilege";
		public const string SE_RESTORE_NAME                 = "SeRestorePrivilege";
		public const string SE_DEBUG_NAME                   = "SeDebugPrivilege";
		public const string SE_AUDIT_NAME                   = "SeAuditPrivilege";
		public const string SE_SYSTEM_ENVIRONMENT_NAME      = "SeSystemEnvironmentPrivilege";
		public const string SE_SHUTDOWN_NAME                = "SeShutdownPrivilege";
		public const string SE_REMOTE_SHUTDOWN_NAME         = "SeRemoteShutdownPrivilege";
		public const string SE_MANAGE_VOLUME_NAME           = "SeManageVolumePrivilege";
		public const string SE_ENABLE_DELEGATION_NAME       = "SeEnableDelegationPrivilege";
		public const string SE_SYNC_AGENT_NAME              = "SeSyncAgentPrivilege";
		public const string SE_UNDOCK_NAME                  = "SeUndockPrivilege";
		public const string SE_CHANGE_NOTIFY_NAME           = "SeChangeNotifyPrivilege";

		/// <summary>
		/// Attribute bits for LUID_AND_ATTRIBUTES. Enable only ever sets SE_PRIVILEGE_ENABLED.
		/// </summary>
		public const int SE_PRIVILEGE_ENABLED_BY_DEFAULT = 0x00000001;
		public const int SE_PRIVILEGE_ENABLED            = 0x00000002;
		public const int SE_PRIVILEGE_REMOVED            = 0x00000004;
		public const int ANYSIZE_ARRAY                   = 1;
		             
		/// <summary>
		/// Flags for LocalShutdown, which can be ORed together. EWX_REBOOT | EWX_FORCE gives 0x6, a
		/// restart that does not wait for applications to close. EWX_LOGOFF is 0, so a flag of 0
		/// logs the user off.
		/// </summary>
		public const int EWX_LOGOFF		= 0x00000000;
		public const int EWX_SHUTDOWN	= 0x00000001;
		public const int EWX_REBOOT		= 0x00000002;
		public const int EWX_FORCE		= 0x00000004;
		public const int EWX_POWEROFF	= 0x00000008;
		public const int EWX_FORCEIFHUNG= 0x00000010;

		/// <summary>
		/// Access rights for OpenProcessToken. Enable asks for TOKEN_ADJUST_PRIVILEGES |
		/// TOKEN_QUERY, which is 0x28.
		/// </summary>
		public const int TOKEN_ASSIGN_PRIMARY	= 0x00000001;
		public const int TOKEN_DUPLICATE        = 0x00000002;
		public const int TOKEN_IMPERSONATE      = 0x00000002;
		public const int TOKEN_QUERY            = 0x00000008;
		public const int TOKEN_QUERY_SOURCE     = 0x00000010;
		public const int TOKEN_ADJUST_PRIVILEGES= 0x00000020;
		public const int TOKEN_ADJUST_GROUPS    = 0x00000040;
		public const int TOKEN_ADJUST_DEFAULT   = 0x00000080;
		public const int TOKEN_ADJUST_SESSIONID = 0x00000100;
		

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		public static extern bool OpenProcessToken
			(
			IntPtr ProcessHandle,		// handle to process
			Int32 DesiredAccess,		// desired access to process
			ref IntPtr TokenHandle 	// handle to open access token
			);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		public static extern int GetCurrentProcess();

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		public static extern bool LookupPrivilegeValue(
			string lpSystemName,	// system name
			string lpName,          // privilege name
			ref long lpLuid 			  // locally unique identifier
			);

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		public static extern bool AdjustTokenPrivileges(
			IntPtr TokenHandle,          // handle to token
			bool DisableAllPrivileges,	 // disabling option
			ref TOKEN_PRIVILEGES NewState,// privilege information
			int BufferLength,       	// size of previous buffer
			IntPtr PreviousState,			 // original state
			IntPtr ReturnLength    // required buffer size
			);

		/// <summary>
		/// Schedules a shutdown with a countdown of dwTimeout seconds. While that countdown runs,
		/// AbortSystemShutdown can cancel it.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool InitiateSystemShutdown(string lpMachineName, string lpMessage, uint dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool AbortSystemShutdown(string lpMachineName);

		/// <summary>
		/// Kept private, so LocalShutdown is the only way to reach it, and LocalShutdown enables
		/// SeShutdownPrivilege first.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		static extern bool ExitWindowsEx(int flag, int reserved);

		// コンストラクタ
		public PRIVILEGE()
		{
		}

		// ローカルコンピュータをシャットダウンする
		public bool LocalShutdown(int flag)
		{
			// Stays false if the privilege cannot be enabled, if ExitWindowsEx fails or if
			// anything throws.
			bool b = false;
			try {
				// 権限を付与
				if (this.Enable(SE_SHUTDOWN_NAME)) {
					// シャットダウン実行
					b = ExitWindowsEx(flag,0);
				}
			} catch {}
			return b;
		}

		// 権限を付与
		public bool Enable(string access_name )
		{
			bool ret = false;
			try {
				IntPtr	currentProcess	= Process.GetCurrentProcess().Handle;
				IntPtr	processToken	= IntPtr.Zero;
				// Adjust rights are needed to change privileges. A failure at this or any later
				// step throws into the catch below, so the method returns false.
				if (!OpenProcessToken(currentProcess, TOKEN_ADJUST_PRIVILEGES|TOKEN_QUERY, ref processToken)) {
					throw new Exception("OpenProcessToken");
				}
				
				long			luid	= 0;
				// A null system name looks the privilege up on the local machine. An unknown
				// privilege name fails here.
				if (!LookupPrivilegeValue(null, access_name, ref luid)) {
					throw new Exception("LookupPrivilegeValue");
				}
				
				TOKEN_PRIVILEGES	cPriv;
				cPriv.PrivilegeCount			= 1;
				cPriv.Privileges.Luid			= luid;
				cPriv.Privileges.Attributes		= SE_PRIVILEGE_ENABLED;

				// DisableAllPrivileges is false, so only the one listed privilege changes. No
				// buffer for the previous state is requested, hence the zero length and the null
				// pointers.
				if (!AdjustTokenPrivileges(processToken, false, ref cPriv, 0, IntPtr.Zero, IntPtr.Zero)) {
					throw new Exception("AdjustTokenPrivileges");
				}
				ret = true;

			} catch {
			}

			return ret;
			
		}

		/// <summary>
		/// Enables SeRemoteShutdownPrivilege, then schedules the shutdown. It returns the
		/// scheduling result, or false if enabling the privilege or the call fails.
		/// </summary>
		public bool RemoteShutdown(string lpMachineName, string lpMessage, uint dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown) {
			bool ret = false;
			try {

				//「シャットダウン」特権取得
				if (Enable(SE_REMOTE_SHUTDOWN_NAME)) {
				 	//シャットダウンスケジューリング
					ret = InitiateSystemShutdown(
						lpMachineName,			// シャットダウンするコンピュータ名(NULLはローカルコンピュータ)
						lpMessage,				// シャットダウンメッセージ
						dwTimeout,				// メッセージを表示する時間（秒）
						bForceAppsClosed,		// 強制終了モード
						bRebootAfterShutdown	// 再起動モード
					);
				}

			} catch {}
			return ret;
		}

		/// <summary>
		/// Enables the same privilege, then cancels a shutdown scheduled by InitiateSystemShutdown
		/// for the same machine name. It returns false when nothing could be cancelled or enabling
		/// the privilege fails.
		/// </summary>
		public bool CancelRemoteShutdown(string lpMachineName) {
			bool ret = false;
			try {

				//「シャットダウン」特権取得
				if (Enable(SE_REMOTE_SHUTDOWN_NAME)) {
					//シャットダウンスケジューリングキャンセル
					ret = AbortSystemShutdown(lpMachineName);
				}

			} catch {}
			return ret;
		}


		};
}
