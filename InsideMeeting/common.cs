/*
 * A static helper reads the server location and file name from app settings, compares the server's
 * version.txt with the caller's version, and only on a newer one saves and launches the package.
 * Any failure falls into the one catch and returns false, including a missing setting.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace InsideMeeting
{
	/// <summary>
	/// 共通処理
	/// </summary>
	public class common
	{
		/// <summary>
		/// バージョンアップの確認。更新サーバー（config の update.url）が公開する version.txt の
		/// 版が version より新しければ、update.file を取得して起動し true を返す。
		/// 新しくないとき、サーバーに届かないときは false（message が true なら利用者に伝える）。
		/// </summary>
		public static bool UpdateSystem(string version,bool message) {
			AppSettingsReader config = new AppSettingsReader();
			string url;
			string file;
			string published;
			string save_name;

			try {
				// The url is joined to names by plain concatenation, so it must end with a slash
				// or version.txt is fetched from the wrong path.
				url = (string)config.GetValue("update.url",typeof(string));
				file = (string)config.GetValue("update.file",typeof(string));
				using(WebClient client = new WebClient()) {
					published = client.DownloadString(url + "version.txt").Trim();
					// Equal versions are not newer, and "1.2" counts as older than "1.2.0". Empty
					// or non-numeric text throws and goes to the catch.
					if(new Version(published) <= new Version(version)) {
						if(message) {
							MessageBox.Show("最新のバージョンです。( v" + version + " )");
						}
						return false;
					}
					save_name = Path.Combine(Path.GetTempPath(),file);
					client.DownloadFile(url + file,save_name);
				}
				Process.Start(save_name);
				return true;
			}
			catch(Exception exce) {
				if(message) {
					MessageBox.Show("バージョンアップの確認ができませんでした。\r\n" + exce.Message);
				}
				return false;
			}
		}
	}
}
