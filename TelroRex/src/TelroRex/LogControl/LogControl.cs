/*
 * Appends timestamped lines to dir\base.log and rotates by size into numbered copies base01.log,
 * base02.log and so on. The constructor opens the stream in append mode with read sharing. Each
 * write, under a lock, refreshes the file size, rotates when the limit is reached, then formats,
 * encodes, writes and flushes the line. Any exception inside write is swallowed, so write never
 * throws and that message is lost. The finalizer closes the stream.
 */
using System;
using System.IO;

namespace TelroRex.LogControl
{
	/// <summary>
	/// LogControl の概要の説明です。
	/// </summary>
	public class LogControl
	{
		private static string m_ext_name=".log";
		/// <summary>
		/// These Set properties only read back the constructor values.
		/// </summary>
		public string SetDirName
		{
			get { return m_dir_name;}
		}
		public string SetBaseName
		{
			get { return m_base_name;}
		}

		public long SetFileSize
		{
			get { return m_file_size;}
		}
		public long SetFileCount
		{
			get { return m_file_count;}
		}

		private string m_file_name;
		private long m_file_size ;
		private long m_file_count ;

		private FileInfo m_file = null;
		private FileStream m_stream = null;
		private string m_dir_name = "";
		private string m_base_name = "";

		// DIR_NAME:フォルダ名指定, BASE_NAME:ファイル名指定
		// SIZE:ファイルサイズ
		// COUNT:ローテーション数
		public LogControl( string dir_name, string base_name, long size, long count )
		{
			// size is the byte limit checked before each write, and count is the number of
			// numbered copies kept.
			m_dir_name = dir_name;
			m_base_name = base_name;
			m_file_size = size;
			m_file_count = count;

			// ファイル名の決定
			m_file_name = m_dir_name + @"\" + m_base_name + m_ext_name;

			// ファイルの生成
			m_file = new FileInfo( m_file_name );

			// ファイルストリームの生成
			m_stream = m_file.Open( FileMode.Append, FileAccess.Write, FileShare.Read );
		}
		~LogControl()
		{
			if ( m_stream != null )
			{
				m_stream.Close();
			}
		}
		// メッセージを書き込む
		public void write( long mode, string message )
		{
			// 時間を取得
			System.DateTime now = System.DateTime.Now;

			string m;

			byte[] buf;
			// Locking the instance keeps rotation and writes from different threads from
			// interleaving. Two instances on the same file are not coordinated.
			lock( this )
			{
				try
				{
					// FileInfo caches Length, so without this refresh the check would see a stale
					// size.
					m_file.Refresh();
					// ファイルが指定サイズを超えた場合の処理
					if ( m_file.Length >= m_file_size )
					{
						// ローテーションの考慮
						// 1.適当なRotationを探して、空きがあればそこにCopyの後元を削除
						// 2.COUNT分回っていた場合
						// 　COUNTの最後のファイルを削除して、BASE.logからコピー
						long i;
						// The first pass fills the lowest missing number. With count 3, if app01
						// exists and app02 does not, the log is copied to app02 and app.log is
						// truncated.
						for ( i=0; i < m_file_count; i++ )
						{
							string base_file = m_dir_name + @"\" + m_base_name;
							// d2 pads to two digits, so i + 1 = 1 gives "01", while counts above
							// 99 produce three digits.
							string s = System.String.Format( base_file + "{0:d2}.log", i + 1 );
							FileInfo fn = new FileInfo( s );
							// ファイルが存在しない場合はこのファイルの場所に設置
							if ( fn.Exists == false )
							{
								// ログ等のRollを行ったため、書き込み停止
								m_stream.Close();
								// ログの移動
								m_file.CopyTo( s, false );
								// ログの準備が完了したので、書き込み再開
								m_stream = m_file.Open( FileMode.Truncate, FileAccess.Write, FileShare.Read );
								// ローテーション成功時はBreakして、終了させる
								break;
							}
						}

						// ローテーションの個数より多いため一番被い古いものを削除した上で移動させる
						if ( i >= m_file_count )
						{
							string base_file;
							FileInfo fn;
							//（i）の削除と（i+1）を（i）にCOPY
							for ( i=1; i < m_file_count; i++ )
							{
								// When all copies exist they shift down, 01 being the oldest. With
								// count 3, app01 is deleted and app02 copied to it, then app02 is
								// deleted and app03 copied to it, so app01's old content goes.
								base_file = m_dir_name + @"\" + m_base_name;
								string s1 = System.String.Format( base_file + "{0:d2}.log", i + 1 );
								string d1 = System.String.Format( base_file + "{0:d2}.log", i );
								fn = new FileInfo( d1 );
								fn.Delete();
								fn = new FileInfo( s1 );
								fn.CopyTo( d1, false );
							}

							// Delete (COUNT) +ローテーション
							base_file = m_dir_name + @"\" + m_base_name;
							// The highest copy (i is count here) is then freed for the current log.
							// With count 0 neither loop runs, yet app01 is still written.
							string d = System.String.Format( base_file + "{0:d2}.log", i );
							fn = new FileInfo( d );
							fn.Delete();
							// ログ等のRollを行ったため、書き込み停止
							m_stream.Close();
							// ログの移動
							m_file.CopyTo( d, false );
							// ログの準備が完了したので、書き込み再開
							m_stream = m_file.Open( FileMode.Truncate, FileAccess.Write, FileShare.Read );
						}
					}
					// Mode 1 and mode 2 pick their level text and any other value gives DEBUG. The
					// line holds the local time, the milliseconds, the level and the message (an
					// argument, so its braces are kept as written), ended by CRLF.
					switch ( mode )
					{
						case 1: m = System.String.Format( now.ToString() + ":{0:d}, FAITAL, {1}\r\n", now.Millisecond, message );
							break;
						case 2: m = System.String.Format( now.ToString() + ":{0:d}, WARNING, {1}\r\n", now.Millisecond, message );
							break;
						default: m = System.String.Format( now.ToString() + ":{0:d}, DEBUG, {1}\r\n", now.Millisecond, message );
							break;
					}
					// The size limit counts the Shift-JIS bytes written.
					buf = System.Text.Encoding.GetEncoding("shift-jis").GetBytes( m );
					m_stream.Write( buf, 0, buf.Length );
					m_stream.Flush();
				}
				catch ( Exception )
				{
					// 何か例外が発生した場合
					// スキップ
				}
			}
		}
	}
}
