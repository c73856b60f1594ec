using System;
namespace Norlalio
{
	#region structure


	/// <summary>
	/// 構造体:Memo情報
	/// </summary>
	public class struct_memo
	{
		/// <summary>ID</summary>
		public long id = 0;
		/// <summary>領域 0:メモ</summary>
		public long kind = 0;
		/// <summary>登録日</summary>
		public DateTime regist_ymd;
		/// <summary>会社名</summary>
		public string  company_name = "";
		/// <summary>名称</summary>
		public string  name = "";
		/// <summary>住所</summary>
		public string  address = "";
		/// <summary>TEL</summary>
		public string  tel = "";
		/// <summary>FAX</summary>
		public string  fax = "";
		/// <summary>mail</summary>
		public string  mail = "";
		/// <summary>メモの内容</summary>
		public string  memo = "";
		/// <summary>更新日</summary>
		public DateTime update_ymd;

		/// <summary>
		/// Memo構造体の初期化
		/// </summary>
		public struct_memo()
		{
			// update_ymd is not set here and stays DateTime.MinValue until assigned.
			regist_ymd		= DateTime.Now;
		}
	}
	#endregion
}
