/*
 * Runs the launcher as an XNA Game. Construction creates the CraftStudio folder under the user's
 * ApplicationData and loads saved credentials from Auth.cfg when that file exists. Initialize then
 * builds the main menu manager, and each Update passes the frame's elapsed seconds to it.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using NuclearWinter.UI;
using CraftStudioMasterCommon;

namespace CraftStudioLauncher
{
	internal class CraftStudioLauncher : Game
	{
		public readonly Style UIStyle = new Style();
		public readonly Authentication Authentication = new Authentication();
		public readonly string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CraftStudio");
		/// <summary>
		/// The Client, Server and Runtime paths are rebuilt under DataPath on each read; nothing
		/// here creates those folders.
		/// </summary>
		public string ClientPath { get { return Path.Combine(DataPath, "Client"); } }
		public string ServerPath { get { return Path.Combine(DataPath, "Server"); } }
		public string RuntimePath { get { return Path.Combine(DataPath, "Runtime"); } }
		private MainMenuManager mMainMenuManager;

		public CraftStudioLauncher()
		{
			// CreateDirectory does nothing when the folder already exists. It runs first so that
			// Auth.cfg and the other paths have a parent folder.
			Directory.CreateDirectory(DataPath);
			string _strAuthFilepath = Path.Combine(DataPath, "Auth.cfg");
			if (File.Exists(_strAuthFilepath))
			{
				Authentication.ReadFromFile(_strAuthFilepath);
			}
		}

		protected override void Initialize()
		{
			mMainMenuManager = new MainMenuManager(this);
		}

		protected override void Update(GameTime _gameTime)
		{
			mMainMenuManager.Update((float)_gameTime.ElapsedGameTime.TotalSeconds);
		}

		[STAThread]
		private static void Main()
		{
			new CraftStudioLauncher().Run();
		}
	}
}
