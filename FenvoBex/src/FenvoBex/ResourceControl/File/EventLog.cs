/*
 * Wraps one System.Diagnostics.EventLog handle, kept in m_log, for writing entries, reading them
 * back by index, counting them, deleting the log and its source, and passing newly written entries
 * on to subscribers. The handle exists only between a successful OpenEvent and CloseEvent. The two
 * named constructors call OpenEvent; the parameterless one leaves the handle null until OpenEvent
 * is called. The bool and count methods catch exceptions, store the message in m_last_error and
 * report failure as false or 0. Notification goes from StartNotifyWritten to event_Control for
 * each written entry, which hands the entry's fields to the event_Written handlers; Dispose stops
 * notification before closing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;

namespace FenvoBex.ResourceControl.File {
    /// <summary>
    /// イベントログクラス
    /// </summary>
    public class EventLog : IDisposable {
        /// <summary>
        /// Each member takes the numeric value of the matching
        /// System.Diagnostics.EventLogEntryType, so the casts in event_Control, Get and the Put
        /// overloads convert between the two types directly; for example (int)EntryType.Warning
        /// passed to Put is cast straight back to EventLogEntryType.Warning.
        /// </summary>
        public enum EntryType {
            Error = (int)System.Diagnostics.EventLogEntryType.Error,      // イベントタグ Error
            FailureAudit = (int)System.Diagnostics.EventLogEntryType.FailureAudit,       // イベントタグ FailureAudit
            Information = (int)System.Diagnostics.EventLogEntryType.Information,        // イベントタグ Information
            SuccessAudit = (int)System.Diagnostics.EventLogEntryType.SuccessAudit,       // イベントタグ SuccessAudit
            Warning = (int)System.Diagnostics.EventLogEntryType.Warning        // イベントタグ Warning
        }

        /// <summary>
        /// Handler shape for event_Written; event_Control fills the arguments in this order from
        /// the written entry: replacement strings, binary data, entry type, category, user, machine
        /// and time written.
        /// </summary>
        public delegate void EventHandler_Written(
            object sender,
            string[] message,
            byte[] data,
			EventLog.EntryType type,             // エントリー処理タイプ
			string category_name,
            string user_name,
            string machine_name,
            System.DateTime written_date);

        /// <summary>
        /// Backing delegate for event_Written; it is null while no handler is attached, which
        /// event_Control checks before invoking.
        /// </summary>
        private EventHandler_Written m_written = null;            // ログが記録された

        /// <summary>
        /// Message of the most recent caught exception. A later success does not clear it, so call
        /// ClearLastError before an operation whose failure must be told apart from an older one.
        /// </summary>
        public string m_last_error = "";
        // 内部変数
        private System.Diagnostics.EventLog m_log = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EventLog() {
            this.ClearLastError();
        }

        /// <summary>
        /// Opens the named log on the local machine through OpenEvent, which registers the source
        /// first if it is not yet known.
        /// </summary>
        public EventLog(string event_name, string source_name) {
            this.ClearLastError();
            // If OpenEvent failed, its error stays recorded and m_log stays null, as in the other
            // methods.
            if (!OpenEvent(event_name, source_name)) return;
            m_log.Log = event_name;
            m_log.Source = source_name;
        }

        /// <summary>
        /// Opens as the two-name constructor does, then points the handle at machine_name so later
        /// reads and writes go there; the source check and creation inside OpenEvent still run
        /// against the local machine.
        /// </summary>
        public EventLog(string machine_name, string event_name, string source_name) {
            this.ClearLastError();
            if (!OpenEvent(event_name, source_name)) return;
            m_log.Log = event_name;
            m_log.Source = source_name;
            m_log.MachineName = machine_name;
        }

        // デストラクタ
        public void Dispose() {
            // Notification is stopped before the handle is closed, because StopNotifyWritten works
            // on m_log and fails once CloseEvent has set it to null. On an instance that was never
            // opened both calls fail and only record a message.
            StopNotifyWritten();
            CloseEvent();
        }

        /// <summary>
        /// ログが記録された通知
        /// </summary>
        public event EventHandler_Written event_Written {
            // Synchronized locks the instance while adding or removing, so handlers subscribed
            // from several threads at once are not lost.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                m_written += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                m_written -= value;
            }
        }

        // エントリー処理イベント
        private void event_Control(object source, System.Diagnostics.EntryWrittenEventArgs e) {
            // イベント呼び出し
            // Read once: a handler removed on another thread cannot null it between check and call.
            EventHandler_Written written = m_written;
            if (written != null) {
                // An exception thrown by a handler is not caught here and propagates to the code
                // raising EntryWritten.
                written(this,
                    e.Entry.ReplacementStrings,
                    e.Entry.Data,
                    (EventLog.EntryType)e.Entry.EntryType,
                    e.Entry.Category,
                    e.Entry.UserName,
                    e.Entry.MachineName,
                    e.Entry.TimeWritten
                );
            }
        }

        /// <summary>
        /// エラー情報をクリア
        /// </summary>
        public void ClearLastError() {
            this.m_last_error = "";
        }

         /// <summary>
        /// イベントログ書き込み通知を開始する
        /// </summary>
        public bool StartNotifyWritten() {
            bool ret = false;
            try {
                // Each call adds another subscription, so calling this twice makes every written
                // entry reach the handlers twice. With m_log null the access throws, the message
                // is recorded and false is returned.
                this.m_log.EntryWritten += new EntryWrittenEventHandler(this.event_Control);
                // Entries are raised only once EnableRaisingEvents is true; the handler is
                // attached first so no raised entry finds it missing.
                this.m_log.EnableRaisingEvents = true;
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// イベントログ書き込み通知を停止する
        /// </summary>
        public bool StopNotifyWritten() {
            bool ret = false;
            try {
                // A new delegate over the same target and method compares equal, so this removes
                // one subscription made by StartNotifyWritten.
                this.m_log.EntryWritten -= new EntryWrittenEventHandler(this.event_Control);
                // Turning raising off stops delivery even if further subscriptions remain
                // attached.
                this.m_log.EnableRaisingEvents = false;
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// イベントログオープン
        /// </summary>
        public bool OpenEvent(string event_name, string source_name) {
            bool ret = false;
            try {
                // オブジェクトがオープンされていたら例外（エラー）を発生させる
                if (this.m_log != null) {
                    throw new Exception("EventLog エラー情報: 既にオープンされています。");
                }

                // イベントログが設定されていなければ予め設定しておく
                if (!(System.Diagnostics.EventLog.SourceExists(source_name))) {
                    System.Diagnostics.EventLog.CreateEventSource(source_name, event_name);
                }

                // Log and Source are set from the given names, so a bare OpenEvent call can write.
                this.m_log = new System.Diagnostics.EventLog(event_name, ".", source_name);

                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// イベントログをクローズ
        /// </summary>
        public bool CloseEvent() {
            bool ret = false;
            try {
                // Closing an instance that is not open is an error, so a second CloseEvent, or
                // Dispose after CloseEvent, returns false.
                if (m_log == null) {
                    throw new Exception("EventLog エラー情報: オープンされていません。");
                }
                this.m_log.Dispose();

                // Clearing the field lets OpenEvent be called again on this instance.
                m_log = null;

                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// ログ情報取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="message">メッセージ</param>
        /// <param name="data">バイナリデータ</param>
        /// <param name="entry_type">処理タイプ</param>
        /// <param name="category_name">カテゴリー名</param>
        /// <param name="user_name">ユーザー名</param>
        /// <param name="machine_name">マシン名</param>
        /// <param name="date">作成日時</param>
        public bool Get(
			int index,
			out string[] message,
			out byte[] data,
			out EventLog.EntryType entry_type,
			out string category_name,
			out string user_name,
			out string machine_name,
			out System.DateTime date) {
            bool ret = false;
            // The out values are set before the try, so on any failure the caller gets nulls,
            // Information and today's date rather than partial entry data.
            message = null;
            data = null;
			entry_type = EventLog.EntryType.Information;
            category_name = null;
            user_name = null;
            machine_name = null;
            date = DateTime.Today;
            try {
                // An empty log is reported as an error. An index below zero or not below the entry
                // count makes the Entries indexer throw into the same catch, so check GetCount
                // first.
                if (m_log.Entries.Count <= 0) {
                    throw new Exception("EventLog エラー情報: ログが存在しません。");
                }

                message = m_log.Entries[index].ReplacementStrings;
                data = m_log.Entries[index].Data;
                entry_type = (EventLog.EntryType)m_log.Entries[index].EntryType;
                category_name = m_log.Entries[index].Category;
                user_name = m_log.Entries[index].UserName;
                machine_name = m_log.Entries[index].MachineName;
                date = m_log.Entries[index].TimeWritten;
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// ログ数取得
        /// </summary>
        public long GetCount() {
            long ret = 0L;
            try {
                // Zero is returned both for an empty log and on failure; only m_last_error tells
                // the two apart.
                ret = m_log.Entries.Count;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// イベントソース及びイベントログを削除
        /// </summary>
        public bool DeleteEvent() {
            bool ret = false;
            try {
                // The source is removed first and then the log. A step that fails is an error.
                if (!sDeleteEventSource(m_log.Source, m_log.MachineName)) {
                    throw new Exception("EventLog エラー情報: イベントソースを削除できません。");
                }
                if (!sDeleteEvent(m_log.Log, m_log.MachineName)) {
                    throw new Exception("EventLog エラー情報: イベントログを削除できません。");
                }

                // Both static helpers swallow the underlying exception, so m_last_error gets only
                // the fixed message, not the system's reason. The handle stays open afterwards, so
                // CloseEvent is still needed.
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// モード１：メッセージのみ
        /// </summary>
        public bool Put(string message) {
            bool ret = false;
            try {
                // Written under the handle's source as an Information entry with event ID 0.
                m_log.WriteEntry(message);
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// モード２：メッセージ、データタグ
        /// </summary>
        public bool Put(string message, int entry_type) {
            bool ret = false;
            try {
                // entry_type is cast without a check; pass a value from EntryType, for example
                // (int)EventLog.EntryType.Error. An undefined value makes WriteEntry throw, which
                // is recorded.
                m_log.WriteEntry(message, (System.Diagnostics.EventLogEntryType)entry_type);
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// モード３：メッセージ、データタグ、イベントＩＤ
        /// </summary>
        public bool Put(string message, int entry_type, int event_id) {
            bool ret = false;
            try {
                // event_id becomes the entry's event ID beside the message and type.
                m_log.WriteEntry(message, (System.Diagnostics.EventLogEntryType)entry_type, event_id);
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// モード４：メッセージ、データタグ、イベントＩＤ、カテゴリー
        /// </summary>
        public bool Put(string message, int entry_type, int event_id, short category) {
            bool ret = false;
            try {
                // category becomes the entry's category number.
                m_log.WriteEntry(message, (System.Diagnostics.EventLogEntryType)entry_type, event_id, category);
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// モード５：メッセージ、データタグ、イベントＩＤ、カテゴリー、バイナリデータ
        /// </summary>
        public bool Put(string message, int entry_type, int event_id, short category, byte[] data) {
            bool ret = false;
            try {
                // data is attached as the entry's binary data, which Get and event_Written hand
                // back as a byte array.
                m_log.WriteEntry(message, (System.Diagnostics.EventLogEntryType)entry_type, event_id, category, data);
                ret = true;
            }
            catch (Exception ex) {
                this.m_last_error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// イベントソースを作成（static）
        /// </summary>
        public static bool sCreateEventSource(string source_name, string log_name) {
            bool ret = false;
            try {
                // The source is registered, mapped to log_name, on the machine named by
                // Dns.GetHostName rather than ".". Being static, the method has no m_last_error,
                // so a failure only goes to debug output and shows as false.
                System.Diagnostics.EventLog.CreateEventSource(
                    source_name,
                    log_name,
                    System.Net.Dns.GetHostName());
                ret = true;
            }
			catch(Exception ex) {
				System.Diagnostics.Debug.WriteLine(ex.Message);
			}
            return ret;
        }

        /// <summary>
        /// イベントソースを削除
        /// </summary>
        public static bool sDeleteEventSource(string source_name, string machine_name) {
            bool ret = false;

            try {
                // Any exception is swallowed and only false comes back, so the reason for a
                // failure is lost.
                System.Diagnostics.EventLog.DeleteEventSource(source_name, machine_name);
                ret = true;
            }
            catch {
            }
            return ret;
        }

        /// <summary>
        /// イベントソースを削除
        /// </summary>
        public static bool sDeleteEventSource(string source_name) {
            bool ret = false;

            try {
                // Same as the overload above but on the local machine.
                System.Diagnostics.EventLog.DeleteEventSource(source_name);
                ret = true;
            }
            catch {
            }
            return ret;
        }

        /// <summary>
        /// イベントログを削除
        /// </summary>
        public static bool sDeleteEvent(string event_name, string machine_name) {
            bool ret = false;
            try {
                // Deletes the whole log on machine_name with all its entries; failures come back
                // only as false.
                System.Diagnostics.EventLog.Delete(event_name, machine_name);
                ret = true;
            }
            catch {
            }
            return ret;
        }

        /// <summary>
        /// イベントログを削除
        /// </summary>
        public static bool sDeleteEvent(string event_name) {
            bool ret = false;
            try {
                // Local-machine form of the overload above.
                System.Diagnostics.EventLog.Delete(event_name);
                ret = true;
            }
            catch {
            }
            return ret;
        }
    }
}
