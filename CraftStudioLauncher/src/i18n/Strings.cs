/*
 * Holds the launcher's English interface texts as compile-time constants: field labels, button
 * captions, status lines, popup titles and popup messages. The constants that contain {0} are
 * composite format strings that expect exactly one argument, such as an error message. Formatting
 * one of them with no argument makes string.Format throw a FormatException. Those without a
 * placeholder are shown as written.
 */
namespace CraftStudioLauncher.i18n
{
	internal static class Strings
	{
		public const string Username = "Username";
		public const string Password = "Password";
		public const string RememberMe = "Remember me";
		public const string CreateAccount = "Create account";
		public const string LogIn = "Log in";
		/// <summary>
		/// Same text as NuclearWinter.i18n.Common.Cancel, kept in the launcher's own namespace.
		/// </summary>
		public const string Cancel = "Cancel";
		public const string StatusCheckingForUpdates = "Checking for updates...";
		public const string StatusUpdatingClient = "Updating the client...";
		public const string StatusUpdatingRuntime = "Updating the runtime...";
		public const string StatusUpdatingServer = "Updating the server...";
		public const string StatusDownloadingLauncherUpdate = "Downloading the launcher update...";
		public const string MasterServerErrorTitle = "Master server error";
		/// <summary>
		/// CouldNotConnect and CouldNotConnectStartAnyway begin with the same sentence. The second
		/// adds an offline hint, so the two should be edited together.
		/// </summary>
		public const string CouldNotConnect = "Could not connect to the master server: {0}";
		/// <summary>
		/// The \n splits the message into two lines; the single {0} argument still goes in the
		/// first line.
		/// </summary>
		public const string CouldNotConnectStartAnyway = "Could not connect to the master server: {0}\nYou can start CraftStudio anyway, offline.";
		public const string StartAnyway = "Start anyway";
		public const string DisconnectedReason = "Disconnected from the master server: {0}";
		public const string LauncherUpdateAvailableTitle = "Launcher update available";
		public const string LauncherUpdateAvailable = "A new version of the launcher is needed to log in.";
		public const string InstallUpdate = "Install update";
		public const string ServerUpdateAvailableTitle = "Server update available";
		public const string ServerUpdateAvailable = "A new version of the server is available. Download it now?";
		public const string DownloadUpdate = "Download update";
		public const string NotNow = "Not now";
		public const string CouldNotStartCraftStudioTitle = "Could not start CraftStudio";
		public const string CouldNotWriteLoginFile = "Could not write the login file: {0}";
		public const string CouldNotStartCraftStudioClientEXE = "Could not start the CraftStudio client: {0}";
		public const string CouldNotStartLauncherUpdateTitle = "Could not start the launcher update";
		public const string CouldNotStartCraftStudioMSI = "Could not start the launcher update package: {0}";
		public const string CouldNotUpdateClientTitle = "Could not update the client";
		public const string CouldNotUpdateClient = "Could not update the client: {0}";
		public const string CouldNotUpdateRuntimeTitle = "Could not update the runtime";
		public const string CouldNotUpdateRuntime = "Could not update the runtime: {0}";
		public const string CouldNotUpdateServerTitle = "Could not update the server";
		public const string CouldNotUpdateServer = "Could not update the server: {0}";
	}
}
