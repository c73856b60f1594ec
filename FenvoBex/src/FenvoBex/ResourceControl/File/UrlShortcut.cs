/*
 * Reads and writes the keys of a URL shortcut file through one INIFileControl created on that file
 * when the object is built. The base URL lives in the DEFAULT section, while the URL and Modified
 * keys live in InternetShortcut. Each getter turns any exception from the INI reader into an empty
 * string, and each setter turns any exception from the writer into false, so callers get no
 * exceptions from these methods. No method needs another to have been called first.
 */
using FenvoBex.ResourceControl.File;

namespace FenvoBex.ResourceControl.File
{
	/// <summary>
	/// URLショートカット編集クラス
	/// </summary>
	public class UrlShortcut
	{
		#region 定数

		// URLショートカット定義
		/// <summary>セクション名</summary>
		public const string __SECTION_BASE = "DEFAULT";
		/// <summary>セクション名</summary>
		public const string __SECTION_TARGET = "InternetShortcut";
		/// <summary>キー名称 ベースURL</summary>
		public const string __KEY_BASEURL = "BASEURL";
		/// <summary>キー名称 目的のURL</summary>
		public const string __KEY_URL = "URL";
		/// <summary>キー名称 更新情報</summary>
		public const string __KEY_MODIFIED = "Modified";

		#endregion

		#region 変数
		/// <summary>対象ファイル名称</summary>
		private		string				m_original_name		= "";
		/// <summary>対象ファイルのINIFileControlクラス</summary>
		private		INIFileControl		m_ini				= null;

		#endregion

		#region クラスの実装

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="shortcut_name">URLショートカットファイル</param>
		public UrlShortcut(string shortcut_name)
		{
			m_original_name = shortcut_name;
			// Every accessor goes through this single instance, so the name fixed here is the only
			// file the object ever reads or writes.
			m_ini = new INIFileControl(m_original_name, false);
		}
		#endregion

		#region 操作メソッドその１

		// セクション「DEFAULT」
		/// <summary>
		/// ベースURLの取得
		/// </summary>
		/// <returns>ベースURl</returns>
		public string GetBaseURL()
		{
			string ret = "";
			try
			{
				// Whatever the reader returns passes through unchanged; only a thrown exception
				// becomes the empty string below.
				ret = m_ini.ReadValue(__SECTION_BASE, __KEY_BASEURL);
			}
			catch
			{
				ret = "";
			}
			return ret;
		}

		/// <summary>
		/// ベースURLの登録
		/// </summary>
		/// <param name="base_url">ベースURL</param>
		/// <returns>True:成功、False:失敗</returns>
		public bool SetBaseURL(string base_url)
		{
			bool ret;
			try
			{
				// The writer's own result is returned as is, so false can come from the writer
				// itself as well as from a caught exception.
				ret = m_ini.WriteValue(__SECTION_BASE, __KEY_BASEURL, base_url);
			}
			catch
			{
				ret = false;
			}
			return ret;
		}
		#endregion

		#region 操作メソッドその２

		// セクション「InternetShortcut」
		/// <summary>
		/// URLの取得
		/// </summary>
		/// <returns>URl</returns>
		public string GetURL()
		{
			string ret = "";
			try
			{
				ret = m_ini.ReadValue(__SECTION_TARGET, __KEY_URL);
			}
			catch
			{
				ret = "";
			}
			return ret;
		}

		/// <summary>
		/// URLの登録
		/// </summary>
		/// <param name="url">URL</param>
		/// <returns>True:成功、False:失敗</returns>
		public bool SetURL(string url)
		{
			bool ret;
			try
			{
				ret = m_ini.WriteValue(__SECTION_TARGET, __KEY_URL, url);
			}
			catch
			{
				ret = false;
			}
			return ret;
		}
		#endregion

		#region 操作メソッドその３

		// セクション「InternetShortcut」
		/// <summary>
		/// 更新情報の取得
		/// </summary>
		/// <returns>更新情報</returns>
		public string GetModified()
		{
			string ret;
			try
			{
				// Unlike the other getters, ret starts with no value here; the catch branch is
				// what makes it assigned on every path.
				ret = m_ini.ReadValue(__SECTION_TARGET, __KEY_MODIFIED);
			}
			catch
			{
				ret = "";
			}
			return ret;
		}

		/// <summary>
		/// 更新情報の登録
		/// </summary>
		/// <param name="modified">更新情報</param>
		/// <returns>True:成功、False:失敗</returns>
		public bool SetModified(string modified)
		{
			bool ret;
			try
			{
				ret = m_ini.WriteValue(__SECTION_TARGET, __KEY_MODIFIED, modified);
			}
			catch
			{
				ret = false;
			}
			return ret;
		}
		#endregion

	}
}
