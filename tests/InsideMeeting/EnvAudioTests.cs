using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FenvoBex.ResourceControl.Env;
using InsideMeeting;
using Xunit;

namespace Tests.InsideMeeting
{
    // The settings dialog's sound page on a main window attached to the call-client stand-in
    // (stubs/callclient, on a free port of 127.0.0.1), the sound devices of the DirectSound
    // stand-in and the mixer of the winmm stand-in.
    public class EnvAudioTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly CallClientStub.Server client = new CallClientStub.Server { Log = TextWriter.Null };
        private readonly RegistryControl registry = new RegistryControl();
        private readonly string saved;
        private readonly frmMain main;

        public EnvAudioTests()
        {
            // Read before anything else runs, since the apply below overwrites the registry value.
            saved = Mixer();
            client.Start(0);
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_PORT", client.Port.ToString());
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", "envtest");
            // The event log goes into the temp folder, which Dispose removes.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            // Built last, so its startup already sees the port, user and log settings.
            main = new frmMain();
        }

        public void Dispose()
        {
            main.Dispose();
            client.Stop();
            // Restored only when a value existed; otherwise the value written by the test is left
            // in place.
            if (saved != null)
                registry.SetRegistry(RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE, "Software\\InsideMeeting", "MIXER_NAME", saved);
            foreach (string name in new[] { "CALLCLIENT_STUB_PORT", "CALLCLIENT_STUB_USER", "MONO_EVENTLOG_TYPE" })
                Environment.SetEnvironmentVariable(name, null);
            Directory.Delete(dir, true);
        }

        private string Mixer() =>
            registry.GetRegistry(RegistryControl.HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE, "Software\\InsideMeeting", "MIXER_NAME");

        private static void Until(Func<bool> done)
        {
            // At most 200 rounds of 25 ms, about five seconds; the final assert evaluates the
            // condition once more.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(25);
            }
            Assert.True(done());
        }

        [Fact]
        public void ApplySetsTheCallClientsDevicesAndSavesTheMixerSource()
        {
            // The dialog fills its lists from these devices, so they must be known before it
            // opens.
            Until(() => main.IsConnect() && main.m_sound_input_device != null && main.m_sound_output_device != null);
            using (var env = new Env(main))
            {
                env.Show();
                Func<string, ComboBox> F = name => (ComboBox)typeof(Env).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(env);
                ComboBox input = F("comboBox1"), output = F("comboBox2"), source = F("comboBox3");
                Assert.Equal(main.m_sound_input_device.description, input.SelectedItem);
                Assert.Equal(main.m_sound_output_device.description, output.SelectedItem);
                Assert.Equal(Mixer(), source.SelectedItem);
                // At least two entries in each list, so the mixer source can be switched between
                // entries 0 and 1.
                Assert.True(input.Items.Count > 1 && output.Items.Count > 1 && source.Items.Count > 1);

                input.SelectedIndex = input.Items.Count - 1;
                output.SelectedIndex = output.Items.Count - 1;
                // Switches between the first two sources, so the new choice always differs from
                // the current one.
                source.SelectedIndex = source.SelectedIndex == 0 ? 1 : 0;
                // Calls the private apply handler directly, with no sender.
                Action apply = () => typeof(Env).GetMethod("button6_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(env, new object[] { null, EventArgs.Empty });
                apply();

                Until(() => main.m_sound_input_device.description == (string)input.SelectedItem
                    && main.m_sound_output_device.description == (string)output.SelectedItem);
                Assert.Equal(source.SelectedItem, Mixer());
                // The source is both saved in the registry and applied to the main window's mixer
                // control.
                Assert.Equal(source.SelectedItem, main.m_mixer_control.name);

                // An input with no selection is left as it is; the output and the mixer still apply.
                string kept = main.m_sound_input_device.description;
                // SelectedIndex -1 leaves SelectedItem null.
                input.SelectedIndex = -1;
                output.SelectedIndex = 0;
                source.SelectedIndex = source.SelectedIndex == 0 ? 1 : 0;
                apply();
                Until(() => main.m_sound_output_device.description == (string)output.SelectedItem);
                Assert.Equal(kept, main.m_sound_input_device.description);
                Assert.Equal(source.SelectedItem, Mixer());
                Assert.Equal(source.SelectedItem, main.m_mixer_control.name);
            }
        }
    }
}
