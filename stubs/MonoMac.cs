// Stand-in for MonoMac.AppKit (macOS only): starts an app bundle's program as the Mac would.
using System.Diagnostics;
using System.IO;

namespace MonoMac.AppKit
{
	public class NSWorkspace
	{
		public static readonly NSWorkspace SharedWorkspace = new NSWorkspace();

		public bool LaunchApplication( string _strApplication )
		{
			string strProgram = Path.Combine( Path.GetFullPath( _strApplication ), "Contents", "MacOS", Path.GetFileNameWithoutExtension( _strApplication ) );
			Process.Start( new ProcessStartInfo( strProgram ) { UseShellExecute = false } );
			return true;
		}
	}
}
