/*
 * Reads, writes and deletes registry data under one of five root hives chosen by HKEY_TYPE; any
 * value outside the enum falls back to HKEY_CURRENT_USER. Each call opens its key, does one
 * operation and closes the key in finally. Exceptions are caught and turned into a false or empty
 * result.
 */
using Microsoft.Win32;

namespace FenvoBex.ResourceControl.Env
{
	/// <summary>
	/// RegistryControl の概要の説明です。
	/// </summary>
	public class RegistryControl
	{	
		/// <summary>
		/// The numbers match the comments on each case. An out-of-range value cast from int takes
		/// the default branch.
		/// </summary>
		public enum HKEY_TYPE{
			DEF_HKEY_CLASS_ROOT		= 0,
			DEF_HKEY_CURRENT_USER	= 1,
			DEF_HKEY_LOCAL_MACHINE	= 2,
			DEF_HKEY_USERS			= 3,
			DEF_HKEY_CURRENT_CONFIG	= 4,
		};

		public RegistryControl()
		{
		}

		/// <summary>
		/// Removes the section and every subkey under it. A missing section or denied access
		/// throws, which gives false.
		/// </summary>
		public bool DeleteSection(HKEY_TYPE hkey,string section)
		{
			bool bRet;
			try{
				switch(hkey){
					case HKEY_TYPE.DEF_HKEY_CLASS_ROOT:	// = 0,
						Registry.ClassesRoot.DeleteSubKeyTree(section);
						break;
					case HKEY_TYPE.DEF_HKEY_CURRENT_USER:		// = 1,
						Registry.CurrentUser.DeleteSubKeyTree(section);
						break;
					case HKEY_TYPE.DEF_HKEY_CURRENT_CONFIG:	// = 4,
						Registry.CurrentConfig.DeleteSubKeyTree(section);
						break;
					case HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE:		// = 2,
						Registry.LocalMachine.DeleteSubKeyTree(section);
						break;
					case HKEY_TYPE.DEF_HKEY_USERS:	//	= 3,
						Registry.Users.DeleteSubKeyTree(section);
						break;
					default:
						Registry.CurrentUser.DeleteSubKeyTree(section);
						break;
				}
				bRet = true;
			}catch{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Deletes the subkey named key under section, not a value. A missing section returns
		/// false, and a subkey that still has children throws, which also gives false. The section
		/// is opened writable because DeleteSubKey needs that.
		/// </summary>
		public bool DeleteKey(HKEY_TYPE hkey,string section,string key)
		{
			bool bRet		= false;
			RegistryKey rk	= null;

			try{

				switch(hkey){
					case HKEY_TYPE.DEF_HKEY_CLASS_ROOT:	// = 0,
						rk = Registry.ClassesRoot.OpenSubKey(section, true);
						break;
					case HKEY_TYPE.DEF_HKEY_CURRENT_CONFIG:	// = 4,
						rk = Registry.CurrentConfig.OpenSubKey(section, true);
						break;
					case HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE:		// = 2,
						rk = Registry.LocalMachine.OpenSubKey(section, true);
						break;
					case HKEY_TYPE.DEF_HKEY_USERS:	//	= 3,
						rk = Registry.Users.OpenSubKey(section, true);
						break;
					default:
						rk = Registry.CurrentUser.OpenSubKey(section, true);
						break;
				}


				if(rk != null){
					rk.DeleteSubKey(key);
					bRet = true;
				}

			}catch{
				bRet = false;
			}finally{
				if(rk != null){
					rk.Close();
				}
			}
			return bRet;
		}

		/// <summary>
		/// Returns an empty string when the section is missing or any error occurs. It returns null
		/// when the section exists but has no value named key. A value that is not a string also
		/// gives an empty string, because the cast throws.
		/// </summary>
		public string GetRegistry(HKEY_TYPE hkey,string section,string key)
		{
			string rtn_val = "";
			RegistryKey rk = null;
			try{

				switch(hkey){
					case HKEY_TYPE.DEF_HKEY_CLASS_ROOT:	// = 0,
						rk = Registry.ClassesRoot.OpenSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_CURRENT_CONFIG:	// = 4,
						rk = Registry.CurrentConfig.OpenSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE:		// = 2,
						rk = Registry.LocalMachine.OpenSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_USERS:	//	= 3,
						rk = Registry.Users.OpenSubKey(section);
						break;
					default:
						rk = Registry.CurrentUser.OpenSubKey(section);
						break;
				}

				if(rk !=  null)
				{	
					rtn_val = (string)rk.GetValue(key);
				}

			}catch{
			}finally{
				if(rk != null){
					rk.Close();
				}
			}
			return rtn_val;
		}

		/// <summary>
		/// CreateSubKey opens the section writable, creating every missing level of the path.
		/// SetValue with a string stores a string value and replaces any existing one of that name.
		/// </summary>
		public bool SetRegistry(HKEY_TYPE hkey,string section,string key,string data)
		{
			bool bRet = false;
			RegistryKey rk = null;

			try{

				switch(hkey){
					case HKEY_TYPE.DEF_HKEY_CLASS_ROOT:	// = 0,
						rk = Registry.ClassesRoot.CreateSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_CURRENT_CONFIG:	// = 4,
						rk = Registry.CurrentConfig.CreateSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_LOCAL_MACHINE:		// = 2,
						rk = Registry.LocalMachine.CreateSubKey(section);
						break;
					case HKEY_TYPE.DEF_HKEY_USERS:	//	= 3,
						rk = Registry.Users.CreateSubKey(section);
						break;
					default:
						rk = Registry.CurrentUser.CreateSubKey(section);
						break;
				}
	
				if(rk != null){
					rk.SetValue(key,data);
					bRet = true;
				}

			}catch{
			}finally{
				if(rk != null){
					rk.Close();
				}
			}
			return bRet;
		}

	}
}
