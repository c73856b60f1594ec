/*
 * DirectoryControl wraps one DirectoryInfo in m_dir and adds shortcut handling, extension
 * filtering, recursive copy, date comparison and sorting on top of it. SetTarget resolves a
 * shortcut path to its target before the DirectoryInfo is built. GetFiles and GetDirectories then
 * list the folder, following ".lnk" files through ShortcutFile when ShortcutFlag is set, and the
 * copy and sort methods work on those lists. CopyDirectoris and CopySubDirectoris create
 * destination folders themselves but leave each file to the event_Copy subscriber. Failures are
 * caught everywhere and only their message is kept in m_last_error, so callers read results as
 * false, null or 999 and then look at error.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FenvoBex.ResourceControl.File
{
	/// <summary>
	/// m_last_error is written only when something fails and is cleared only by ClearLastError and
	/// the constructors, so a caller who reads error after a call should clear it before that call.
	/// </summary>
	public class DirectoryControl : IDisposable {
		/// <summary>
		/// A subscriber receives a source file path and a destination file path and is expected to
		/// do the copy; returning false makes the running copy throw and end with false.
		/// </summary>
		public delegate bool EventHandler_Copy(DirectoryControl sender, string src_name, string dst_name);
		/// <summary>
		/// Raised once for each subdirectory before its files are handed over, and once after each
		/// file whose copy handler returned true.
		/// </summary>
		public delegate void EventHandler_CopyProgress(DirectoryControl sender, string src_name, string dst_name);
		/// <summary>
		/// Must return a CompareTo-style sign for two names; only the sign is used to decide
		/// whether two neighbours in a sort are swapped.
		/// </summary>
		public delegate int EventHandler_Sort(DirectoryControl sender, string src, string dst);

		/// <summary>
		/// These three fields hold the subscribers behind the events below and are null while
		/// nobody is subscribed.
		/// </summary>
		private EventHandler_CopyProgress m_copy_progress_handler;
		private EventHandler_Copy m_copy_handler;
		private EventHandler_Sort m_sort_handler;

		/// <summary>
		/// Synchronized on an instance accessor locks this object, so concurrent subscriptions
		/// cannot lose a delegate; the fields are read without that lock when the handlers are
		/// raised.
		/// </summary>
		public event EventHandler_CopyProgress event_CopyProgress {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.m_copy_progress_handler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.m_copy_progress_handler -= value;
			}
		}

		public event EventHandler_Copy event_Copy {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.m_copy_handler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.m_copy_handler -= value;
			}
		}

		public event EventHandler_Sort event_Sort {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.m_sort_handler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.m_sort_handler -= value;
			}
		}

		#region variable
		/// <summary>
		/// Holds the message of the most recent caught exception, or an empty string after
		/// ClearLastError.
		/// </summary>
		private string m_last_error = "";
		/// <summary>
		/// Null after the parameterless constructor and after Dispose; every forwarding property
		/// and most methods dereference it.
		/// </summary>
		private DirectoryInfo m_dir=null;
		/// <summary>
		/// Handed by reference to each FileControl in GetFiles, where CheckTargetFile decides which
		/// files stay in the list.
		/// </summary>
		private ArrayList m_extension=new ArrayList();
		/// <summary>
		/// When true, GetFiles and GetDirectories follow ".lnk" files instead of listing them as
		/// plain files.
		/// </summary>
		private bool m_shortcut_flag = true;
		#endregion

		#region constructor
		/// <summary>
		/// ClearLastError runs after SetTarget because SetTarget records an error whenever the path
		/// is not a readable shortcut, which is the normal case for a plain folder path.
		/// </summary>
		public DirectoryControl(string dir)
		{
			this.SetTarget( dir );
			this.ClearLastError();
		}

		/// <summary>
		/// A null dir throws at dir.FullName before SetTarget is reached.
		/// </summary>
		public DirectoryControl(DirectoryInfo dir)
		{
			this.SetTarget( dir.FullName );
			this.ClearLastError();
		}

		/// <summary>
		/// When flag is true, the new object shares the extension list and copies the shortcut flag
		/// of dir; otherwise it starts with an empty list and the flag set to true.
		/// </summary>
		public DirectoryControl(DirectoryControl dir, bool flag)
		{
			this.SetTarget( dir.FullName );
			if( flag ){
				this.CloneAtribute( dir );
			}
			this.ClearLastError();
		}

		/// <summary>
		/// Leaves m_dir null, so SetTarget or Create(path) must be called before any property that
		/// reads it.
		/// </summary>
		public DirectoryControl()
		{
			m_dir = null;
			this.ClearLastError();
		}
		#endregion

		#region IDisposable メンバ
		/// <summary>
		/// Only drops the DirectoryInfo reference; after this the object acts like one made by the
		/// parameterless constructor.
		/// </summary>
		public void Dispose()
		{
			try
			{
				m_dir = null;
			}
			catch
			{
			}
		}			
		#endregion

		#region property
		//ファイル管理処理拡張子入力フラグ
		[
		Category("状態管理"),
		Description("処理対象拡張子"),
		DefaultValue(typeof(ArrayList),"")
		]
		public ArrayList TargetExtension{
			set{
				// The list is stored by reference, so later changes to it by the caller also
				// change which files GetFiles keeps.
				m_extension = value;
			}
			get{
				return m_extension;
			}
		}

		//エラー記録
		[
		Category("状態管理"),
		Description("最終エラー情報"),
		DefaultValue(typeof(string),"")
		]
		public string error{
			set{
				m_last_error = value;
			}
			get{
				return m_last_error;
			}
		}

		//ショートカットファイル取扱フラグ
		[
		Category("状態管理"),
		Description("ショートカットファイル取扱フラグ"),
		DefaultValue(typeof(bool),"true")
		]
		public bool ShortcutFlag{
			set{
				m_shortcut_flag = value;
			}
			get{
				return m_shortcut_flag;
			}
		}
	
		//存在チェック
		[
		Category("状態管理"),
		Description("存在チェック"),
		DefaultValue(typeof(bool),"false")
		]
		public bool Exists{
			get{
				// This and the other forwarding properties return what DirectoryInfo has cached
				// since its first read; call Refresh to see changes made on disk since then.
				return m_dir.Exists;
			}
		}

		//名称
		[
		Category("状態管理"),
		Description("ディレクトリ名称"),
		DefaultValue(typeof(string),"")
		]
		public string Name{
			get{
				return m_dir.Name;
			}
		}

		//名称（フォルダ完全パス）
		[
		Category("状態管理"),
		Description("ディレクトリ名称（フルパス）"),
		DefaultValue(typeof(string),"")
		]
		public string FullName{
			get{
				return m_dir.FullName;
			}
		}

		//拡張子
		[
		Category("状態管理"),
		Description("拡張子"),
		DefaultValue(typeof(string),"")
		]
		public string Extension{
			get{
				return m_dir.Extension;
			}
		}

		//ファイル属性
		[
		Category("状態管理"),
		Description("ファイル・ディレクトリ属性"),
		DefaultValue(typeof(FileAttributes),"System.IO.FileAttributes.Normal")
		]
		public FileAttributes Attributes{
			set{
				// Setting this writes the attributes to the directory on disk at once.
				m_dir.Attributes = value;
			}
			get{
				return m_dir.Attributes;
			}
		}

		//作成日時
		[
		Category("状態管理"),
		Description("ファイル作成日時"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime CreationTime{
			set{
				// This setter and the other time setters below write the new time to the file
				// system at once instead of only changing the cached value.
				m_dir.CreationTime = value;
			}
			get{
				return m_dir.CreationTime;
			}
		}

		//最終アクセス日時
		[
		Category("状態管理"),
		Description("ファイル最終アクセス日時"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime LastAccessTime{
			set{
				m_dir.LastAccessTime = value;
			}
			get{
				return m_dir.LastAccessTime;
			}
		}

		//最終書き込み日時
		[
		Category("状態管理"),
		Description("ファイル最終書き込み日時"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime LastWriteTime{
			set{
				m_dir.LastWriteTime = value;
			}
			get{
				return m_dir.LastWriteTime;
			}
		}

		//作成日時Utc
		[
		Category("状態管理"),
		Description("ファイル作成日時(世界協定時刻)"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime CreationTimeUtc{
			set{
				m_dir.CreationTimeUtc = value;
			}
			get{
				return m_dir.CreationTimeUtc;
			}
		}

		//最終アクセス日時Utc
		[
		Category("状態管理"),
		Description("ファイル最終アクセス日時(世界協定時刻)"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime LastAccessTimeUtc{
			set{
				m_dir.LastAccessTimeUtc = value;
			}
			get{
				return m_dir.LastAccessTimeUtc;
			}
		}

		//最終書き込み日時Utc
		[
		Category("状態管理"),
		Description("ファイル最終書き込み日時(世界協定時刻)"),
		DefaultValue(typeof(DateTime),"DateTime.Now")
		]
		public DateTime LastWriteTimeUtc{
			set{
				m_dir.LastWriteTimeUtc = value;
			}
			get{
				return m_dir.LastWriteTimeUtc;
			}
		}

		//親ディレクトリ
		[
		Category("状態管理"),
		Description("親ディレクトリ"),
		DefaultValue(typeof(DirectoryInfo),"DateTime.Now")
		]
		public DirectoryInfo Parent{
			get{
				// DirectoryInfo.Parent is null when the target is a root directory.
				return m_dir.Parent;
			}
		}

		//ルートディレクトリ
		[
		Category("状態管理"),
		Description("ルートディレクトリ"),
		DefaultValue(typeof(DirectoryInfo),"DateTime.Now")
		]
		public DirectoryInfo Root{
			get{
				return m_dir.Root;
			}
		}
		#endregion

		#region method
		//自クラス属性複写
		public bool CloneAtribute(DirectoryControl src)
		{
			bool result = false;
			try{
				// Assigns the same ArrayList instance, so after cloning both objects filter
				// through one shared list.
				this.TargetExtension = src.TargetExtension;
				this.ShortcutFlag = src.ShortcutFlag;
				result = true;
			}
			catch(Exception e){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}

		//サブディレクトリ取得
		//エラーが発生したらnullを返す
		public ArrayList GetDirectories()
		{
			ArrayList result=null;
			ShortcutFile	shortcut_file=null;
			DirectoryInfo	dir=null;
			try{
				// Starts from the real subdirectories; shortcut targets are appended after them,
				// so they always come last before any sorting.
				result = new ArrayList( m_dir.GetDirectories() );
				if( m_shortcut_flag ){
					//ショートカットフォルダ処理
					foreach(FileInfo f in m_dir.GetFiles())
					{
						// String == is an exact, case-sensitive comparison, so a file ending in
						// ".LNK" is not treated as a shortcut here.
						if( f.Extension == ".lnk" ){
							// Each shortcut has its own try, so one unreadable shortcut is skipped
							// without losing the rest of the list.
							try{
								shortcut_file = new ShortcutFile(f.FullName);
								if( shortcut_file.IsTargetDirectory ){
									// The target path is wrapped without checking that the
									// directory exists.
									dir = new DirectoryInfo( shortcut_file.TargetPath );
									result.Add(dir);
								}
							}
							catch{
								//読み飛ばし
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result =  null;
			}
			return result;
		}

		//個別ファイル取得
		//エラーが発生したらnullを返す
		public ArrayList GetFiles()
		{
			// Walks the list in place; every removal is followed by i-- so that the element which
			// moved into slot i is checked on the next pass.
			int i=0;
			ArrayList result=null;
			ShortcutFile	shortcut_file=null;
			FileControl		f=null;
			try{
				result = new ArrayList(m_dir.GetFiles());
				for( i=0;i<result.Count;i++){
					// Each FileInfo is wrapped in a FileControl that gets this folder's extension
					// list, and CheckTargetFile decides whether the file stays.
					f = new FileControl( (FileInfo)result[i] );
					f.TargetExtension = this.TargetExtension;
					if( !f.CheckTargetFile() ){
						result.RemoveAt( i );
						// Example: for [a, b, c] where b fails the check, b is removed at i=1, i
						// becomes 0, the loop adds one and c, now at index 1, is checked next.
						i--;
						continue;
					}

					if( m_shortcut_flag ){
						// The extension test runs on the ".lnk" file itself, so a shortcut is
						// followed only if it has already passed CheckTargetFile.
						if( f.Extension == ".lnk" ){
							//ショートカットファイル直接指定の場合
							try{
								shortcut_file = new ShortcutFile(f.FullName);
								if( shortcut_file.IsTargetDirectory ){
									//ディレクトリはスキップ
									result.RemoveAt( i );
									i--;
									continue;
								}
								else{
									// A shortcut to a file is replaced by a FileInfo for its
									// target; that target is not run through CheckTargetFile
									// again.
									result[i] = new FileInfo( shortcut_file.TargetPath );
								}
							}
							catch{
								//読み飛ばし
								result.RemoveAt( i );
								i--;
								continue;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result  = null;
			}
			return result;
		}

		//ディレクトリ変更
		public void SetTarget( string dir )
		{
			// Tries to read the path as a shortcut first; if that works, the target path is used
			// instead of the given path.
			ShortcutFile	shortcut = null;
			try{
				shortcut = new ShortcutFile( dir );
				dir = shortcut.TargetPath;
			}
			catch( Exception e ){
				// A path that is not a shortcut ends up here; only the message is kept, and the
				// path is used unchanged below.
				this.m_last_error = e.Message;
			}
			m_dir = new DirectoryInfo( dir );
		}

		//エラー情報のクリア
		public void ClearLastError()
		{
			m_last_error="";
		}

		//情報を再読み込み
		public bool Refresh()
		{
			bool result=false;
			try{
				// Reloads the cached attributes and times of m_dir, which the forwarding
				// properties and Exists return.
				m_dir.Refresh();
				result = true;
			}
			catch( Exception e){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}

		//ファイル移動
		public bool MoveTo( string file_name ){
			bool result=false;
			try{
				// On success DirectoryInfo.MoveTo updates the instance itself, so m_dir and
				// FullName then refer to the new location.
				m_dir.MoveTo( file_name );
				result = true;
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}

		//ディレクトリ削除
		public bool Delete()
		{
			bool result=false;
			try{
				// Deletes only an empty directory; use Delete(true) to remove its contents as
				// well.
				m_dir.Delete();
				result = true;
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}
		public bool Delete(bool recursive)
		{
			bool result=false;
			try{
				m_dir.Delete( recursive );
				result = true;
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}

		//ディレクトリ作成
		//新規に作成した場合のみtrueを返す
		public bool Create( string path ){
			bool result = false;
			try{
				// Unlike SetTarget, this replaces the target without resolving shortcuts, and
				// m_dir keeps the new path even if creation fails.
				m_dir = new DirectoryInfo( path );
				// Returns true only when the directory did not exist and Create() then succeeded;
				// an existing directory gives false with no error recorded.
				if( !this.Exists ){
					result = this.Create();
				}

			}
			catch( Exception e ){
				this.m_last_error = e.Message;
			}
			return result;
		}
		public bool Create(){
			bool result = false;
			try{
				// DirectoryInfo.Create does not fail when the directory already exists, so this
				// overload returns true in that case too.
				m_dir.Create();
				result = true;

			}
			catch( Exception e ){
				this.m_last_error = e.Message;
			}
			return result;
		}

		//マイドキュメント（アプリケーションデータ）実ファイルパス取得（％UserProfile％\ApplicationData）
		public string GetApplicationDataFolder(){
			string result=null;
			try { 
				// This getter and each one below it use the same pattern: the path from
				// Environment.GetFolderPath, or null with the message in m_last_error if the call
				// throws.
				result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}

		//ローカルアプリケーションデータ(ApplicationData)　ディレクトリの実ファイルパスを取得（％AllUsersProfile％\ApplicationData）
		public string GetCommonApplicationDataFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//ローカルComFiles　ディレクトリの実ファイルパスを取得（％ProgramFiles％\Common Files）
		public string GetCommonProgramFilesFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//クッキー(Cookies)　ディレクトリの実ファイルパスを取得（％UserProfile％\Cookies）
		public string GetCookiesFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Cookies); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//デスクトップ(Desktop)　ディレクトリの実ファイルパスを取得（％UserProfile％\Desktop）
		public string GetDesktopDirectoryFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//フェイバリット(Favorites)　ディレクトリの実ファイルパスを取得（％UserProfile％\Favorites）
		public string GetFavoritesFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Favorites); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//ヒストリー(History)　ディレクトリの実ファイルパスを取得（％UserProfile％\History）
		public string GetHistoryFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.History); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//インターネットキャッシュ(InternetCache)　ディレクトリの実ファイルパスを取得（％UserProfile％\InternetCache）
		public string GetInternetCacheFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//ローカルアプリケーションデータ(LocalApplicationData）　ディレクトリの実ファイルパスを取得（％UserProfile％\LocalApplicationData）
		public string GetLocalApplicationDataFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//(MyDocuments) ディレクトリの実ファイルパスを取得(％UserProfile％\MyDocuments)
		public string GetPersonalFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Personal); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//ローカルProgramFiles　ディレクトリの実ファイルパスを取得（％ProgramFiles％）
		public string GetProgramFilesFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//プログラム(Programs)　ディレクトリの実ファイルパスを取得（％UserProfile％\Start Menu\Programs）
		public string GetProgramsFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Programs); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//最新ファイル一覧(Recent)　ディレクトリの実ファイルパスを取得
		public string GetRecentFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Recent); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//SendTO　ディレクトリの実ファイルパスを取得（％UserProfile％SendTo）
		public string GetSendToFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.SendTo); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//启动菜单(StartMenu)　ディレクトリの実ファイルパスを取得（％UserProfile％\Start Menu）
		public string GetStartMenuFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//スタートアップ(Startup)　ディレクトリの実ファイルパスを取得（％UserProfile％\StartProgramsStartup）
		public string GetStartupFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Startup ); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//ローカルシステム(MSDOS)　ディレクトリの実ファイルパスを取得（％SystemRoot％\System32）
		public string GetSystemFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.System); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}
		//テンプレート(Template)　ディレクトリの実ファイルパスを取得（％UserProfile％\Templates）
		public string GetTemplatesFolder(){
			string result=null;
			try { 
				result = Environment.GetFolderPath(Environment.SpecialFolder.Templates); 
			} 
			catch (Exception e) 
			{
				this.m_last_error = e.Message;
			} 
			return result;
		}

		//複数ファイル複写
		public bool CopyDirectoris( string dst_base_name, bool clear_flag ){
			DirectoryControl	dst=null;
			bool result=false;
			try{
				//ディレクトリの作成
				dst = new DirectoryControl( dst_base_name );
				dst.CloneAtribute( this );
				// With clear_flag, an existing destination is deleted with everything in it and
				// then recreated empty; without it, an existing destination is reused and files
				// may be overwritten by the copy handler.
				if( clear_flag ){
					if( dst.Exists ){
						dst.Delete( true );
					}
					dst.Create();
				}
				else{
					if( !dst.Exists ){
						dst.Create();
					}
				}

				// This folder's own files are handed to event_Copy as in CopySubDirectoris.
				if( m_copy_handler != null ){
					//ファイル複写
					foreach( FileInfo file in this.GetFiles() ){
						// Destination file paths are built by joining with a backslash; for
						// example, C:\src\a.txt with dst_base_name D:\out gives D:\out\a.txt.
						if( !m_copy_handler( this, file.FullName, dst_base_name + "\\" + file.Name ) ){
							throw new Exception("処理が中断されました。");
						}
						if( m_copy_progress_handler != null ){
							m_copy_progress_handler( this, file.FullName, dst_base_name + "\\" + file.Name );
						}
					}
				}

				//サブディレクトリ複写
				foreach( DirectoryInfo dir in this.GetDirectories() ){
					// A failing nested call has already written its message into this object's
					// m_last_error, so rethrowing it passes the innermost message up to the
					// caller.
					if( !this.CopySubDirectoris( dir.FullName, dst_base_name ) ){
						throw new Exception( m_last_error );
					}
				}
				result = true;
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}
		public bool CopySubDirectoris( string src_name, string dst_base_name ){
			DirectoryControl	src=null;
			DirectoryControl	dst=null;
			bool result=false;
			try{
				// The source gets its own DirectoryControl, so shortcut resolution in SetTarget
				// and the extension filter of this object both apply to it.
				src = new DirectoryControl( src_name );
				src.CloneAtribute( this );
				if( !src.Exists ){
					throw new Exception( "コピー元のディレクトリが存在しません。" );
				}
				// The relative path comes from removing this object's full path from the source
				// path; for example, this object at C:\src, source C:\src\a\b and dst_base_name
				// D:\out give "D:\out" + "\" + "\a\b".
				dst = new DirectoryControl( dst_base_name + "\\" + src.FullName.Replace( this.m_dir.FullName, "" ) );
				dst.CloneAtribute( this );
				if( !dst.Exists ){
					dst.Create();
				}
				// The progress event reports the directory pair itself before any of its files are
				// handed to the copy handler.
				if( m_copy_progress_handler != null ){
					m_copy_progress_handler( this, src.FullName, dst.FullName );
				}
				if( m_copy_handler != null ){
					//ファイル複写
					foreach( FileInfo file in src.GetFiles() ){
						if( !m_copy_handler( this, file.FullName, dst.FullName + "\\" + file.Name ) ){
							throw new Exception("処理が中断されました。");
						}
						if( m_copy_progress_handler != null ){
							m_copy_progress_handler( this, file.FullName, dst.FullName + "\\" + file.Name );
						}
					}
				}

				//サブディレクトリ複写
				foreach( DirectoryInfo dir in src.GetDirectories() ){
					// Recursion stays on this object with the same dst_base_name, so every depth
					// is measured from the top folder and not from its direct parent.
					if( !this.CopySubDirectoris( dir.FullName, dst_base_name ) ){
						throw new Exception( m_last_error );
					}
				}
				result = true;
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = false;
			}
			return result;
		}

		#region CompareTime
		//作成日時の比較
		public int CompareCreationTime(string original_name, string name){
			// Compares two given paths and ignores m_dir; the result is the sign from
			// DateTime.CompareTo, or 999 when either directory is missing or anything throws.
			int result = 999;
			DirectoryInfo		original=null;
			DirectoryInfo		dir = null;
			try{
				original = new DirectoryInfo( original_name );
				if( !original.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = original.CreationTime.CompareTo( dir.CreationTime );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		public int CompareCreationTime(string name){
			// The -1 start value is always replaced; success gives the sign of this folder's time
			// compared with name's time, and failure gives 999.
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				// Reads the cached state of m_dir, so a folder created after the first read may
				// still count as missing until Refresh is called; a null m_dir throws and also
				// gives 999.
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.CreationTime.CompareTo( dir.CreationTime );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		//作成日時の比較(世界標準時間)
		public int CompareCreationTimeUtc(string name){
			// Same steps as CompareCreationTime(name), but the comparison uses UTC times.
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.CreationTimeUtc.CompareTo( dir.CreationTimeUtc );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}

		//更新日時の比較
		public int CompareLastWriteTime(string name){
			// Same steps as CompareCreationTime(name), but the comparison uses the last write
			// time.
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.LastWriteTime.CompareTo( dir.LastWriteTime );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		//更新日時の比較(世界標準時間)
		public int CompareLastWriteTimeUtc(string name){
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.LastWriteTimeUtc.CompareTo( dir.LastWriteTimeUtc );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		//最終アクセス日時の比較
		public int CompareLastAccessTime(string name){
			// Same steps as CompareCreationTime(name), but the comparison uses the last access
			// time.
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.LastAccessTime.CompareTo( dir.LastAccessTime );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		//最終アクセス日時の比較(世界標準時間)
		public int CompareLastAccessTimeUtc(string name){
			int result = -1;
			DirectoryInfo		dir = null;
			try{
				if( !this.Exists ){
					throw new Exception("対象元ディレクトリが存在しません。");
				}
				dir = new DirectoryInfo( name );
				if( !dir.Exists ){
					throw new Exception("対象ディレクトリが存在しません。");
				}
				result = this.LastAccessTimeUtc.CompareTo( dir.LastAccessTimeUtc );
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = 999;
			}
			return result;
		}
		#endregion

		#region Sort function
		//ファイル作成日時名称による整列
		public ArrayList SortFileCreateDate( bool sort_flag ){
			// Bubble sort on the list from GetFiles; a true sort_flag swaps when the left item is
			// earlier, so the newest file comes first, and false gives oldest first.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			FileInfo	temp=null;
			try{
				result = this.GetFiles();
				for(parent=0;parent<result.Count;parent++ ){
					// Each inner pass walks from the end down to parent+1 and moves the extreme
					// item of the unsorted part into slot parent.
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((FileInfo)result[child-1]).CreationTime.CompareTo( ((FileInfo)result[child]).CreationTime ) < 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							// Example with creation times [3, 1, 2] and sort_flag false: pass 0
							// swaps 3 and 1 to give [1, 3, 2], pass 1 swaps 3 and 2 to give [1, 2,
							// 3].
							if( ((FileInfo)result[child-1]).CreationTime.CompareTo( ((FileInfo)result[child]).CreationTime ) > 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ファイル更新日時名称による整列
		public ArrayList SortFileLastWriteDate( bool sort_flag ){
			// Same bubble sort as SortFileCreateDate, keyed on last write time.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			FileInfo	temp=null;
			try{
				result = this.GetFiles();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((FileInfo)result[child-1]).LastWriteTime.CompareTo( ((FileInfo)result[child]).LastWriteTime ) < 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((FileInfo)result[child-1]).LastWriteTime.CompareTo( ((FileInfo)result[child]).LastWriteTime ) > 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ファイル最終アクセス日時による整列
		public ArrayList SortFileLastAccessDate( bool sort_flag ){
			// Same bubble sort as SortFileCreateDate, keyed on last access time.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			FileInfo	temp=null;
			try{
				result = this.GetFiles();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((FileInfo)result[child-1]).LastAccessTime.CompareTo( ((FileInfo)result[child]).LastAccessTime ) < 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((FileInfo)result[child-1]).LastAccessTime.CompareTo( ((FileInfo)result[child]).LastAccessTime ) > 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ファイル名称による整列
		public ArrayList SortFileName( bool sort_flag ){
			// Same bubble sort, keyed on the file name through String.CompareTo, which compares by
			// the current culture; equal names are never swapped.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			FileInfo	temp=null;
			try{
				result = this.GetFiles();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((FileInfo)result[child-1]).Name.CompareTo( ((FileInfo)result[child]).Name ) < 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((FileInfo)result[child-1]).Name.CompareTo( ((FileInfo)result[child]).Name ) > 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}
	
		//ファイル名称による整列（event_Sortで比較）
		public ArrayList SortFile( bool sort_flag ){
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			FileInfo	temp=null;
			try{
				result = this.GetFiles();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							// The sort handler is called without a null check, so with no
							// event_Sort subscriber the call throws and the method returns null.
							if( m_sort_handler( this , ((FileInfo)result[child-1]).Name , ((FileInfo)result[child]).Name ) < 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( m_sort_handler( this , ((FileInfo)result[child-1]).Name , ((FileInfo)result[child]).Name ) > 0 ){
								temp = (FileInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}
		//整列（ディレクトリ）
		//ディレクトリ作成日時名称による整列
		public ArrayList SortDirectoryCreateDate( bool sort_flag ){
			// Directory sorts work on GetDirectories, so shortcut targets are sorted together with
			// the real subdirectories.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			DirectoryInfo	temp=null;
			try{
				result = this.GetDirectories();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((DirectoryInfo)result[child-1]).CreationTime.CompareTo( ((DirectoryInfo)result[child]).CreationTime ) < 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((DirectoryInfo)result[child-1]).CreationTime.CompareTo( ((DirectoryInfo)result[child]).CreationTime ) > 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ディレクトリ更新日時名称による整列
		public ArrayList SortDirectoryLastWriteDate( bool sort_flag ){
			// Same bubble sort as SortDirectoryCreateDate, keyed on last write time.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			DirectoryInfo	temp=null;
			try{
				result = this.GetDirectories();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((DirectoryInfo)result[child-1]).LastWriteTime.CompareTo( ((DirectoryInfo)result[child]).LastWriteTime ) < 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((DirectoryInfo)result[child-1]).LastWriteTime.CompareTo( ((DirectoryInfo)result[child]).LastWriteTime ) > 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ディレクトリ最終アクセス日時による整列
		public ArrayList SortDirectoryLastAccessDate( bool sort_flag ){
			// Same bubble sort as SortDirectoryCreateDate, keyed on last access time.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			DirectoryInfo	temp=null;
			try{
				result = this.GetDirectories();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((DirectoryInfo)result[child-1]).LastAccessTime.CompareTo( ((DirectoryInfo)result[child]).LastAccessTime ) < 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((DirectoryInfo)result[child-1]).LastAccessTime.CompareTo( ((DirectoryInfo)result[child]).LastAccessTime ) > 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ディレクトリ名称による整列
		public ArrayList SortDirectoryName( bool sort_flag ){
			// Same bubble sort, keyed on the directory name through String.CompareTo; for a
			// shortcut target this is the target folder's name.
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			DirectoryInfo	temp=null;
			try{
				result = this.GetDirectories();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							if( ((DirectoryInfo)result[child-1]).Name.CompareTo( ((DirectoryInfo)result[child]).Name ) < 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( ((DirectoryInfo)result[child-1]).Name.CompareTo( ((DirectoryInfo)result[child]).Name ) > 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}

		//ディレクトリ名称による整列（event_Sortで比較）
		public ArrayList SortDirectory( bool sort_flag ){
			int	parent=0;
			int	child=0;
			ArrayList	result=null;
			DirectoryInfo	temp=null;
			try{
				result = this.GetDirectories();
				for(parent=0;parent<result.Count;parent++ ){
					for(child=result.Count-1;child>parent;child--){
						if( sort_flag ){
							// As in SortFile, only the handler's sign matters, and a missing
							// handler ends in a null return.
							if( m_sort_handler( this , ((DirectoryInfo)result[child-1]).Name , ((DirectoryInfo)result[child]).Name ) < 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
						else{
							if( m_sort_handler( this , ((DirectoryInfo)result[child-1]).Name , ((DirectoryInfo)result[child]).Name ) > 0 ){
								temp = (DirectoryInfo)(result[child-1]);
								result[child-1] = result[child];
								result[child] = temp;
							}
						}
					}
				}
			}
			catch( Exception e ){
				this.m_last_error = e.Message;
				result = null;
			}
			return result;
		}
	#endregion

	#endregion

	}
}
