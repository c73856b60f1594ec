// Example for the FenvoBex library: string utilities, a size-rotated log and a folder listing.
// Run with MONO_IOMAP=all: LogControl joins its folder and file names with '\'.
using System;
using System.IO;
using System.Text;
using FenvoBex.ResourceControl;
using FenvoBex.ResourceControl.File;

namespace FenvoBexExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "FenvoBexExample");

			// String utilities: CSV with a quoted field, checks, hex and encoding detection.
			var sc = new StringControl();
			string[] fields = sc.SplitCSVString("2010-01-02,\"Tanaka, Taro\",taro@example.jp,03-1234-5678", ',');
			Console.WriteLine("CSV fields : " + string.Join(" | ", fields));
			Console.WriteLine("mail check : " + StringControl.CheckMailAddress(fields[2]));
			Console.WriteLine("tel check  : " + StringControl.CheckTelNumber(fields[3]));
			Console.WriteLine("as hex     : " + sc.string_to_hexa("Meet", ":"));
			Encoding found = StringControl.GetCode(Encoding.GetEncoding(932).GetBytes("会議の記録です"));
			Console.WriteLine("encoding   : " + (found == null ? "unknown" : found.WebName));

			// A log that rotates into example_01.txt .. example_03.txt once it reaches 200 bytes.
			using (var log = new LogControl(dir, "example", 200, 3))
			{
				for (int i = 0; i < 12; i++)
				{
					log.write(i % 3, "entry " + i);
				}
				if (log.error != "")
				{
					Console.WriteLine("log error  : " + log.error);
					return 1;
				}
			}

			// The folder's .txt files, sorted by name.
			var folder = new DirectoryControl(dir);
			folder.TargetExtension.Add(".txt");
			Console.WriteLine("files in " + folder.FullName + ":");
			foreach (FileInfo f in folder.SortFileName(false))
			{
				Console.WriteLine("  " + f.Name + "  " + f.Length + " bytes");
			}
			return 0;
		}
	}
}
