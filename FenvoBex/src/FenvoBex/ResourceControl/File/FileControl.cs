/*
 * Wraps a single System.IO.FileInfo, built in the constructors through SetFileName, and passes its
 * properties and file operations through. Operations that can fail catch the exception, keep its
 * message in m_last_error (read and cleared through error and ClearLastError), and return null,
 * false or 999 in place of a result; the plain property accessors do not catch. A separate
 * extension list, TargetExtension, drives CheckTargetFile, which decides whether a file is to be
 * processed. The static Compare works without an instance and records no error.
 */
using System;
using System.IO;
using System.Collections;

namespace FenvoBex.ResourceControl.File
{
    /// <summary>
    /// System.IO.FileInfo オブジェクト操作クラス
    /// </summary>
    public class FileControl {
        // private member
        private System.IO.FileInfo m_file = null;

 		/// <summary>
 		/// Message of the last caught exception; a success never resets it, only ClearLastError or
 		/// the error setter does.
 		/// </summary>
 		private string m_last_error = "";

        /// <summary>
        /// Extensions that CheckTargetFile accepts. IndexOf matches with string equality, so
        /// entries need the leading dot and the same case as FileInfo.Extension: ".log" matches
        /// "a.log" but not "a.LOG". An empty list accepts every file.
        /// </summary>
        private System.Collections.ArrayList m_extension = new System.Collections.ArrayList();

        // コンストラクタ
        public FileControl(string name) {
            SetFileName(name, false);
        }
        /// <summary>
        /// The caller's FileInfo is not kept; a new one is built from its FullName, so no cached
        /// state is shared. A null file throws here, outside SetFileName's try.
        /// </summary>
        public FileControl(System.IO.FileInfo file) {
            SetFileName(file.FullName, false);
        }
        /// <summary>
        /// With create_flag true an empty file is created at name when none exists.
        /// </summary>
        public FileControl(string name, bool create_flag) {
            SetFileName(name, create_flag);
        }
        public FileControl(System.IO.FileInfo file, bool create_flag) {
            SetFileName(file.FullName, create_flag);
        }

        // デストラクタ
        public void Dispose() {
            try {
                // After Dispose the list is null, so TargetExtension returns null and
                // CheckTargetFile fails with false.
                m_extension.Clear();
                m_extension = null;
            } catch {
            }
        }

        // プロパティー
 		[System.ComponentModel.Category("状態管理")]
 		[System.ComponentModel.Description("最終エラー情報")]
 		[System.ComponentModel.DefaultValue("")]
 		public string error {
			get { return m_last_error; }
			set { m_last_error = value; }
		}

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイルが存在するかどうかを示す値を取得します。")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Exists {
            // FileInfo caches Exists and the other file state when first read; after the file
            // changes on disk, call Refresh to see it.
            get { return m_file.Exists; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("処理対象拡張子")]
        [System.ComponentModel.DefaultValue(typeof(System.Collections.ArrayList), "")]
        public System.Collections.ArrayList TargetExtension {
            get { return m_extension; }
            set { m_extension = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル属性")]
		[System.ComponentModel.DefaultValue(typeof(System.IO.FileAttributes), "System.IO.FileAttributes.Normal")]
        public System.IO.FileAttributes Attributes {
            // Setting Attributes or any of the times below writes to the file system at once;
            // these accessors do not catch, so a missing file or denied access throws to the
            // caller.
            get { return m_file.Attributes; }
            set { m_file.Attributes = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル作成日時")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime CreationTime {
            get { return m_file.CreationTime; }
            set { m_file.CreationTime = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル最終アクセス日時")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime LastAccessTime {
            get { return m_file.LastAccessTime; }
            set { m_file.LastAccessTime = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル最終書き込み日時")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime LastWriteTime {
            get { return m_file.LastWriteTime; }
            set { m_file.LastWriteTime = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル作成日時(世界協定時刻)")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime CreationTimeUtc {
            get { return m_file.CreationTimeUtc; }
            set { m_file.CreationTimeUtc = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル最終アクセス日時(世界協定時刻)")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime LastAccessTimeUtc {
            get { return m_file.LastAccessTimeUtc; }
            set { m_file.LastAccessTimeUtc = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル最終書き込み日時(世界協定時刻)")]
		[System.ComponentModel.DefaultValue(typeof(System.DateTime),"DateTime.Now")]
        public System.DateTime LastWriteTimeUtc {
            get { return m_file.LastWriteTimeUtc; }
            set { m_file.LastWriteTimeUtc = value; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ディレクトリフルパス")]
        [System.ComponentModel.DefaultValue("")]
        public string DirectoryName {
            get { return m_file.DirectoryName; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル拡張子")]
		[System.ComponentModel.DefaultValue("")]
        public string Extension {
            get { return m_file.Extension; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル・ディレクトリフル名称")]
		[System.ComponentModel.DefaultValue("")]
        public string FullName {
            get { return m_file.FullName; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイルサイズ")]
		[System.ComponentModel.DefaultValue(0L)]
        public long Length {
            // Length throws FileNotFoundException when the file does not exist rather than
            // returning 0.
            get { return m_file.Length; }
        }

        [System.ComponentModel.Category("状態管理")]
        [System.ComponentModel.Description("ファイル名称")]
		[System.ComponentModel.DefaultValue("")]
        public string Name {
            get { return m_file.Name; }
        }

        // FileInfo クラスオブジェクト作成
        private void SetFileName(string name, bool create_flag) {
            // The FileInfo is built outside the try, so an invalid path throws from the
            // constructor; only the creation step is guarded.
            m_file = new System.IO.FileInfo(name);
            try {
                if (create_flag && !(m_file.Exists)) {
                    System.IO.FileStream st = m_file.Create();
                    // The stream is closed at once so the new empty file is not left open and
                    // locked for later operations.
                    st.Close();
                }
            } catch (Exception e) {
                m_last_error = e.Message;
            }
        }

 		// エラー情報クリア
 		public void ClearLastError() {
 			m_last_error = "";
 		}

        // 処理実行系メソッド
        public System.IO.FileStream Create() {
            System.IO.FileStream ret = null;
            try {
                // Create truncates an existing file to zero length; the caller owns the returned
                // stream and must close it.
                ret = m_file.Create();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public System.IO.StreamWriter AppendText() {
            System.IO.StreamWriter ret = null;
            try {
                // Appends at the end, creating the file if it is missing.
                ret = m_file.AppendText();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public FileControl CopyTo(string dst_file_name) {
            FileControl ret = null;
			try{
                // Without the overwrite flag an existing destination makes CopyTo throw, giving
                // null. The returned FileControl wraps the copy with an empty extension list;
                // TargetExtension is not carried over.
                System.IO.FileInfo cp_file = m_file.CopyTo(dst_file_name);
                ret = new FileControl(cp_file);
			}catch(Exception e){
				m_last_error =e.Message;
				ret = null;
			}
			return ret;
        }

        public FileControl CopyTo(string dst_file_name, bool overwrite) {
            FileControl ret = null;
			try{
                System.IO.FileInfo cp_file = m_file.CopyTo(dst_file_name, overwrite);
                ret = new FileControl(cp_file);
			}catch(Exception e){
				m_last_error =e.Message;
				ret = null;
			}
			return ret;
        }

        public System.IO.StreamWriter CreateText() {
            System.IO.StreamWriter ret = null;
            try {
                ret = m_file.CreateText();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public bool Delete() {
            bool ret = false;
            try {
                // FileInfo.Delete does nothing when the file is missing, so that case also returns
                // true.
                m_file.Delete();
                ret = true;
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = false;
            }
            return ret;
        }

        public DirectoryControl Directory() {
            DirectoryControl ret = null;
            try {
                // Builds a DirectoryControl from the parent directory of m_file; null on failure.
                ret = new DirectoryControl(m_file.Directory);
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public bool MoveTo(string file_name) {
            bool ret = false;
            try {
                // FileInfo.MoveTo repoints m_file at the new path, so later calls act on the moved
                // file.
                m_file.MoveTo(file_name);
                ret = true;
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = false;
            }
            return ret;
        }

        public bool Refresh() {
            bool ret = false;
            try {
                // Reloads the cached state that Exists, Length and the time properties return.
                m_file.Refresh();
                ret = true;
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = false;
            }
            return ret;
        }

        public FileStream Open(System.IO.FileMode mode) {
            FileStream ret = null;
            try {
                // The mode, access and share values go straight to FileInfo.Open; the caller
                // closes the stream, and null means the message is in error.
                ret = m_file.Open(mode);
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public FileStream Open(System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) {
            FileStream ret = null;
            try {
                ret = m_file.Open(mode, access, share);
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public FileStream Open(System.IO.FileMode mode, System.IO.FileAccess access) {
            FileStream ret = null;
            try {
                ret = m_file.Open(mode, access);
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public FileStream OpenRead() {
            FileStream ret = null;
            try {
                // Opens the existing file read-only.
                ret = m_file.OpenRead();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public StreamReader OpenText() {
            StreamReader ret = null;
            try {
                // The reader decodes the file as UTF-8.
                ret = m_file.OpenText();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        public FileStream OpenWrite() {
            FileStream ret = null;
            try {
                // Opens for writing, creating the file if missing, without truncating existing
                // content.
                ret = m_file.OpenWrite();
            } catch (Exception e) {
 				m_last_error = e.Message;
                ret = null;
            }
            return ret;
        }

        // 処理対象ファイルチェック
        public bool CheckTargetFile(string file_name) {
            System.IO.FileInfo file = null;
            bool ret = false;

            try {
                // An empty list means no filter, so every name passes.
                if (m_extension.Count <= 0) {
                    return true;
                }
                // Only the extension of file_name is used, so the file need not exist. With the
                // list {".log"}, "C:\work\a.log" gives ".log" and passes, while "a.txt" fails.
                file = new System.IO.FileInfo(file_name);
                if (m_extension.IndexOf(file.Extension) >= 0) {
                    ret = true;
                }
            } catch (Exception e) {
                    m_last_error = e.Message;
                ret = false;
            }
            return ret;
        }

        public bool CheckTargetFile() {
            bool ret = false;

            try {
                if (m_extension.Count <= 0) {
                    return true;
                }
                // The same test applied to this instance's own file.
                if (m_extension.IndexOf(m_file.Extension) >= 0) {
                    ret = true;
                }
            } catch (Exception e) {
                    m_last_error = e.Message;
                ret = false;
            }
            return ret;
        }

        // ファイルの作成日時を比較する
        // ファイル作成日時比較
        // 戻り値 -1 … 対象元ファイルの方が古い
        //         0 … 作成日時が一緒
        //         1 … 指定ファイルの方が古い
        //       999 … エラー
        public int Compare(string name) {
            // The starting -1 is always replaced, by CompareTo on success or by 999 on failure.
            int ret = -1;
            System.IO.FileInfo file = null;

            // エラーならば 999 を返す
            try {
                if (!(m_file.Exists)) {
                    throw new Exception("対象元ファイルが存在しません。");
                }
                file = new System.IO.FileInfo(name);

                if (!(file.Exists)) {
                    throw new Exception("対象ファイルが存在しません。");
                }

                // With this file created at 10:00 and the named file at 11:00, CompareTo gives a
                // negative result, meaning this file is older.
                ret = m_file.CreationTime.CompareTo(file.CreationTime);
            } catch (Exception e) {
                m_last_error = e.Message;
                ret = 999;
            }
            return ret;
        }

        // ファイルの作成日時を比較する static
        // オブジェクトを作成しないで利用
        public static int Compare(string original_name, string name) {
            int ret = 999;
            System.IO.FileInfo file1 = null;
            System.IO.FileInfo file2 = null;

            // エラーならば 999 を返す
            try {
                // 対象元ファイルチェック
                file1 = new System.IO.FileInfo(original_name);
                if (!(file1.Exists)) {
                    throw new Exception("対象元ファイルが存在しません。");
                }

                // 対象ファイルチェック
                file2 = new System.IO.FileInfo(name);
                if (!(file2.Exists)) {
                    throw new Exception("対象元ファイルが存在しません。");
                }

                // オブジェクト作成日時を返す
                ret = file1.CreationTime.CompareTo(file2.CreationTime);
            } catch {
                // Same rules as the instance Compare, but the exception message is dropped, so 999
                // is the only sign of failure.
                ret = 999;
            }
            return ret;
        }
    }
}
