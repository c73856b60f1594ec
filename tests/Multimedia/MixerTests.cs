/*
 * Drives the Mixer wrapper against the four-source recording line. Opening lists the sources in
 * order with indices 0 to 3. A source can be chosen from the list, or found by component type and
 * then selected. An out-of-range index is refused with a winmm error code and its text, and Close
 * returns no error even when called again.
 */
using System.Linq;
using Xunit;
using FenvoBex.Multimedia;

namespace Tests.Multimedia
{
    // The winmm stand-in's recording line has a MUX of Microphone, Line In, CD Audio and Stereo Mix.
    public class MixerTests
    {
        [Fact]
        public void OpenListsTheRecordingSources()
        {
            using (var mixer = new Mixer())
            {
                Assert.Equal(Mixer.MMErrors.MMSYSERR_NOERROR, mixer.Open());
                ControlList[] list = mixer.GetControlList();
                Assert.Equal(new[] { "Microphone", "Line In", "CD Audio", "Stereo Mix" }, list.Select(c => c.name));
                // Indices follow list order, so entry 2 used below is CD Audio.
                Assert.Equal(new[] { 0, 1, 2, 3 }, list.Select(c => c.index));
            }
        }

        [Fact]
        public void SelectByListEntryAndByComponentType()
        {
            using (var mixer = new Mixer())
            {
                Assert.True(mixer.SelectControl(mixer.GetControlList()[2]));
                Assert.Equal("CD Audio", mixer.GetCurrentControl().name);
                // FindControl only locates the source; the SelectControl call without arguments
                // that follows selects the one it found.
                Assert.True(mixer.FindControl(Mixer.MIXERLINE_COMPONENTTYPE.SRC_LINE));
                Assert.True(mixer.SelectControl());
                Assert.Equal("Line In", mixer.GetCurrentControl().name);
                // There is no telephone source, so the search fails, yet the last error stays
                // empty: a miss is not recorded as an error.
                Assert.False(mixer.FindControl(Mixer.MIXERLINE_COMPONENTTYPE.SRC_TELEPHONE));
                Assert.Equal("", mixer.GetLastError());
                Assert.True(mixer.FindControl(Mixer.MIXERLINE_COMPONENTTYPE.SRC_MICROPHONE));
                Assert.True(mixer.SelectControl());
                Assert.Equal("Microphone", mixer.GetCurrentControl().name);
            }
        }

        [Fact]
        public void ASourceOutsideTheListIsRefusedWithTheWinmmError()
        {
            using (var mixer = new Mixer())
            {
                // Index 7 lies past the four sources, which use indices 0 to 3.
                Assert.False(mixer.SelectControl(new ControlList { index = 7, name = "none" }));
                Assert.Equal(Mixer.MMErrors.MIXERR_INVALVALUE, mixer.GetLastErrorCode());
                Assert.Contains("MIXERR_INVALVALUE", mixer.GetLastError());
            }
        }

        [Fact]
        public void CloseEndsTheSession()
        {
            var mixer = new Mixer();
            Assert.Equal(Mixer.MMErrors.MMSYSERR_NOERROR, mixer.Close());
            Assert.Null(mixer.GetControlList());
            Assert.Null(mixer.GetCurrentControl());
            // A second Close still returns no error, so closing can be repeated.
            Assert.Equal(Mixer.MMErrors.MMSYSERR_NOERROR, mixer.Close());
        }
    }
}
