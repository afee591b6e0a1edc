// Stand-in for Microsoft.Xna.Framework (MonoGame), which no registry serves for net48: not the engine, but a plain
// Windows Forms window with an update loop, and images loaded as System.Drawing bitmaps.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public struct Color
	{
		public byte R, G, B, A;

		/// <summary>
		/// Values outside 0 to 255 wrap in this stub (300 gives 44), unlike MonoGame, whose
		/// constructor clamps them.
		/// </summary>
		public Color( int _iR, int _iG, int _iB, int _iA = 255 )
		{
			R = (byte)_iR;
			G = (byte)_iG;
			B = (byte)_iB;
			A = (byte)_iA;
		}

		public static Color Black { get { return new Color( 0, 0, 0 ); } }

		public static Color operator *( Color _color, float _fScale )
		{
			return new Color( (int)( _color.R * _fScale ), (int)( _color.G * _fScale ), (int)( _color.B * _fScale ), (int)( _color.A * _fScale ) );
		}
	}

	public class GameTime
	{
		public TimeSpan ElapsedGameTime;
	}

	public class GameWindow
	{
		private readonly Form mForm;

		internal GameWindow( Form _form )
		{
			mForm = _form;
		}

		public IntPtr Handle { get { return mForm.Handle; } }
	}

	public class Game
	{
		private readonly Form mForm = new Form { ClientSize = new System.Drawing.Size( 900, 600 ), BackColor = System.Drawing.Color.White };

		public readonly GameWindow Window;

		public readonly ContentManager Content = new ContentManager();

		public readonly GraphicsDevice GraphicsDevice = new GraphicsDevice();

		public bool IsMouseVisible;

		public Game()
		{
			Window = new GameWindow( mForm );
		}

		protected virtual void Initialize()
		{
		}

		protected virtual void Update( GameTime _gameTime )
		{
		}

		public void Run()
		{
			Initialize();

			Stopwatch stopwatch = Stopwatch.StartNew();
			using( Timer timer = new Timer { Interval = 16 } )
			{
				timer.Tick += ( _sender, _args ) =>
				{
					Update( new GameTime { ElapsedGameTime = stopwatch.Elapsed } );
					stopwatch.Restart();
				};
				timer.Start();
				Application.Run( mForm );
			}
		}

		public void Exit()
		{
			mForm.Close();
		}
	}
}

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager
	{
		public string RootDirectory = "Content";

		public T Load< T >( string _strAssetName )
		{
			// Any T gets a Texture2D read from RootDirectory/name.png beside the program, not a
			// compiled asset as MonoGame loads.
			return (T)(object)new Texture2D( new System.Drawing.Bitmap( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, RootDirectory, _strAssetName + ".png" ) ) );
		}
	}
}

namespace Microsoft.Xna.Framework.Graphics
{
	public class GraphicsDevice
	{
	}

	public class Texture2D : IDisposable
	{
		public readonly System.Drawing.Image Image;

		public Texture2D( System.Drawing.Image _image )
		{
			Image = _image;
		}

		public static Texture2D FromStream( GraphicsDevice _graphicsDevice, Stream _stream )
		{
			return new Texture2D( new System.Drawing.Bitmap( _stream ) );
		}

		public void Dispose()
		{
			Image.Dispose();
		}
	}
}
