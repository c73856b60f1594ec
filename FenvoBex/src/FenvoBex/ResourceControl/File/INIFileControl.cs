/*
 * Reads and writes entries of one INI file, named by PT_IniFileName, through the Win32 functions
 * GetPrivateProfileString and WritePrivateProfileString. Every read goes through z_GetString,
 * which fills a byte buffer of PT_MaxBufferLen bytes. A null key or section makes it return key or
 * section names as a NUL-separated list, which ReadValues and ReadSections split into arrays. The
 * read, write and remove methods catch exceptions, keep the message in m_last_error and return
 * false or null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenvoBex.ResourceControl.File
{
    /// <summary>
    /// INIFileControl.
    /// </summary>
    public class INIFileControl
    {
        // Windows API の宣言
        [DllImport( "kernel32.dll", EntryPoint = "GetPrivateProfileString" )]
        public static extern uint GetPrivateProfileString( string lpApplicationName, string lpEntryName, string lpDefault, byte[] lpReturnedString, uint nSize, string lpFileName );

        /// <summary>
        /// Returns zero on failure. A null entry string deletes the key and a null key deletes the
        /// whole section, which RemoveValue and RemoveSection rely on.
        /// </summary>
        [DllImport( "kernel32.dll", EntryPoint = "WritePrivateProfileString" )]
        public static extern uint WritePrivateProfileString( string lpApplicationName, string lpEntryName, string lpEntryString, string lpFileName );

        // メンバ変数
		public string m_last_error = "";
        private string m_file_name = "";						// INIファイル名のパスを含めたフルネーム
        /// <summary>
        /// Size in bytes of the buffer each read allocates; longer text comes back cut short.
        /// </summary>
        private int m_buffer_length = DEF_MAX_BUFFER_LENGTH;	// アプリケーションの最大バッファ長

        // 定数
        private const int DEF_MAX_BUFFER_LENGTH = 4096;			// デフォルトのバッファ長

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="file_name">INIファイルのファイル名(パスを含む)</param>
        public INIFileControl( string file_name, bool flag ) {
            // プロパティの書き込み
            this.PT_IniFileName = file_name;

            // With flag true an empty file is created if missing; this step is not guarded, so an
            // I/O error throws from the constructor.
            if (flag) {
                System.IO.FileInfo file = new System.IO.FileInfo(file_name);
                if (file.Exists == false ) {
                    System.IO.FileStream st = file.Create();
                    st.Close();
                }
            }
        }

        /// <summary>
        /// INIファイルのパス付きファイル名
        /// </summary>
        public string PT_IniFileName {
            // The name goes to the Win32 calls as given; without a path, Windows looks for the
            // file in the Windows directory.
            get { return m_file_name;}
            set { m_file_name = value;}
        }

        /// <summary>
        /// 最大バッファ長の設定及び取得
        /// </summary>
        public int PT_MaxBufferLen {
            get { return m_buffer_length;}
            set
            {
                // Larger requests are clamped, so 8192 becomes 4096; other values are stored as
                // given.
                if( DEF_MAX_BUFFER_LENGTH < value )
                {
                    m_buffer_length = DEF_MAX_BUFFER_LENGTH;
                    return ;
                }
                m_buffer_length = value;
            }
        }

        /// <summary>
        /// 値の読み込み(デフォルト値を指定する)
        /// </summary>
        public string ReadValue( string psSection, string psKey, string psDefault )
        {
            string ret_value = null;
            try {
                // A missing section or key yields psDefault; null comes back only when an
                // exception was caught.
                ret_value = z_GetString( psSection, psKey, psDefault );
            }
            catch ( Exception ex ) {
                ret_value = null;
				m_last_error = ex.Message;
            }
            return ret_value;
        }

        /// <summary>
        /// 値の読み込み(デフォルト値は指定しない)
        /// </summary>
        public string ReadValue( string psSection, string psKey )
        {
            string ret_value = null;
            try
            {
                // A missing key yields an empty string.
                ret_value = z_GetString( psSection, psKey, "" );
            }
            catch ( Exception ex )
            {
                ret_value = null;
				m_last_error = ex.Message;
            }
            return ret_value;
        }

        /// <summary>
        /// 値の書き込み
        /// </summary>
        public bool WriteValue( string psSection, string psKey, string psValue )
        {
            bool ret = false;
            try
            {
                // Creates the section and key when missing, otherwise replaces the value.
                if( WritePrivateProfileString( psSection, psKey, psValue, m_file_name ) == 0 )
                {
                    throw new Exception( "INIFileControl Error: WriteValue" );
                }
                ret = true;
            }
            catch ( Exception ex )
            {
				m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 値の削除
        /// </summary>
        public bool RemoveValue( string psSection, string psKey )
        {
            bool ret = false;
            try
            {
                if( WritePrivateProfileString( psSection, psKey, null, m_file_name ) == 0 )
                {
                    throw new Exception( "INIFileControl Error: RemoveValue" );
                }
                ret = true;
            }
            catch ( Exception ex )
            {
				m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// セクションの値すべてを取得する
        /// </summary>
        public bool ReadValues( string psSection, ref Array poValues )
        {
            bool ret = false;
            try
            {
                // 値を取得する
                poValues = this.z_GetString( psSection, null, null ).Split( '\0' );

                if( poValues == null )
                {
                    throw new Exception( "INIFileControl Error: ReadValues" );
                }
                ret = true;
            }
            catch ( Exception ex )
            {
				m_last_error = ex.Message;
                poValues = null;
            }
            return ret;
        }

        /// <summary>
        /// セクションの一覧を返す
        /// </summary>
        public bool ReadSections( ref Array poSections )
        {
            // 一致したセクションが存在すればtrueを、それ以外はfalseを返す
            bool ret_val = false;

            try
            {
                // セクションをすべて返す
                poSections = this.z_GetString( null, null, null ).Split( '\0' );

                // 一致したセクションが存在すれば、nullチェックでtrueを返す
                if( poSections == null )
                {
                    throw new Exception( "INIFileControl Error: ReadSections" );
                }
                ret_val = true;
            }
            catch ( Exception ex )
            {
				m_last_error = ex.Message;
                poSections = null;
            }

            return ret_val;;
        }

        /// <summary>
        /// セクションの削除
        /// </summary>
        public bool RemoveSection( string psSection )
        {
            bool ret = false;
            try
            {
                // psKey に null を指定してセクションの削除
                if( WritePrivateProfileString( psSection, null, null, m_file_name ) == 0 )
                {
                    throw new Exception( "INIFileControl Error: WritePrivateProfileString" );
                }

                ret = true;
            }
            catch ( Exception ex )
            {
				m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 取得した値を文字列で返す
        /// </summary>
        private string z_GetString( string psSection, string psKey, string psDefault )
        {
            // A byte buffer keeps the NUL-separated key and section lists whole (a StringBuilder
            // comes back cut at the first NUL); the returned length says where the text ends.
            byte[] buf = new byte[ m_buffer_length ];

            // The return value counts the characters copied, not counting the final terminating
            // NUL, so only that many bytes are decoded.
            uint len = GetPrivateProfileString( psSection, psKey, psDefault, buf, (uint)m_buffer_length, m_file_name );

            // TrimEnd removes the NUL that ends the last list item, so "A\0B\0" becomes "A\0B" and
            // Split yields {"A", "B"} with no trailing empty entry.
            return Encoding.Default.GetString( buf, 0, (int)len ).TrimEnd( '\0' );
        }
    }
}
