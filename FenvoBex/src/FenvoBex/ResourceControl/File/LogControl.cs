/*
 * Appends leveled, timestamped lines to <dir>\<base>.txt through one stream that stays open from
 * construction until Dispose, creating the directory first if needed. Before each leveled write
 * the live file's size is checked, and once it reaches the limit its contents are copied into
 * numbered files <base>_01.txt, <base>_02.txt and so on, and the live file is emptied. The write
 * methods never throw: the exception message is kept in the error property until ClearLastError
 * resets it. The constructor has no such guard, so failures to create the directory or open the
 * file reach the caller.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace  FenvoBex.ResourceControl.File
{
	/// <summary>
	/// LogControl の概要の説明です。
	/// </summary>
	public class LogControl : IDisposable
	{
		public const string	m_ext_name		= ".txt";
		public const string MIME			= "text/plain";
		public const string ENCODE			= "utf-8";

		private System.IO.FileInfo m_file	= null;
		private System.IO.FileStream m_stream	= null;
		private string	m_last_error		= "";
		private string	m_dir_name			= "";
		private string	m_base_name			= "";
		private string	m_file_name;
		private string	m_title				= "\r\n";
		private string	m_encode			= ENCODE;
		/// <summary>
		/// This is the rotation threshold in bytes. When m_file_count is 0 or less, no rotation
		/// ever happens.
		/// </summary>
		private long	m_file_size			= 0;
		/// <summary>
		/// This is the number of numbered backup slots. With 3, the backups are &lt;base&gt;_01.txt
		/// to &lt;base&gt;_03.txt.
		/// </summary>
		private	long	m_file_count		= 0;

		[Category("プロパティー")]
		[Description("エンコードタイプ")]
		[DefaultValue(typeof(string),"")]
		public string SetEncode
		{
			get { return(m_encode);}
			set	{ m_encode = value;	}
		}	

		[Category("プロパティー")]
		[Description("最終エラー情報")]
		[DefaultValue(typeof(string),"")]
		public string error
		{
			get { return(m_last_error);}
			set	{ m_last_error = value;	}
		}	

		[Category("プロパティー")]
		[Description("出力先ディレクトリ")]
		[DefaultValue(typeof(string),"")]
		public string SetDirName
		{
			get { return(m_dir_name);}
			set	{ m_dir_name = value;	}
		}	

		[Category("プロパティー")]
		[Description("ベースとなる名称")]
		[DefaultValue(typeof(string),"")]
		public string SetBaseName
		{
			get { return(m_base_name);}
			set	{ m_base_name = value;	}
		}	

		[Category("プロパティー")]
		[Description("ファイルのサイズ（単位・バイト）")]
		[DefaultValue(typeof(long),"0")]
		public long SetFileSize
		{
			get { return(m_file_size);}
			set	{ m_file_size = value;	}
		}	

		[Category("プロパティー")]
		[Description("サイクリックする数")]
		[DefaultValue(typeof(long),"0")]
		public long SetFileCount
		{
			get { return(m_file_count);}
			set	{ m_file_count = value;	}
		}	

		[Category("プロパティー")]
		[Description("ログタイトル")]
		[DefaultValue(typeof(string),"")]
		public string SetTitle
		{
			get { return(m_title);}
			set	{ m_title = value;	}
		}	

		public LogControl(string dir_name,string base_name,long size,  long count)
		{

			m_dir_name	= dir_name;
			m_base_name	= base_name;
			m_file_size	= size;
			m_file_count = count;
			m_file_name	= m_dir_name + @"\" +  m_base_name + m_ext_name;

			DirectoryInfo dir = new System.IO.DirectoryInfo(m_dir_name);
			if(dir.Exists  == false){
				dir.Create();
			}
			m_file = new FileInfo(m_file_name);
			// Append keeps earlier log contents across runs. FileShare.Read lets other processes
			// read the file, but not write it, while it is held open.
			m_stream = m_file.Open(System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read);

		}

		#region IDisposable メンバ

		public void Dispose()
		{
			if( m_stream != null){
				m_stream.Close();
			}
		}

		#endregion

		public void ClearLastError( )
		{
			m_last_error = "";
		}


		/// <summary>
		/// Synchronized locks the instance for the whole call, so concurrent callers cannot
		/// interleave rotation with writing.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)] 
		public void write(long mode,string message)
		{
			DateTime now = System.DateTime.Now;
			string s;
			byte[] byteDatas;
			long i;
			string cpy_file;
			string next_file;
			FileInfo finf;

			try{
				
				// FileInfo caches Length, so it must be refreshed to see the bytes written since
				// the last check.
				m_file.Refresh();

				// Example with size 1000 and count 3: once the live file holds 1000 bytes or more,
				// the first missing slot among _01, _02 and _03 is used. A size of 0 with a
				// positive count rotates before every leveled write.
				if( m_file_count > 0  &&  m_file.Length >= m_file_size){

					for(i=0;i<m_file_count;i++){
						cpy_file = m_dir_name + @"\" +  m_base_name;
						next_file = string.Format(cpy_file + "_{0:d2}.txt",i+1);
						finf = new FileInfo(next_file);
						if( finf.Exists == false ){
							// The stream is closed before copying, then reopened with
							// FileMode.Create, which empties the live file so logging restarts at
							// zero bytes.
							m_stream.Close();
							m_file.CopyTo(next_file,false);
							m_stream = m_file.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
							break;
						}
					}
				
					// This branch is reached only when every slot exists, _01 the oldest. With
					// count 3, _02 is copied over _01, then _03 over _02, then the live file
					// becomes the new _03, and the old _01 content goes.
					if(i >= m_file_count){

						for(i=1;i<m_file_count;i++){

							cpy_file = m_dir_name + @"\" +  m_base_name;
							string pre_file = string.Format(cpy_file + "_{0:d2}.txt",i+1);
							next_file = string.Format(cpy_file + "_{0:d2}.txt",i);
							finf = new FileInfo(next_file);
							finf.Delete();
							finf = new FileInfo(pre_file);
							finf.CopyTo(next_file,false);
						}

						cpy_file = m_dir_name + @"\" +  m_base_name;
						next_file = string.Format(cpy_file + "_{0:d2}.txt",m_file_count);
						finf = new FileInfo(next_file);
						finf.Delete();
						m_stream.Close();
						m_file.CopyTo(next_file,false);
						m_stream = m_file.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);

					}
					m_file.Refresh();
				}
		

				// Modes 1 and 2 give FAITAL and WARNING, and any other value, 0 included, gives
				// DEBUG. Each line is the culture-formatted time, a colon, the milliseconds
				// without padding (7 gives ":7"), the level, the message and CRLF.
				switch(mode){
					case 1:		// FAITAL
						s = string.Format(now.ToString() +":{0:d},FAITAL,{1}\r\n", now.Millisecond, message);
						break;
					case 2:		// WARNING
						s = string.Format(now.ToString() +":{0:d},WARNING,{1}\r\n", now.Millisecond, message);
						break;
					default:	// DEBUG
						s = string.Format(now.ToString() +":{0:d},DEBUG,{1}\r\n", now.Millisecond, message);
						break;

				}
				// The encoding name is resolved on every write, so an unknown name throws and is
				// recorded as the last error.
				byteDatas = System.Text.Encoding.GetEncoding(m_encode).GetBytes (s);
				m_stream.Write (byteDatas, 0, byteDatas.Length);
				m_stream.Flush();

			}catch (System.Exception ex)
			{
				m_last_error = ex.Message;
			}
		}

		public void write_title()
		{
			write(this.SetTitle);
		}

		/// <summary>
		/// Writes the text exactly as given: no timestamp, level or line break is added, no size
		/// check is made and the instance lock is not taken.
		/// </summary>
		public void write(string message)
		{
			try{
				byte[] byteDatas = System.Text.Encoding.GetEncoding(m_encode).GetBytes (message);
				m_stream.Write (byteDatas, 0, byteDatas.Length);
				m_stream.Flush();
			}catch (System.Exception ex)
			{
				m_last_error = ex.Message;
			}

		}
	}
}
