/*
 * Checks RegistryControl's set, get and delete calls on HKEY_CURRENT_USER under a GUID-named key
 * for each test instance. Dispose removes that key and swallows any exception. Reads tell a
 * missing value (null) apart from a missing key or a non-string value (empty string). DeleteKey
 * removes only a childless subkey of a section, while DeleteSection removes a whole tree. Both
 * return false when the target is absent.
 */
using System;
using Microsoft.Win32;
using Xunit;
using FenvoBex.ResourceControl.Env;
using H = FenvoBex.ResourceControl.Env.RegistryControl.HKEY_TYPE;

namespace Tests.ResourceControl
{
    // Mono keeps the registry under ~/.mono/registry; each test works under its own key.
    public class RegistryControlTests : IDisposable
    {
        private readonly string m_root = "Software\\FenvoBexTests" + Guid.NewGuid().ToString("N");
        private readonly RegistryControl m_reg = new RegistryControl();

        public void Dispose()
        {
            // The catch covers tests that have already deleted the root, as SetGetAndDelete does.
            try { Registry.CurrentUser.DeleteSubKeyTree(m_root); } catch { }
        }

        [Fact]
        public void SetGetAndDelete()
        {
            string section = m_root + "\\App";
            Assert.True(m_reg.SetRegistry(H.DEF_HKEY_CURRENT_USER, section, "MIXER_NAME", "Line In"));
            // A second set on the same name overwrites the value.
            Assert.True(m_reg.SetRegistry(H.DEF_HKEY_CURRENT_USER, section, "MIXER_NAME", "Mic"));
            Assert.Equal("Mic", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, section, "MIXER_NAME"));
            Assert.Null(m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, section, "NO_SUCH"));
            Assert.Equal("", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, m_root + "\\Missing", "MIXER_NAME"));

            // DeleteKey removes a subkey of the section.
            Assert.True(m_reg.SetRegistry(H.DEF_HKEY_CURRENT_USER, section + "\\Sub", "v", "1"));
            Assert.True(m_reg.DeleteKey(H.DEF_HKEY_CURRENT_USER, section, "Sub"));
            Assert.Equal("", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, section + "\\Sub", "v"));
            Assert.Equal("Mic", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, section, "MIXER_NAME"));
            Assert.False(m_reg.DeleteKey(H.DEF_HKEY_CURRENT_USER, m_root + "\\Missing", "Sub"));

            Assert.True(m_reg.DeleteSection(H.DEF_HKEY_CURRENT_USER, m_root));
            Assert.Equal("", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, section, "MIXER_NAME"));
            Assert.False(m_reg.DeleteSection(H.DEF_HKEY_CURRENT_USER, m_root));
        }

        [Fact]
        public void OutOfRangeHiveIsCurrentUserAndNonStringReadsEmpty()
        {
            // A hive number outside the enum falls back to HKEY_CURRENT_USER, which the direct
            // registry read below confirms.
            Assert.True(m_reg.SetRegistry((H)9, m_root, "k", "v"));
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(m_root, true))
            {
                Assert.Equal("v", rk.GetValue("k"));
                // An integer value written directly is read back by GetRegistry as an empty
                // string, not as text.
                rk.SetValue("n", 5);
            }
            Assert.Equal("", m_reg.GetRegistry(H.DEF_HKEY_CURRENT_USER, m_root, "n"));
            // A subkey with children cannot be deleted by DeleteKey.
            Assert.True(m_reg.SetRegistry(H.DEF_HKEY_CURRENT_USER, m_root + "\\A\\B", "k", "v"));
            Assert.False(m_reg.DeleteKey(H.DEF_HKEY_CURRENT_USER, m_root, "A"));
        }
    }
}
