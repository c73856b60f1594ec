using System;
using System.IO;
using System.Threading;

namespace FenvoBex.ResourceControl.File
{
	/// <summary>
	/// 指定されたファイルの新着情報を返却する
	/// </summary>
	public class Tail : IDisposable
	{
		#region 変数の定義
		/// <summary>
		/// 最終エラー
		/// </summary>
		public string m_last_error = "";
		/// <summary>ファイル名称</summary>
		private string m_tail_file_name = "";
		/// <summary>ループ継続</summary>
		private bool m_tail_loop = true;
		/// <summary>Tail実行中のスレッド</summary>
		private Thread m_tail_thread = null;
		#endregion

		#region デリゲート
		/// <summary>Tailエラー通知イベント。エラー発生時に呼ばれる。</summary>
		/// <param name="sender">Tailクラス</param>
		/// <param name="message">通知メッセージ</param>
		public delegate void EventHandler_TailError(Tail sender, string message);

		/// <summary>Tail通知イベント。ファイルに新着情報が行われた場合に呼ばれる。</summary>
		/// <param name="sender">Tailクラス</param>
		/// <param name="data">新着で追加された情報</param>
		public delegate void EventHandler_TailNotify(Tail sender, string data);

		/// <summary>Tail通知イベント。スレッドが終了した後も呼ばれる。</summary>
		/// <param name="sender">Tailクラス</param>
		public delegate void EventHandler_TailStop(Tail sender);
		#endregion

		#region イベント

		/// <summary>
		/// Tail通知イベント。ファイルに新着情報が行われた場合に呼ばれる。
		/// </summary>
		public event EventHandler_TailNotify event_TailNotify;

		/// <summary>Tailエラー通知イベント。エラー発生時に呼ばれる。</summary>
		public event EventHandler_TailError event_TailError;

		/// <summary>Tail実行中スレッド終了イベント。スレッドが終了した後も呼ばれる。</summary>
		public event EventHandler_TailStop event_TailStop;

		#endregion

		#region クラスの実装

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Tail(string serial)
		{
			// serial is not stored; the constructor only resets the last error.
			ClearLastError();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			try
			{
				if(m_tail_thread != null)
				{
					StopTail();
				}
			}
			catch
			{
			}
		}
		#endregion

		#region プロバティの設定

		/// <summary>
		/// 実行TAILファイル名称
		/// </summary>
		[System.ComponentModel.Category("状態管理")]
		[System.ComponentModel.DescriptionAttribute("TAIL対象ファイル名称")]
		[System.ComponentModel.DefaultValueAttribute(typeof(string), "")]
		public string PT_TailFileName
		{
			get
			{
				return m_tail_file_name;
			}
		}
		#endregion

		#region Tailの実装

		/// <summary>
		/// Tailメイン処理
		/// </summary>
		private void ThreadTail()
		{
			// FileShare.ReadWrite lets the file be opened while another process keeps it open for
			// writing.
			try
			{	// FileStreamで開く
				// ファイルシェアモードは、読み込みおよび書き込み
				// （ファイル参照しながら、変更は行わない）
				using (StreamReader reader = new
					StreamReader(new FileStream(m_tail_file_name,
				FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{	// 現在のストリーム長を取得
					// Starts at the current end, so only lines written after StartTail are
					// reported; existing content is skipped.
					long len = reader.BaseStream.Length;
					// ファイルアクセス開始
					m_tail_loop = true;

					while (m_tail_loop)
					{	// ファイルアクセス監視間隔
						// Polls every 100 ms; the loop ends only when m_tail_loop is cleared or on
						// an exception.
						Thread.Sleep(100);
						// A file cut shorter (truncated or recreated) is read again from its start.
						if (reader.BaseStream.Length < len)
						{
							len = 0;
						}
						// ファイルサイズの比較
						if (reader.BaseStream.Length != len)
						{	// 監視済みストリーム長分読み飛ばす
							reader.BaseStream.Seek(len, SeekOrigin.Begin);
							// ここまでが更新されたデータ

							// 文字列部分を読み込んでいく
							string buffer = "";

							// 1行ごとに通知処理
							while ((buffer = reader.ReadLine()) != null)
							{
								if(event_TailNotify != null)
								{
									// Handlers run on the tail thread, so a form must marshal back
									// to the UI thread before touching controls.
									event_TailNotify(this, buffer);
								}
							}
							// ストリーム長を再取得
							len = reader.BaseStream.Position; // 再取得
						}
					}
					reader.Close();
				}
			}
			catch (ThreadAbortException)
			{	// StopTail's Abort is no error; the thread goes on to raise the stop event
				Thread.ResetAbort();
			}
			catch (Exception e)
			{
				m_last_error = e.Message;
				try
				{	// エラー発生をエレベートする
					if(event_TailError != null)
					{	//イベントが設定されていない場合は無効
						event_TailError(this, m_last_error);
					}
				}
				catch (Exception ee)
				{
					m_last_error = ee.Message;
				}
			}
			// Raised after normal, error and stopped exits, on the tail thread.
			if (event_TailStop != null)
			{
				event_TailStop(this);
			}
		}

		/// <summary>
		/// 最終エラーメッセージのクリア
		/// </summary>
		public void ClearLastError()
		{
			m_last_error = "";
		}

		/// <summary>
		/// Tail開始
		/// </summary>
		/// <param name="file_name">対象ファイル名称</param>
		/// <returns>True:正常</returns>
		public bool StartTail(string file_name)
		{
			bool ret = false;
			try
			{
				// Only one tail per instance; a second start fails until StopTail clears the
				// thread.
				if (m_tail_thread != null)
				{
					throw new Exception("既に起動中です。");
				}
				ThreadStart dg = new ThreadStart(this.ThreadTail);
				// The name is set before the thread starts because ThreadTail reads it on entry.
				m_tail_file_name = file_name;
				m_tail_thread = new Thread(dg);
				m_tail_thread.Start();
				ret = true;
			}
			catch (Exception e)
			{
				m_last_error = e.Message;
			}

			return ret;
		}

		/// <summary>
		/// Tail停止
		/// </summary>
		/// <returns>True:正常</returns>
		public bool StopTail()
		{
			bool ret = false;
			try
			{	// スレッド起動中かどうかの判断はあくまでもここでは「スレッドの空判定」
				// スレッド自体というよりはThreadTailの起動中の判断なので
				// Threadクラスに存在しているかで判断している
				// スレッドが終了しているかどうかは別問題
				if (m_tail_thread != null)
				{
					m_tail_loop = false;
					// Gives the loop one poll interval to see the flag before Abort forces the
					// thread to end.
					Thread.Sleep(100);
					m_tail_thread.Abort();
					m_tail_thread = null;
				}
				ret = true;
			}
			catch (Exception e)
			{
				m_last_error = e.Message;
			}
			return ret;
		}

		/// <summary>
		/// Tail通知停止
		/// </summary>
		/// <returns>True:正常</returns>
		public bool NotifyOFFTail()
		{
			bool ret = false;
			try
			{
				// Clearing the events stops notifications while the thread keeps polling the file.
				event_TailError = null;
				event_TailNotify = null;
				ret = true;
			}
			catch (Exception e)
			{
				m_last_error = e.Message;
			}
			return ret;
		}
		#endregion

		#region ファイル情報の取得

		/// <summary>
		/// ファイル情報を返却する
		/// </summary>
		/// <param name="path">対象ファイル名称</param>
		/// <returns>成功はFileInfo、失敗はnull</returns>
		public FileInfo GetInfo(string path)
		{
			FileInfo ret = null;
			try
			{	//ファイル

				ret = new FileInfo(path);

				// A path to a missing file is treated as failure and returns null.
				if (!ret.Exists)
				{
					throw new Exception();
				}
			}
			catch (Exception e)
			{
				m_last_error = e.Message;
				if (ret != null)
				{
					ret = null;
				}
			}
			return ret;
		}
		#endregion
	}
}
