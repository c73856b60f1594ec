/*
 * Gathers string and byte conversions: splitting delimited text with quoted fields, dropping a
 * file extension, turning text into hex strings and back, copying chars to and from two-byte
 * pairs, comparing and searching byte arrays, and guessing a text encoding from raw bytes. Many
 * instance methods catch their own exceptions, store the message in m_last_error and return null,
 * -1, false or an empty string, so a caller reads the error property after a failed call. The hex
 * helpers feed each other, so string_to_byte is string_to_hexa followed by hexa_to_byte. The
 * static methods cannot reach the stored error and report failure only through their return
 * values.
 */
using System;
using System.Collections;
using System.Text;

namespace FenvoBex.ResourceControl
{
	/// <summary>
	/// 文字列操作クラス
	/// </summary>
	public class StringControl : System.IDisposable
	{
		#region 変数の定義

		/// <summary>
		/// Only the instance CutExtention reads this value; the constructor sets it and nothing
		/// else changes it.
		/// </summary>
		string	m_string = "";			// システム名称
		string	m_last_error = "";		// 最終エラー情報

		#endregion

		#region クラスの実装

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public StringControl()
		: this("")
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <desc>システム名称を指定してクラスを初期化します</desc>
		/// <param name="name">システム名称</param>
		public StringControl(string name)
		{
			m_string = name;			// システム名称
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
		}
		#endregion

		#region プロバティの設定

		/// <summary>
		/// 最終エラー情報プロパティ
		/// </summary>
		[System.ComponentModel.Category("状態管理")]
		[System.ComponentModel.DefaultValue(typeof(string),"")]
		[System.ComponentModel.Description("最終エラー情報")]
		public string error
		{
			get
			{
				return m_last_error;
			}
			set
			{
				m_last_error = value;
			}
		}

		/// <summary>
		/// 最終エラー情報クリア
		/// </summary>
		public void ClearLastError()
		{
			m_last_error = "";
		}

		#endregion

		#region 文字列の分解、分離

		/// <summary>
		/// CSV分解
		/// </summary>
		/// <param name="str">分解対象の文字列</param>
		/// <param name="tag">区切り文字</param>
		/// <returns>分解後の文字列配列</returns>
		public string[] SplitCSVString(string str, char tag)
		{
			string[] strRet = null;
			try
			{
				int i = 0, j;
				char c;
				bool quoted=false;
				ArrayList arrRet;

				// A null input records this message and returns null instead of an array.
				if(str==null)throw new Exception("エラー：パラメタが指定されていません。");

				j = str.Length;
				int k = 0;

				arrRet = new ArrayList();

				// The loop runs one step past the end so that position j acts as a closing
				// delimiter; for 'a,"b,c",d' with tag ',' the comma inside quotes is passed over
				// while quoted is true, giving a, b,c and d.
				for (; i <= j; i++)
				{
					c = (i < j) ? str[i] : tag;	// the end of the text closes the last field
					if(!quoted && c == tag)		// コンマだったら、直前までの文字列で配列に登録
					{
						string field = str.Substring(k, i - k);
						// Only a field that both starts and ends with a quote loses its outer
						// pair, so '"x""y"' becomes 'x""y'; an empty input gives one empty field,
						// and "a," gives "a" and an empty field.
						if(field.StartsWith("\"") && field.EndsWith("\""))
						{
							field = field.Substring(1, field.Length-2);
						}
						arrRet.Add(field);
						// 開始位置の修正
						k = i + 1;
					}
					else if(c == '"')
					{
						// Quote marks only flip the state; they stay in the field text until the
						// check above strips an outer pair.
						quoted = !quoted;
					}
				}
				strRet = (string[]) arrRet.ToArray(typeof(string));
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				strRet = null;
			}
			return strRet;
		}

		/// <summary>
		/// 拡張子を文字列から取り除く
		/// </summary>
		/// <param name="file">対象ファイル名</param>
		/// <returns>対象ファイル名（拡張子はない）</returns>
		static public string CutExtention(string file)
		{
			string retExt = "";
			string[] parts = null;
			int i;

			try
			{
				// Rejoins every dot-separated part but the last: "a.b.c" splits into a, b and c,
				// and the loop from i = 2 adds only ".b", giving "a.b"; a name with no dot comes
				// back whole, and a null name gives an empty string.
				parts = file.Split('.');
				retExt += parts[0];
				i = 2;

				for (; i < parts.Length; i++)
				{
					retExt += "." + parts[i - 1];
				}
			}
			catch
			{
				retExt = "";
			}
			return retExt;
		}

		/// <summary>
		/// 拡張子を文字列から取り除く
		/// </summary>
		/// <returns>対象ファイル名（拡張子はない）</returns>
		public string CutExtention()
		{
			string retExt = "";
			string[] parts = null;
			int i;

			try
			{
				// Same steps as the static overload, applied to the name given to the constructor;
				// here a failure also records the message.
				parts = m_string.Split('.');
				retExt += parts[0];
				i = 2;

				for (; i < parts.Length; i++)
				{
					retExt += "." + parts[i - 1];
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				retExt = "";
			}
			return retExt;
		}

		#endregion

		#region 精査

		/// <summary>
		/// 16進数の文字列をstringに変換する
		/// </summary>
		/// <param name="str_hexa_data">対象文字列郡</param>
		/// <param name="encoding">変換用charコード</param>
		/// <returns>変換後の文字列、失敗時は空文字</returns>
		public string hexa_to_string(string str_hexa_data,Encoding encoding)
		{
			byte[]	by_data;

			// Empty, null or non-hex input makes the parser return null, which becomes the empty
			// string rather than reaching the encoding.
			by_data = hexa_to_byte(str_hexa_data);
			if(by_data == null)return "";

			return encoding.GetString(by_data, 0, by_data.Length);
		}
		/// <summary>
		/// 16進数の文字列をstringに変換する
		/// </summary>
		/// <param name="str_hexa_data">対象文字列郡</param>
		/// <returns>変換後の文字列、失敗時は空文字</returns>
		public string hexa_to_string(string str_hexa_data)
		{
			return hexa_to_string(str_hexa_data,Encoding.ASCII);
		}

		/// <summary>
		/// 16進数の文字列をbyte配列に変換する
		/// </summary>
		/// <param name="s">対象文字列郡</param>
		/// <returns>失敗時はnull、それ以外は変換データが反映された配列</returns>
		public byte[] hexa_to_byte(string s)
		{
			try
			{
				if (s.Length == 0)return null;
				// Separators are dropped first, so "01-2A", "01:2A" and "01 2A" all parse alike.
				s = s.Replace(" ", "");						// 空白,.,-,:はすべてのぞく
				s = s.Replace("-", "");
				s = s.Replace(".", "");
				s = s.Replace(":", "");
				// An odd count gets a leading zero: "12A" becomes "012A", which parses as the
				// bytes 0x01 and 0x2A.
				if (s.Length % 2 != 0)
				{
					s = "0" + s;
				}
				int nBytes = s.Length / 2;						// バイナリ型sに採用
				byte[] bin16 = new byte[nBytes];				// 16進否ﾞ引きのデータ
				for (int i = 0; i < nBytes; ++i)
				{
					// Any pair that is not hex makes Parse throw, and the catch turns the whole
					// call into null without recording an error.
					bin16[i] = byte.Parse(s.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
				}
				return bin16;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// BitConverter joins pairs with hyphens, as in "01-2A", so swapping the hyphen gives
		/// "01:2A" for a colon separator; a null or empty array still gives an empty string.
		/// </summary>
		public string byte_to_hexa(byte[] b,string separator)
		{
			string ret = byte_to_hexa(b);
			return ret.Replace("-",separator);
		}

		/// <summary>
		/// byte配列を文字列に変換する
		/// </summary>
		/// <param name="b">対象文字列郡</param>
		/// <returns>変換データが反映された文字列、データがない場合は空文字</returns>
		public string byte_to_hexa(byte[] b)
		{
			if(b == null)		return "";
			if(b.Length == 0)	return "";
			return System.BitConverter.ToString(b);
		}

		/// <summary>
		/// 文字列を16進数の文字列に変換する
		/// </summary>
		/// <param name="str_data">対象文字列</param>
		/// <returns>変換データが反映された文字列、データがない場合は空文字</returns>
		public string string_to_hexa(string str_data)
		{
			// Encoding.Default decides the bytes, so the hex text follows the platform's default
			// encoding.
			return byte_to_hexa(System.Text.Encoding.Default.GetBytes(str_data));
		}

		/// <summary>
		/// 文字列を16進数の文字列に変換する
		/// </summary>
		/// <param name="str_data">対象文字列</param>
		/// <returns>変換データが反映された文字列、データがない場合は空文字</returns>
		public string string_to_hexa(string str_data,string separator)
		{
			return byte_to_hexa(System.Text.Encoding.Default.GetBytes(str_data),separator);
		}

		/// <summary>
		/// 文字列をbyte配列に変換する
		/// </summary>
		/// <param name="str_data">対象文字列</param>
		/// <returns>変換データが反映された配列、失敗時はnull</returns>
		public byte[] string_to_byte(string str_data)
		{
			// A round trip through hex text, so the result equals the default-encoded bytes; an
			// empty string gives empty hex text, which hexa_to_byte turns into null rather than an
			// empty array.
			return hexa_to_byte(string_to_hexa(str_data));
		}

		#endregion

		#region byte配列に関する操作

		/// <summary>
		/// byte配列の丸呑み一致確認
		/// </summary>
		/// <param name="src1">検査対象1</param>
		/// <param name="src2">検査対象2</param>
		/// <param name="length">数</param>
		/// <returns>true:一致、false:不一致</returns>
		public bool	ByteArrayComp(byte[] src1,byte[] src2,int length)
		{
			bool ret = true;
			int i;
			try
			{
				// Only the first length bytes are compared, so a length of zero or less returns
				// true, and an index past either array's end throws and is reported as false with
				// the message stored.
				for(i=0;i<length;i++)
				{
					if(src1[i] != src2[i])
					{
						ret = false;
						break;
					}
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// byte配列から指定されたbyte列を仕入る
		/// </summary>
		/// <param name="src1">検査対象</param>
		/// <param name="src2">索敵対象</param>
		/// <param name="length">検査数</param>
		/// <param name="start_index">開始位置</param>
		/// <returns>見つかった位置、見つからない場合は-1</returns>
		public int SearchByteArray(byte[] src1,byte[] src2,int start_index,int length)
		{
			int ret = -1;
			int i,j;
			try
			{
				// Positions are counted from start_index and the returned value already includes
				// that offset; a candidate that fails partway resets ret to -1 and the scan goes
				// on. With src1 {9, 1, 2}, src2 {1, 2}, start_index 0 and length 2, the match at i
				// = 1 returns 1. A length of zero leaves -1, and reading past an array's end is
				// reported as -1.
				for(i=0;i < src1.Length;i++)
				{
					if(src1[i+start_index] == src2[0])
					{
						for(j=0;j<length;j++)
						{
							if(src1[i+start_index+j] != src2[j])
							{
								ret = -1;
								break;
							}
							else
							{
								ret = start_index+i;	
							}
						}
						if(ret >= 0)break;
					}
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				ret = -1;
			}
			return ret;
		}

		/// <summary>
		/// IPアドレスの変換
		/// </summary>
		/// <param name="data">変換元となるIPアドレスデータ</param>
		/// <returns>変換済みのIPアドレス</returns>
		public int[] ToByteIPArrayFromString(string data)
		{
			string[] buffer = new string[4];
			int[] ret = new int[4];
			char[] token = new char[1];
			int i;

			try
			{
				token[0]=char.Parse(".");
				// At most 4 parts; a missing or non-numeric part sets error and returns null.
				buffer = data.Split(token,4);
				for(i=0;i<4;i++)
				{
					// Each part is converted as a plain integer with no byte-range limit, so a
					// part of "300" is kept as 300.
					ret[i]=System.Convert.ToInt32(buffer[i]);
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				ret = null;
			}
			return ret;
		}

		/// <summary>
		/// バイト配列への変換
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <returns>変換値</returns>
		public byte[] ToByteArrayFromString(string data)
		{
			byte[] byte_buffer=null;	// バイト配列に変換したデータの格納領域
			int	size,sp;
			char[] temp_buffer=null;	// 文字データの格納領域
			try
			{
				temp_buffer = new char [data.Length];
				byte_buffer = new byte [data.Length * 2];
				data.CopyTo(0,temp_buffer,0,data.Length);
				size=0;
				sp=0;
				while(size < data.Length)
				{
					// Each char becomes two bytes from BitConverter in the machine's byte order,
					// so "AB" fills four bytes of the buffer sized at twice the length; a null
					// string throws and gives null.
					Array.Copy(BitConverter.GetBytes(temp_buffer[size]),0,byte_buffer,sp,2);
					size++;
					sp+=2;
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				byte_buffer=null;
			}
			return byte_buffer;
		}

		/// <summary>
		/// 文字列に変換
		/// </summary>
		/// <param name="data">対象byte配列</param>
		/// <returns>変換値</returns>
		public string ToStringFromByteArray(byte[] data)
		{
			string strRet="";
			int	it;
			try
			{
				for(it = 0;it < data.Length;it+=2)
				{
					// Reads two bytes at a time back into one char, the inverse of
					// ToByteArrayFromString; an odd length makes the last step throw, so the whole
					// result is null.
					strRet += Char.ToString(BitConverter.ToChar(data,it));
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				strRet=null;
			}
			return strRet;
		}

		/// <summary>
		/// 文字列に変換
		/// </summary>
		/// <param name="data">対象byte配列</param>
		/// <param name="start_index">開始位置</param>
		/// <param name="length">長さ</param>
		public string ToStringFromByteArray(byte[] data,int start_index,int length)
		{
			string strRet="";
			int	i;
			char c;
			try
			{
				// length counts bytes from start_index; a zero char ends the text early.
				for(i = start_index;i < data.Length && i<start_index+length;i+=2)
				{
					// Two bytes are read per step from start_index, so an odd start pairs bytes
					// across the char layout written by ToByteArrayFromString.
					c = BitConverter.ToChar(data,i);
					if(c == 0)break;
					strRet += Char.ToString(c);
				}
			}
			catch(Exception e)
			{
				m_last_error = e.Message;
				strRet=null;
			}
			return strRet;
		}
		#endregion

		#region 静的メソッド
		/// <summary>
		/// 文字列の有無チェック
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <returns>true:空、false:空でない</returns>
		static public bool IsEmpty(string data)
		{
			bool bRet = true;
			try
			{
				// Null and zero-length both count as empty; whitespace-only text such as " "
				// counts as not empty.
				if(data == null)
				{
					bRet = true;
				}
				else if(data.Length <= 0)
				{
					bRet = true;
				}
				else
				{
					bRet = false;
				}
			}
			catch
			{
				bRet = true;
			}
			return bRet;
		}

		/// <summary>
		/// WebでのSpace対策（何も入っていない場合は「&amp;#160;」と返す）
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <returns>対応後の文字列</returns>
		static public string CheckWEBSpace(string data)
		{
			// "&#160;" is the HTML non-breaking space, so an empty web cell still renders; null
			// input also ends up here.
			string	retString = "&#160;";
			try
			{
				if(data.Length > 0)
				{
					retString = data;
				}
			}
			catch
			{
				retString = "&#160;";
			}
			return retString;
		}

		/// <summary>
		/// 正規表現チェック
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <param name="expression">チェック正規表現</param>
		/// <returns>true:一致、false:不一致</returns>
		public static bool CheckRegularExpression(string data,string expression)
		{
			bool bRet = false;
			System.Text.RegularExpressions.Regex regex = null;
			try
			{
				// An invalid pattern or a null argument throws inside the try and the empty catch
				// leaves false; the pattern is not anchored unless the caller anchors it, so a
				// match anywhere in data is enough.
				regex = new System.Text.RegularExpressions.Regex(expression);

				if(regex.IsMatch(data))
				{
					bRet = true;
				}
			}
			catch
			{
			}
			return bRet;
		}

		/// <summary>
		/// メールアドレスのチェック
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <returns>true:一致、false:不一致</returns>
		public static bool  CheckMailAddress(string data)
		{
			bool bRet = false;
			System.Text.RegularExpressions.Regex regex = null;
			try
			{
				regex = new System.Text.RegularExpressions.Regex(@"^\S+@\S+\.\S+$");

				if(regex.IsMatch(data))
				{
					bRet = true;
				}
			}
			catch
			{
			}
			return bRet;
		}

		/// <summary>
		/// 電話番号のチェック
		/// </summary>
		/// <param name="data">対象文字列</param>
		/// <returns>true:一致、false:不一致</returns>
		public static bool CheckTelNumber(string data)
		{
			bool bRet = false;
			System.Text.RegularExpressions.Regex regex = null;
			try
			{
				// "03-1234-5678" passes and "0312345678" fails; exactly three digit groups are
				// needed, and -+ also accepts runs of hyphens such as "03--1234-5678".
				regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+-+[0-9]+-+[0-9]+$");

				if(regex.IsMatch(data))
				{
					bRet = true;
				}
			}
			catch
			{
			}
			return bRet;
		}

		/// <summary>
		/// 文字コードの判別
		/// </summary>
		/// <param name="byts">文字コードを調べるデータ</param>
		/// <returns>適当と思われるEncodingオブジェクト。
		/// 判断できなかった時はnull。</returns>
		public static System.Text.Encoding GetCode(byte[] byts)
		{
			const byte bEscape = 0x1B;
			const byte bAt = 0x40;
			const byte bDollar = 0x24;
			const byte bAnd = 0x26;
			const byte bOpen = 0x28;    //'('
			const byte bB = 0x42;
			const byte bD = 0x44;
			const byte bJ = 0x4A;
			const byte bI = 0x49;

			int len = byts.Length;

			// First pass: any byte up to 6, 0x7F or 0xFF marks the data as binary-like, and a zero
			// byte counts toward UTF-16 only when it is neither first nor last and follows a byte
			// at or below 0x7F. For "A\0B\0" the zero at index 1 counts, so Unicode is returned;
			// control bytes without such a zero give null.
			int	nbinary = 0;
			int	nuni = 0;
			//制御文字調べる
			//NUL(0x00)からACK(0x06)までの間にあるか調べる
			for (int i = 0; i < len; i++)
			{
				//SOHに会う前にNULがあったらUnicode?
				if (byts[i] <= 6 || byts[i] == '\x7F' || byts[i] == '\xFF')
				{
					nbinary++;
					if (len - 1 > i && byts[i] == 0 && i > 0 && byts[i - 1] <= '\x7F')
					{
						nuni++;
					}
				}
			}
			if (nbinary > 0)
			{
				//0x00を許可するエンコーディングはUnicodeのみ
				if (nuni > 0)
				{
					return System.Text.Encoding.Unicode;
				}
				else
				{
					//制御文字が発見されたのでnullを返す
					return null;
				}
			}

			// Reached only with no control bytes: an escape followed by one of the JIS sequences
			// below returns code page 50220 at once, an escape followed by a byte of 0x80 or more
			// returns ASCII, and other escapes are passed over.
			int	njis_0208 = 0;
			int njis_0212 = 0;
			int neuc = 0;
			int nsjis = 0;
			int nutf8 = 0;
			byte byte1;
			byte byte2;

			for (int i = 0; i < len - 1; i++)
			{
				byte1 = byts[i];
				byte2 = byts[i + 1];

				if (byte1 == bEscape)
				{
					//JIS
					if (byte2 >= 128) //'\x80'
					{
						//not Japanese
						return System.Text.Encoding.ASCII;
					}
					else if (len - 2 > i && byte2 == bDollar && byts[i + 2] == bAt)
					{
						//JIS_0208 1978
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
					else if (len - 2 > i && byte2 == bDollar && byts[i + 2] == bB)
					{
						//JIS_0208 1983
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
					else if (len - 5 > i && byte2 == bAnd && byts[i + 2] == bAt && byts[i + 3] == bEscape &&
						byts[i + 4] == bDollar && byts[i + 5] == bB)
					{
						//JIS_0208 1990
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
					else if (len - 3 > i && byte2 == bDollar && byts[i + 2] == bOpen && byts[i + 3] == bD)
					{
						//JIS_0212
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
					else if (len - 2 > i && byte2 == bOpen && (byts[i + 2] == bB || byts[i + 2] == bJ))
					{
						//JIS_ASC
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
					else if (len - 2 > i && byte2 == bOpen && byts[i + 2] == bI)
					{
						//JIS_KANA
						//JIS
						return System.Text.Encoding.GetEncoding(50220);
					}
				}
			}

			//SJIS幅調べる
			for (int i = 0; i < len - 1; i++)
			{
				// Each of the three passes counts the bytes covered by matching multi-byte
				// sequences and jumps past a match, so the counts are scored independently over
				// the same data.
				byte1 = byts[i];
				byte2 = byts[i + 1];
				if (((byte1 >= 129 && byte1 <= 159) || (byte1 >= 224 && byte1 <= 252)) &&
					((byte2 >= 64 && byte2 <= 126) || (byte2 >= 128 && byte2 <= 252)))
				{
					nsjis += 2;
					i++;
				}
			}
			//EUC幅調べる
			for (int i = 0; i < len - 1; i++)
			{
				byte1 = byts[i];
				byte2 = byts[i + 1];
				if ((byte1 >= 161 && byte1 <= 254 && byte2 >= 161 && byte2 <= 254) ||
					(byte1 == 0x8e && byte2 >= 161 && byte2 <= 223))
				{
					neuc += 2;
					i++;
				}
				else if (len - 2 > i && byte1 == 0x8e && byte2 >= 161 && byte2 <= 254 &&
					byts[i + 2] >= 161 && byts[i + 2] <= 254)
				{
					// The first branch already takes 0x8E followed by 161 to 223, so this
					// three-byte form only counts when the second byte is above 223.
					neuc += 3;
					i += 2;
				}
			}
			//UTF-8幅調べる
			for (int i = 0; i < len - 1; i++)
			{
				byte1 = byts[i];
				byte2 = byts[i + 1];
				// Only two- and three-byte forms are counted; lead bytes from 0xF0 up add nothing.
				if (byte1 >= 0xc0 && byte1 <= 0xdf && byte2 >= 0x80 && byte2 <= 0xbf)
				{
					nutf8 += 2;
					i++;
				}
				else if (len - 2 > i && byte1 >= 0xe0 && byte1 <= 0xef && byte2 >= 0x80 && byte2 <= 0xbf &&
					byts[i + 2] >= 0x80 && byts[i + 2] <= 0xbf)
				{
					nutf8 += 3;
					i += 2;
				}
			}
			//適当につじつまを合せる
			//全体的にSJISっぽい時はSJISとする
			if (nsjis > neuc && nsjis > nutf8)
			{
				return System.Text.Encoding.GetEncoding(932);
			}
			else if (neuc > nsjis && neuc > nutf8)
			{
				return System.Text.Encoding.GetEncoding(51932);
			}
			else if (nutf8 > nsjis && nutf8 > neuc)
			{
				// For E3 81 82 the counts are SJIS 2, EUC 0 and UTF-8 3, so this branch is taken.
				return System.Text.Encoding.UTF8;
			}
			else
			{
				// Reached on any tie for the top count, including all zeros for plain ASCII or an
				// empty array.
				return null;
			}

		}
		#endregion
	}

}
