/*
 * Loads images and cursors from resources embedded in this assembly, using their full manifest
 * resource names. Any failure, including a name that is not found, returns null instead of
 * throwing, so callers must check the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FenvoBex.ResourceManager
{
	/// <summary>
	/// Imports images from the specified assembly
	/// </summary>
	public class ResourceManager
	{
		public static Image LoadImage(string resourceName)
		{
			try
			{
				// The stream stays open: the image reads from it for as long as it lives.
				Stream ioRes = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				return Image.FromStream(ioRes);
			}
			catch(Exception)
			{
				return null;
			}
		}
		
		public static System.Windows.Forms.Cursor LoadCursor(string resourceName)
		{
			try
			{
				using(Stream ioRes = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
				{
					return new System.Windows.Forms.Cursor(ioRes);
				}
			}
			catch(Exception)
			{
				return null;
			}
		}
	}
}
