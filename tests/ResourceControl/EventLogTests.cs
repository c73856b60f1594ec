/*
 * Each test instance points MONO_EVENTLOG_TYPE at its own temp store and uses a random log name;
 * Dispose restores the old value and removes the store. The first test takes the EventLog wrapper
 * through registering a source, writing with each Put overload, and counting and reading entries
 * by index. It then covers the written notification and deleting the log. The second test shows
 * that calls on a log that is not open, or is opened twice, return false or zero and leave a
 * message in m_last_error instead of throwing.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    // Mono writes entries only with MONO_EVENTLOG_TYPE=local:<folder>; it reads the variable on
    // every use, so setting it here before the first use is enough. The written notification
    // rests on a FileSystemWatcher over the log's folder in that store.
    public class EventLogTests : IDisposable
    {
        private readonly string m_store = Path.Combine(Path.GetTempPath(), "evlog" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so that Dispose can put back whatever value the run had before.
        /// </summary>
        private readonly string m_old = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        /// <summary>
        /// Eight hex digits of a Guid keep the log name apart from those of other tests and runs.
        /// </summary>
        private readonly string m_name = "FbxLog" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public EventLogTests()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + m_store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", m_old);
            if (Directory.Exists(m_store)) Directory.Delete(m_store, true);
        }

        [Fact]
        public void PutGetCountNotifyAndDelete()
        {
            string source = m_name + "Src";
            // Creating the wrapper with a log name and a source name registers the source, as the
            // next assertion checks.
            using (var log = new EventLog(m_name, source))
            {
                Assert.True(System.Diagnostics.EventLog.SourceExists(source));
                // The overloads add, in turn, the entry type, a number, the category and binary
                // data; an entry written without a type reads back as Information.
                Assert.True(log.Put("plain"));
                Assert.True(log.Put("error", (int)EventLog.EntryType.Error));
                Assert.True(log.Put("warning", (int)EventLog.EntryType.Warning, 7));
                Assert.True(log.Put("success", (int)EventLog.EntryType.SuccessAudit, 8, 2));
                Assert.True(log.Put("failure", (int)EventLog.EntryType.FailureAudit, 9, 3, new byte[] { 1, 2 }));
                Assert.Equal(5L, log.GetCount());

                string[] msg; byte[] data; EventLog.EntryType type; string cat, user, machine; DateTime date;
                // Index 0 is the first entry written.
                Assert.True(log.Get(0, out msg, out data, out type, out cat, out user, out machine, out date));
                Assert.Equal(new[] { "plain" }, msg);
                Assert.Equal(EventLog.EntryType.Information, type);
                Assert.True(log.Get(4, out msg, out data, out type, out cat, out user, out machine, out date));
                Assert.Equal(new[] { "failure" }, msg);
                Assert.Equal(new byte[] { 1, 2 }, data);
                Assert.Equal(EventLog.EntryType.FailureAudit, type);
                // The category comes back as text that contains the 3 given to Put.
                Assert.Contains("3", cat);
                // Index 5 is one past the five entries, so the read fails and records an error.
                Assert.False(log.Get(5, out msg, out data, out type, out cat, out user, out machine, out date));
                Assert.NotEqual("", log.m_last_error);

                var written = new ManualResetEvent(false);
                string seen = null; EventLog.EntryType seenType = EventLog.EntryType.Information;
                // The handler keeps the first message string and the entry type, then releases the
                // wait.
                log.event_Written += (s, m, d, t, c, u, mn, w) => { seen = m[0]; seenType = t; written.Set(); };
                Assert.True(log.StartNotifyWritten());
                Assert.True(log.Put("notified", (int)EventLog.EntryType.Warning));
                // The notification comes from a FileSystemWatcher on another thread, so the test
                // waits up to 10 s for it.
                Assert.True(written.WaitOne(10000));
                Assert.Equal("notified", seen);
                Assert.Equal(EventLog.EntryType.Warning, seenType);
                Assert.True(log.StopNotifyWritten());

                // Deleting removes both the source and the log, as the next two checks confirm.
                Assert.True(log.DeleteEvent());
                Assert.False(System.Diagnostics.EventLog.SourceExists(source));
                Assert.False(System.Diagnostics.EventLog.Exists(m_name));
                // Cleared first so that the message checked next comes from the second delete
                // alone.
                log.ClearLastError();
                Assert.False(log.DeleteEvent());
                Assert.Contains("削除できません", log.m_last_error);
            }
        }

        [Fact]
        public void ErrorsAreRecordedNotThrown()
        {
            var bare = new EventLog();
            // No log is open yet, so the count is 0 and an error message is left rather than an
            // exception.
            Assert.Equal(0L, bare.GetCount());
            Assert.NotEqual("", bare.m_last_error);
            Assert.False(bare.CloseEvent());
            Assert.True(bare.OpenEvent(m_name, m_name + "Src"));
            Assert.True(bare.Put("opened"));
            Assert.Equal(1L, bare.GetCount());
            bare.ClearLastError();
            // A second open on an already open wrapper fails with an "already" message.
            Assert.False(bare.OpenEvent(m_name, m_name + "Src"));
            Assert.Contains("既に", bare.m_last_error);
            Assert.True(bare.CloseEvent());
            // The static delete removes the source registered above, since this test never calls
            // DeleteEvent.
            Assert.True(EventLog.sDeleteEventSource(m_name + "Src"));
        }
    }
}
