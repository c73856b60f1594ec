/*
 * Checks PRIVILEGE's privilege enabling and its local and remote shutdown calls by reading the
 * tab-separated records that the Win32 layer appends to the file named in WIN32STUB_SHUTDOWN_LOG.
 * The constructor points that variable at a fresh temp file for each test, and Dispose clears it
 * and deletes the file. Records picks the lines for one API call, so each test counts and inspects
 * only the calls it caused.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using FenvoBex.Security;

namespace Tests.Security
{
    // The advapi32/user32 stand-in never shuts down; it appends each request to the file named
    // by WIN32STUB_SHUTDOWN_LOG.
    public class PRIVILEGETests : IDisposable
    {
        private readonly string log = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PRIVILEGETests() { Environment.SetEnvironmentVariable("WIN32STUB_SHUTDOWN_LOG", log); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WIN32STUB_SHUTDOWN_LOG", null);
            File.Delete(log);
        }

        private string[] Records(string call)
        {
            // Field 1 of each tab-separated line holds the API call name.
            return File.ReadAllLines(log).Where(l => l.Split('\t')[1] == call).ToArray();
        }

        [Fact]
        public void EnableTurnsOnAKnownPrivilegeOnly()
        {
            var privilege = new PRIVILEGE();
            Assert.True(privilege.Enable(PRIVILEGE.SE_SYSTEMTIME_NAME));
            // Single proves that exactly one AdjustTokenPrivileges call was made. An unknown
            // privilege name returns false.
            Assert.Contains("\tprivilege=SeSystemtimePrivilege\tenabled=1\t", Records("AdjustTokenPrivileges").Single());
            Assert.False(privilege.Enable("SeNoSuchPrivilege"));
        }

        [Fact]
        public void SyncAgentNameEnablesTheSyncAgentPrivilege()
        {
            Assert.True(new PRIVILEGE().Enable(PRIVILEGE.SE_SYNC_AGENT_NAME));
            Assert.Contains("\tprivilege=SeSyncAgentPrivilege\tenabled=1\t", Records("AdjustTokenPrivileges").Single());
        }

        [Fact]
        public void LocalShutdownPassesItsFlags()
        {
            var privilege = new PRIVILEGE();
            Assert.True(privilege.LocalShutdown(PRIVILEGE.EWX_REBOOT | PRIVILEGE.EWX_FORCE));
            // EWX_REBOOT and EWX_FORCE combine to flags 0x6, which is logged as a forced reboot.
            Assert.Contains("\taction=reboot\tforce=1\treboot=1\tflags=0x6\t", Records("ExitWindowsEx").Single());
            Assert.True(privilege.LocalShutdown(PRIVILEGE.EWX_LOGOFF));
            // An unrecognised flag value returns false and makes no ExitWindowsEx call, so only
            // two records exist.
            Assert.False(privilege.LocalShutdown(0x1000));
            Assert.Equal(2, Records("ExitWindowsEx").Length);
        }

        [Fact]
        public void RemoteShutdownIsScheduledOnceAndCancelledOnce()
        {
            var privilege = new PRIVILEGE();
            Assert.True(privilege.RemoteShutdown("127.0.0.1", "Meeting over", 60, true, false));
            Assert.Contains("\tmachine=127.0.0.1\tmessage=Meeting over\ttimeout=60\tforce=1\treboot=0\t",
                Records("InitiateSystemShutdown").Single());
            // A second schedule for the same machine fails while one is pending, and a cancel
            // succeeds only once.
            Assert.False(privilege.RemoteShutdown("127.0.0.1", "again", 60, false, true));
            Assert.True(privilege.CancelRemoteShutdown("127.0.0.1"));
            Assert.Contains("\tmachine=127.0.0.1\t", Records("AbortSystemShutdown").Single());
            Assert.False(privilege.CancelRemoteShutdown("127.0.0.1"));
        }

        [Fact]
        public void AMachineThatCannotBeFoundIsNotShutDown()
        {
            var privilege = new PRIVILEGE();
            // An unresolvable machine name fails both calls and never reaches
            // InitiateSystemShutdown.
            Assert.False(privilege.RemoteShutdown("no such machine", "bye", 30, false, false));
            Assert.False(privilege.CancelRemoteShutdown("no such machine"));
            Assert.Empty(Records("InitiateSystemShutdown"));
        }
    }
}
