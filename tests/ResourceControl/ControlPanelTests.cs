/*
 * Each test instance puts the shell stub folder first on PATH, points the stub's record at a fresh
 * temp file and sets its delay to zero. Dispose restores PATH, clears both variables and deletes
 * the record. The test fires five ControlPanel calls, polls the record until five lines arrive,
 * and compares them after sorting.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using FenvoBex.ResourceControl;

namespace Tests.ResourceControl
{
    // ControlPanel on the shell stand-in (stubs/shell first on PATH): each applet start is
    // recorded as "name<TAB>args..." in SHELL_STUB_RECORD.
    public class ControlPanelTests : IDisposable
    {
        private readonly string m_record = Path.Combine(Path.GetTempPath(), "shell" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly string m_path = Environment.GetEnvironmentVariable("PATH");

        public ControlPanelTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder, one parent per round, until it finds the
            // folder that holds the stub control.exe.
            while (!File.Exists(Path.Combine(dir, "stubs", "shell", "control.exe")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // Uses the Unix ':' separator; placing the stub folder first makes its programs win
            // over any of the same name later on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "shell") + ":" + m_path);
            Environment.SetEnvironmentVariable("SHELL_STUB_RECORD", m_record);
            Environment.SetEnvironmentVariable("SHELL_STUB_SECONDS", "0");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", m_path);
            Environment.SetEnvironmentVariable("SHELL_STUB_RECORD", null);
            Environment.SetEnvironmentVariable("SHELL_STUB_SECONDS", null);
            File.Delete(m_record);
        }

        [Fact]
        public void EachOpenFormReachesTheShellWithItsAppletAndTab()
        {
            ControlPanel.Open(ControlPanel.__NAME_SOUND);
            ControlPanel.Open(ControlPanel.__NAME_DISPLAY, 3);
            ControlPanel.OpenKeyboard();
            ControlPanel.OpenFont();
            ControlPanel.OpenPrinter();
            string[] lines = new string[0];
            // Polls every 50 ms for up to 100 rounds (5 s) until all five starts are recorded.
            for (int i = 0; i < 100 && lines.Length < 5; i++)
            {
                Thread.Sleep(50);
                lines = File.Exists(m_record) ? File.ReadAllLines(m_record) : lines;
            }
            // The starts can finish in any order, hence the ordinal sort. Display tab 3 is
            // recorded as "desk.cpl,,2", and the sound applet records mmsys.cpl as its own name
            // with no arguments.
            Assert.Equal(new[] {
                "control.exe\tdesk.cpl,,2", "control.exe\tfonts", "control.exe\tmain.cpl\t@1",
                "control.exe\tprinters", "mmsys.cpl" }, lines.OrderBy(l => l, StringComparer.Ordinal).ToArray());
        }
    }
}
