/*
 * Holds the fixed GUID strings for the callback and installer interfaces, the application ID and
 * the installer class, as compile-time constants that attribute arguments can use.
 */
using System.Runtime.InteropServices;

namespace SelneRo.SupCom.VersionChooserGUI.UAC
{
	/// <summary>
	/// Assigns all GUIDs used
	/// </summary>
	[ComVisible(false)]
	public class Guids
	{
		public const string ICallbackInterface = "170E62E7-5A53-4368-814D-019CB43B9C0D";
		public const string IInstallerInterface = "7D48E92E-BF6B-46F8-88AB-4A09D5836575";

		public const string AppId = "6578193D-FB16-4DAC-BFA0-09C2B51C9AE4";

		public const string IInstallerClass = "D80DAAC9-B926-4Fb5-B23B-5AA8BCB72094";
	}
}
