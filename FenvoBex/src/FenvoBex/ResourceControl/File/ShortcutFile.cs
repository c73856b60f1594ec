/*
 * Reads a shell link (.lnk) file: the path it points at and whether that is a folder. The
 * constructor throws when the file is missing or is not a shell link, so callers can fall back
 * to the name they were given.
 */
using System;
using System.IO;
using System.Text;

namespace FenvoBex.ResourceControl.File
{
	public class ShortcutFile
	{
		/// <summary>
		/// The header is 0x4C (76) bytes long and its first field holds that same size, so checking
		/// both the length and that value rejects other files.
		/// </summary>
		private const int HEADER_SIZE = 0x4C;
		private const uint HAS_ID_LIST = 0x01;
		private const uint HAS_LINK_INFO = 0x02;
		private const uint HAS_NAME = 0x04;
		private const uint HAS_RELATIVE_PATH = 0x08;
		private const uint IS_UNICODE = 0x80;
		private const uint ATTRIBUTE_DIRECTORY = 0x10;

		private string m_target_path;
		private bool m_is_directory;

		public ShortcutFile(string path)
		{
			byte[] data = System.IO.File.ReadAllBytes(path);
			if (data.Length < HEADER_SIZE || BitConverter.ToInt32(data, 0) != HEADER_SIZE)
				throw new ArgumentException("not a shortcut file: " + path);
			// Link flags sit at offset 20 and file attributes at offset 24; attribute bit 0x10
			// marks a directory target.
			uint flags = BitConverter.ToUInt32(data, 20);
			m_is_directory = (BitConverter.ToUInt32(data, 24) & ATTRIBUTE_DIRECTORY) != 0;

			int pos = HEADER_SIZE;
			if ((flags & HAS_ID_LIST) != 0)
				pos += 2 + BitConverter.ToUInt16(data, pos);
			if ((flags & HAS_LINK_INFO) != 0)
			{
				int infoSize = BitConverter.ToInt32(data, pos);
				// Bit 1 of the LinkInfo flags means a local path is present; its base path and
				// suffix are found at offsets stored at +16 and +24, counted from the start of
				// LinkInfo, and the two are joined.
				if ((BitConverter.ToUInt32(data, pos + 8) & 1) != 0)
					m_target_path = ReadAnsi(data, pos + BitConverter.ToInt32(data, pos + 16))
						+ ReadAnsi(data, pos + BitConverter.ToInt32(data, pos + 24));
				// infoSize covers the whole LinkInfo block, including its own size field.
				pos += infoSize;
			}
			bool unicode = (flags & IS_UNICODE) != 0;
			if ((flags & HAS_NAME) != 0)
				ReadCounted(data, ref pos, unicode);
			if ((flags & HAS_RELATIVE_PATH) != 0)
			{
				string relative = ReadCounted(data, ref pos, unicode);
				// The relative path is used only when LinkInfo gave no local path, and it is
				// resolved against the shortcut's own folder: C:\a\x.lnk with "..\b" gives C:\b.
				if (string.IsNullOrEmpty(m_target_path))
					m_target_path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), relative.Replace('\\', Path.DirectorySeparatorChar)));
			}
			if (string.IsNullOrEmpty(m_target_path))
				throw new ArgumentException("shortcut without a target: " + path);
		}

		public string TargetPath
		{
			get { return m_target_path; }
		}

		public bool IsTargetDirectory
		{
			// Either the attribute stored in the shortcut or a live check of the file system is
			// enough.
			get { return m_is_directory || Directory.Exists(m_target_path); }
		}

		private static string ReadAnsi(byte[] data, int start)
		{
			int end = start;
			while (end < data.Length && data[end] != 0)
				end++;
			return Encoding.Default.GetString(data, start, end - start);
		}

		private static string ReadCounted(byte[] data, ref int pos, bool unicode)
		{
			int count = BitConverter.ToUInt16(data, pos);
			// count is in characters, so a Unicode count of 5 reads 10 bytes and pos moves 12.
			int bytes = unicode ? count * 2 : count;
			string text = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, bytes);
			pos += 2 + bytes;
			return text;
		}
	}
}
