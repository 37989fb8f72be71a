/*
 * Shows native alert dialogs from Unity by passing a title and a body text to one of three
 * functions in the native library AlertDialogs.
 */
using UnityEngine;

public static class DialogBoxes
{

	/// <summary>
	/// Each extern binds by name to an export of AlertDialogs, which is loaded at the first call;
	/// if the library or export is missing, that call throws instead.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("AlertDialogs")]
	static extern void showWarningDialog (string message, string informativeText);
	[System.Runtime.InteropServices.DllImport("AlertDialogs")]
	static extern void showInformationalDialog (string message, string informativeText);
	[System.Runtime.InteropServices.DllImport("AlertDialogs")]
	static extern void showCriticalDialog (string message, string informativeText);
	
	public static void CallErrorBox(string title, string message)
	{
		// The title goes in as the native message and the body as its informative text.
		showCriticalDialog(title,message);
	}
	
	public static void CallWarningBox(string title, string message)
	{
		showWarningDialog(title,message);
	}
	
	public static void CallInfoBox(string title, string message)
	{
		showInformationalDialog(title,message);
	}
}
