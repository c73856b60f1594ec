/*
 * The first test fills the text dialog's size box and bold check box by control name, then reads
 * back the style name, font size and font style. The second starts a local HttpListener on the
 * update URL. It answers version.txt with a given published version and every other request with a
 * file body. It checks that common.UpdateSystem reports an update and fetches the file only when
 * the published version is newer than the running one.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using InsideMeeting;
using Xunit;

namespace Tests.InsideMeeting
{
    public class TextInputAndUpdateTests
    {
        [Fact]
        public void TextDialogSendsTheSizeInTheStyleField()
        {
            using (var dialog = new TextInput(null))
            {
                dialog.Controls["size"].Text = "20";
                ((CheckBox)dialog.Controls["bold"]).Checked = true;
                // The style name is the size text exactly as entered, "20", and the font takes the
                // same value as its point size.
                Assert.Equal("20", dialog.GetStyleName());
                Assert.Equal(20f, dialog.GetFont().Size);
                Assert.Equal((int)System.Drawing.FontStyle.Bold, dialog.GetFontStyle());
            }
        }

        // A tiny update server on the config's update.url (127.0.0.1) publishing version.txt and the updater.
        private static bool Check(string published, string running, out bool updaterFetched)
        {
            bool fetched = false;
            using (var server = new HttpListener())
            {
                // Fixed address and port; the update check reaches this listener only if they
                // match the configured update URL.
                server.Prefixes.Add("http://127.0.0.1:47831/update/");
                server.Start();
                var thread = new Thread(() =>
                {
                    try
                    {
                        // Serves until server.Stop makes GetContext throw; the empty catch turns
                        // that throw into the end of the thread.
                        while (true)
                        {
                            var context = server.GetContext();
                            byte[] body = context.Request.Url.AbsolutePath.EndsWith("version.txt")
                                ? System.Text.Encoding.ASCII.GetBytes(published + "\r\n")
                                : File.ReadAllBytes(typeof(TextInputAndUpdateTests).Assembly.Location);
                            // Set for any request other than version.txt, which means the updater
                            // download.
                            fetched |= !context.Request.Url.AbsolutePath.EndsWith("version.txt");
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                thread.Start();
                bool result = common.UpdateSystem(running, false);
                // Stop must come before Join; otherwise the thread would stay blocked in
                // GetContext and Join would never return.
                server.Stop();
                thread.Join();
                updaterFetched = fetched;
                return result;
            }
        }

        [Fact]
        public void UpdateStartsOnlyForANewerPublishedVersion()
        {
            bool fetched;
            Assert.False(Check("1.0.0.0", "1.0.0.0", out fetched));
            Assert.False(fetched);
            Assert.True(Check("1.0.1.0", "1.0.0.0", out fetched));
            Assert.True(fetched);
            // Removes the updater file that the newer-version check may have written to the temp
            // folder, so later runs start without it.
            File.Delete(Path.Combine(Path.GetTempPath(), "InsideMeetingUpdate.exe"));
            Assert.False(common.UpdateSystem("0.0.0.1", false)); // no server
        }
    }
}
