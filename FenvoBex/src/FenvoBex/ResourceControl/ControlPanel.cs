/*
 * Opens Windows Control Panel items by starting processes. Each item is started either as a .cpl
 * file name directly or through control.exe with an argument that names an applet and tab, an
 * applet index, or a folder keyword. All methods are static, share no state and return once the
 * process is started.
 */
using System.Windows.Forms;

namespace FenvoBex.ResourceControl
{
     public class ControlPanel
    {
        /// <summary>
        /// The other constants are applet file names for Open; control.exe is the host the
        /// remaining methods start.
        /// </summary>
        public const string __NAME_CONTROL_PANEL= "control.exe";
        public const string __NAME_USER_HELP=	"access.cpl";
        public const string __NAME_ADD_APPLICATION=	"appwiz.cpl";
        public const string __NAME_DISPLAY="desk.cpl";
        public const string __NAME_FAX="fax.cpl";
        public const string __NAME_ADD_HARDWARE=	"hdwwiz.cpl";
        public const string __NAME_INTERNET=	"inetcpl.cpl";
        public const string __NAME_TEXT_SERVICE="input.cpl";
        public const string __NAME_COUNTRY=	"intl.cpl";
        public const string __NAME_GAME="joy.cpl";
        public const string __NAME_MOUSE="main.cpl";
        public const string __NAME_SOUND="mmsys.cpl";
        public const string __NAME_NETWORK=	"ncpa.cpl";
        public const string __NAME_POWER="powercfg.cpl";
        public const string __NAME_SCANNER=	"sticpl.cpl";
        public const string __NAME_SYSTEM="sysdm.cpl";
        public const string __NAME_TEL="telephon.cpl";
        public const string __NAME_DATE="timedate.cpl";
        public const string __NAME_AUTO_UPDATE="wuaucpl.cpl";

        public static void Open(string control_name)
        {
           System.Diagnostics.Process.Start(control_name);
        }
        public static void Open(string control_name, int tab_index)
        {
            // The tab number is lowered by one before use, so Open("desk.cpl", 3) sends
            // "desk.cpl,,2".
            tab_index--;
            System.Diagnostics.Process.Start(__NAME_CONTROL_PANEL, control_name + ",," + tab_index.ToString());
        }

        public static void OpenKeyboard()
        {
            // The @1 suffix selects an applet by index inside main.cpl, the same file as
            // __NAME_MOUSE.
            System.Diagnostics.Process.Start(__NAME_CONTROL_PANEL, "main.cpl @1");
        }
        public static void OpenFont()
        {
            // "fonts" and "printers" are folder keywords for control.exe rather than .cpl files.
            System.Diagnostics.Process.Start(__NAME_CONTROL_PANEL, "fonts");
        }
        public static void OpenPrinter()
        {
            System.Diagnostics.Process.Start(__NAME_CONTROL_PANEL, "printers");
        }

    }


}
