// Stand-in for the NuclearWinter UI library, written from the launcher's calls alone: each widget is a Windows Forms
// control that its group places by its AnchoredRect, so that the window shows it and takes mouse and keyboard input.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace NuclearWinter.i18n
{
	public static class Common
	{
		public const string Close = "Close";
		public const string Cancel = "Cancel";
	}
}

namespace NuclearWinter.UI
{
	public enum Anchor
	{
		Auto,
	}

	public enum Orientation
	{
		Horizontal,
		Vertical,
	}

	public enum CheckBoxState
	{
		Unchecked,
		Checked,
	}

	public struct Box
	{
		public int Left, Top, Right, Bottom;

		public Box( int _iValue )
		{
			Left = Top = Right = Bottom = _iValue;
		}
	}

	public class AnchoredRect
	{
		public int? Left, Top, Right, Bottom;
		public int Width, Height;

		public static AnchoredRect CreateFull( int _iLeft, int _iTop, int _iRight, int _iBottom )
		{
			return new AnchoredRect { Left = _iLeft, Top = _iTop, Right = _iRight, Bottom = _iBottom };
		}

		public static AnchoredRect CreateTopAnchored( int _iLeft, int _iTop, int _iRight, int _iHeight )
		{
			return new AnchoredRect { Left = _iLeft, Top = _iTop, Right = _iRight, Height = _iHeight };
		}

		public static AnchoredRect CreateBottomAnchored( int _iLeft, int _iBottom, int _iRight, int _iHeight )
		{
			return new AnchoredRect { Left = _iLeft, Bottom = _iBottom, Right = _iRight, Height = _iHeight };
		}

		public static AnchoredRect CreateTopLeftAnchored( int _iLeft, int _iTop, int _iWidth, int _iHeight )
		{
			return new AnchoredRect { Left = _iLeft, Top = _iTop, Width = _iWidth, Height = _iHeight };
		}

		public static AnchoredRect CreateCentered( int _iWidth, int _iHeight )
		{
			return new AnchoredRect { Width = _iWidth, Height = _iHeight };
		}

		// Places the rect in an area: held by both edges it stretches, by one it keeps its size, by none it is centred
		internal SD.Rectangle Place( SD.Rectangle _area )
		{
			int iLeft = Left ?? ( Right.HasValue ? _area.Width - Right.Value - Width : ( _area.Width - Width ) / 2 );
			int iTop = Top ?? ( Bottom.HasValue ? _area.Height - Bottom.Value - Height : ( _area.Height - Height ) / 2 );
			int iWidth = Left.HasValue && Right.HasValue ? _area.Width - Left.Value - Right.Value : Width;
			int iHeight = Top.HasValue && Bottom.HasValue ? _area.Height - Top.Value - Bottom.Value : Height;
			return new SD.Rectangle( _area.X + iLeft, _area.Y + iTop, iWidth, iHeight );
		}
	}

	public class Style
	{
		public Texture2D Panel;
		public int PanelCornerSize = 10;
		public int PopupFrameCornerSize = 15;
		public int DefaultButtonHeight = 40;
		public SD.Font SmallFont = new SD.Font( SD.FontFamily.GenericSansSerif, 7f );
		public Color DefaultTextColor = Color.Black;
		public Color DefaultLinkColor = new Color( 0, 96, 192 );
	}

	public abstract class Widget
	{
		public readonly WF.Control Control;	// none for a plain group, whose children stand in its parent's control

		public AnchoredRect AnchoredRect = AnchoredRect.CreateFull( 0, 0, 0, 0 );

		internal bool Expand;

		protected Widget( WF.Control _control )
		{
			Control = _control;
		}

		public virtual int ContentWidth	{ get { return Control.PreferredSize.Width; } }
		public virtual int ContentHeight	{ get { return Control.PreferredSize.Height; } }

		internal virtual void Attach( WF.Control _host )
		{
			_host.Controls.Add( Control );
			Control.BringToFront();
		}

		internal virtual void Detach()
		{
			Control.Parent.Controls.Remove( Control );
		}

		internal virtual void Place( SD.Rectangle _bounds )
		{
			Control.Bounds = _bounds;
		}

		internal virtual void Update( float _fElapsedTime )
		{
		}

		// A callback from another thread (a download's) reaches the control on the window's thread
		protected void OnWindowThread( Action _action )
		{
			if( Control.InvokeRequired ) Control.BeginInvoke( _action );
			else _action();
		}

		protected static SD.Color ToDrawingColor( Color _color )
		{
			return SD.Color.FromArgb( _color.A, _color.R, _color.G, _color.B );
		}
	}

	public class Group : Widget
	{
		internal readonly List< Widget > mChildren = new List< Widget >();

		public Box Padding;

		private WF.Control mHost;
		private SD.Rectangle mBounds;

		public Group( Screen _screen ) : this( (WF.Control)null )
		{
		}

		internal Group( WF.Control _control ) : base( _control )
		{
		}

		public void AddChild( Widget _child, bool _bExpand = false )
		{
			_child.Expand = _bExpand;
			mChildren.Add( _child );
			if( mHost != null ) _child.Attach( mHost );
			Layout();
		}

		public void Clear()
		{
			if( mHost != null ) foreach( Widget child in mChildren ) child.Detach();
			mChildren.Clear();
		}

		internal override void Attach( WF.Control _host )
		{
			if( Control != null ) base.Attach( _host );
			mHost = Control ?? _host;
			foreach( Widget child in mChildren ) child.Attach( mHost );
		}

		internal override void Detach()
		{
			foreach( Widget child in mChildren ) child.Detach();
			if( Control != null ) base.Detach();
			mHost = null;
		}

		internal override void Place( SD.Rectangle _bounds )
		{
			if( Control != null ) base.Place( _bounds );
			mBounds = Control == null ? _bounds : new SD.Rectangle( SD.Point.Empty, Control.ClientSize );
			Layout();
		}

		internal override void Update( float _fElapsedTime )
		{
			foreach( Widget child in mChildren ) child.Update( _fElapsedTime );
		}

		protected SD.Rectangle InnerArea
		{
			get { return SD.Rectangle.FromLTRB( mBounds.Left + Padding.Left, mBounds.Top + Padding.Top, mBounds.Right - Padding.Right, mBounds.Bottom - Padding.Bottom ); }
		}

		protected virtual void Layout()
		{
			foreach( Widget child in mChildren ) child.Place( child.AnchoredRect.Place( InnerArea ) );
		}
	}

	// Lines its children up one after the other; the expanded ones share what the others leave
	public class BoxGroup : Group
	{
		private readonly Orientation mOrientation;
		private readonly int miSpacing;

		/// <summary>
		/// The content anchor is ignored here: children are centred when none expands.
		/// NuclearWinter uses that anchor to place the content.
		/// </summary>
		public BoxGroup( Screen _screen, Orientation _orientation, int _iSpacing, Anchor _contentAnchor ) : base( _screen )
		{
			mOrientation = _orientation;
			miSpacing = _iSpacing;
		}

		protected override void Layout()
		{
			bool bVertical = mOrientation == Orientation.Vertical;
			SD.Rectangle area = InnerArea;
			int iFree = ( bVertical ? area.Height : area.Width ) - miSpacing * ( mChildren.Count - 1 );
			int iExpanded = 0;
			foreach( Widget child in mChildren )
			{
				if( child.Expand ) iExpanded++;
				else iFree -= bVertical ? child.ContentHeight : child.ContentWidth;
			}

			int iOffset = iExpanded == 0 ? iFree / 2 : 0;
			foreach( Widget child in mChildren )
			{
				int iSize = child.Expand ? iFree / iExpanded : bVertical ? child.ContentHeight : child.ContentWidth;
				SD.Rectangle slot = bVertical ? new SD.Rectangle( area.X, area.Y + iOffset, area.Width, iSize ) : new SD.Rectangle( area.X + iOffset, area.Y, iSize, area.Height );
				child.Place( child.AnchoredRect.Place( slot ) );
				iOffset += iSize + miSpacing;
			}
		}
	}

	public class Panel : Group
	{
		/// <summary>
		/// The corner size is ignored here and the texture is stretched over the whole panel.
		/// NuclearWinter draws the panel texture as a box whose corners keep that size.
		/// </summary>
		public Panel( Screen _screen, Texture2D _texture, int _iCornerSize ) : base( new WF.Panel { BackgroundImage = _texture == null ? null : _texture.Image, BackgroundImageLayout = WF.ImageLayout.Stretch, BorderStyle = WF.BorderStyle.FixedSingle } )
		{
		}
	}

	public class Image : Widget
	{
		private readonly WF.PictureBox mPictureBox;
		private Texture2D mTexture;

		public Image( Screen _screen, Texture2D _texture ) : base( new WF.PictureBox() )
		{
			mPictureBox = (WF.PictureBox)Control;
			Texture = _texture;
		}

		public Texture2D Texture
		{
			get { return mTexture; }
			set
			{
				mTexture = value;
				OnWindowThread( () => mPictureBox.Image = mTexture.Image );	// the latest, where a texture set meanwhile was disposed
			}
		}

		public bool Stretch
		{
			set { mPictureBox.SizeMode = value ? WF.PictureBoxSizeMode.StretchImage : WF.PictureBoxSizeMode.CenterImage; }
		}

		public override int ContentWidth	{ get { return mTexture.Image.Width; } }
		public override int ContentHeight	{ get { return mTexture.Image.Height; } }
	}

	public class SpinningWheel : Image
	{
		private float mfAngle;

		public SpinningWheel( Screen _screen, Texture2D _texture ) : base( _screen, _texture )
		{
			Control.Paint += ( _sender, _args ) =>
			{
				_args.Graphics.TranslateTransform( Control.Width / 2f, Control.Height / 2f );
				_args.Graphics.RotateTransform( mfAngle );
				_args.Graphics.DrawImage( Texture.Image, -ContentWidth / 2, -ContentHeight / 2 );
			};
			((WF.PictureBox)Control).Image = null;
		}

		internal override void Update( float _fElapsedTime )
		{
			mfAngle = ( mfAngle + _fElapsedTime * 360f ) % 360f;
			Control.Invalidate();
		}
	}

	public class Label : Widget
	{
		public Action< Label > ClickHandler;

		public Label( Screen _screen, string _strText, Anchor _anchor, Color _color ) : base( new WF.Label { TextAlign = SD.ContentAlignment.MiddleCenter, AutoSize = false } )
		{
			Text = _strText;
			Color = _color;
			Control.Click += ( _sender, _args ) => { if( ClickHandler != null ) ClickHandler( this ); };
		}

		public Label( Screen _screen, string _strText, Anchor _anchor ) : this( _screen, _strText, _anchor, _screen.Style.DefaultTextColor )
		{
		}

		public string Text
		{
			get { return Control.Text; }
			set { OnWindowThread( () => Control.Text = value ); }
		}

		public Color Color
		{
			set { Control.ForeColor = ToDrawingColor( value ); }
		}

		public SD.Font Font
		{
			set { Control.Font = value; }
		}

		public bool Underline
		{
			set
			{
				Control.Font = new SD.Font( Control.Font, value ? SD.FontStyle.Underline : SD.FontStyle.Regular );
				Control.Cursor = value ? WF.Cursors.Hand : WF.Cursors.Default;
			}
		}
	}

	public class Button : Widget
	{
		public Action< Button > ClickHandler;

		public Button( Screen _screen, string _strText ) : base( new WF.Button { Text = _strText } )
		{
			Control.Click += ( _sender, _args ) => { if( ClickHandler != null ) ClickHandler( this ); };
		}

		public override int ContentWidth	{ get { return base.ContentWidth + 20; } }
	}

	public class CheckBox : Widget
	{
		public Action< CheckBox, CheckBoxState > ChangeHandler;

		private readonly WF.CheckBox mCheckBox;

		public CheckBox( Screen _screen, string _strText ) : base( new WF.CheckBox { Text = _strText } )
		{
			mCheckBox = (WF.CheckBox)Control;
			mCheckBox.CheckedChanged += ( _sender, _args ) => { if( ChangeHandler != null ) ChangeHandler( this, CheckState ); };
		}

		public CheckBoxState CheckState
		{
			get { return mCheckBox.Checked ? CheckBoxState.Checked : CheckBoxState.Unchecked; }
			set { mCheckBox.Checked = value == CheckBoxState.Checked; }
		}
	}

	public class EditBox : Widget
	{
		public Func< char, bool > TextEnteredHandler;
		public Action< EditBox > FocusHandler;
		public Action< EditBox > BlurHandler;
		public Action< EditBox > ValidateHandler;

		private readonly WF.TextBox mTextBox;
		private readonly WF.Label mPlaceholderLabel = new WF.Label { ForeColor = SD.Color.Gray, AutoSize = true, Location = new SD.Point( 2, 2 ) };

		public EditBox( Screen _screen, string _strText ) : base( new WF.TextBox { Text = _strText } )
		{
			mTextBox = (WF.TextBox)Control;
			mTextBox.Controls.Add( mPlaceholderLabel );
			mPlaceholderLabel.Click += ( _sender, _args ) => mTextBox.Focus();
			mTextBox.TextChanged += ( _sender, _args ) => mPlaceholderLabel.Visible = mTextBox.Text == string.Empty;
			mTextBox.KeyPress += ( _sender, _args ) =>
			{
				_args.Handled = !char.IsControl( _args.KeyChar ) && TextEnteredHandler != null && !TextEnteredHandler( _args.KeyChar );
			};
			mTextBox.KeyDown += ( _sender, _args ) =>
			{
				if( _args.KeyCode != WF.Keys.Enter || ValidateHandler == null ) return;
				_args.SuppressKeyPress = true;
				ValidateHandler( this );
			};
			mTextBox.GotFocus += ( _sender, _args ) => { if( FocusHandler != null ) FocusHandler( this ); };
			mTextBox.LostFocus += ( _sender, _args ) => { if( BlurHandler != null ) BlurHandler( this ); };
		}

		public string Text
		{
			get { return mTextBox.Text; }
			set { mTextBox.Text = value; }
		}

		public string PlaceholderText
		{
			set
			{
				mPlaceholderLabel.Text = value;
				mPlaceholderLabel.Visible = mTextBox.Text == string.Empty;
			}
		}

		public Color TextColor
		{
			set { mTextBox.ForeColor = ToDrawingColor( value ); }
		}

		public char PasswordChar
		{
			set { mTextBox.PasswordChar = value; }
		}

		public static void SelectAll( EditBox _editBox )
		{
			_editBox.mTextBox.SelectAll();
		}

		public void ClearSelection()
		{
			mTextBox.SelectionLength = 0;
		}
	}

	public class Screen
	{
		public readonly Style Style;

		public readonly Group Root;

		internal readonly WF.ContainerControl Host;	// holds the root's control, and a popup over it

		public Screen( WF.ContainerControl _host, Style _style )
		{
			Style = _style;
			Host = _host;
			Root = new Group( new WF.Panel() );
			Root.Attach( _host );
			Root.Place( _host.ClientRectangle );
			_host.Resize += ( _sender, _args ) => Root.Place( _host.ClientRectangle );
		}

		internal Widget FocusedWidget;

		// While a popup is open the page takes no input, and gets its focus back when it closes
		public void Focus( Widget _widget )
		{
			FocusedWidget = _widget;
			if( Root.Control.Enabled ) Focus( _widget.Control );
		}

		internal void Focus( WF.Control _control )
		{
			Host.ActiveControl = _control;
			_control.Focus();
		}
	}

	// A frame over the page: its title, its message and one or two buttons, which close it and call back
	public class MessagePopup
	{
		private readonly Screen mScreen;
		private readonly Panel mFrame;
		private readonly Label mTitleLabel;
		private readonly Label mMessageLabel;
		private readonly BoxGroup mButtonGroup;

		public MessagePopup( Screen _screen )
		{
			mScreen = _screen;
			mFrame = new Panel( _screen, _screen.Style.Panel, _screen.Style.PopupFrameCornerSize );
			mFrame.Padding = new Box( _screen.Style.PopupFrameCornerSize );
			mTitleLabel = new Label( _screen, string.Empty, Anchor.Auto );
			mTitleLabel.AnchoredRect = AnchoredRect.CreateTopAnchored( 0, 0, 0, _screen.Style.DefaultButtonHeight );
			mFrame.AddChild( mTitleLabel );
			mMessageLabel = new Label( _screen, string.Empty, Anchor.Auto );
			mMessageLabel.AnchoredRect = AnchoredRect.CreateFull( 0, _screen.Style.DefaultButtonHeight, 0, _screen.Style.DefaultButtonHeight );
			mFrame.AddChild( mMessageLabel );
			mButtonGroup = new BoxGroup( _screen, Orientation.Horizontal, 10, Anchor.Auto );
			mButtonGroup.AnchoredRect = AnchoredRect.CreateBottomAnchored( 0, 0, 0, _screen.Style.DefaultButtonHeight );
			mFrame.AddChild( mButtonGroup );
		}

		public void Setup( string _strTitle, string _strMessage, string _strConfirmLabel, string _strCancelLabel, Action< bool > _callback )
		{
			SetText( _strTitle, _strMessage );
			AddButton( _strConfirmLabel, () => _callback( true ) );
			AddButton( _strCancelLabel, () => _callback( false ) );
		}

		/// <summary>
		/// The spinning-wheel flag is ignored here. NuclearWinter's popup shows a spinning wheel
		/// when it is true.
		/// </summary>
		public void Setup( string _strTitle, string _strMessage, string _strCloseLabel, bool _bShowSpinningWheel )
		{
			SetText( _strTitle, _strMessage );
			AddButton( _strCloseLabel, () => {} );
		}

		private void SetText( string _strTitle, string _strMessage )
		{
			mTitleLabel.Text = _strTitle;
			mMessageLabel.Text = _strMessage;
			mButtonGroup.Clear();
		}

		private void AddButton( string _strLabel, Action _callback )
		{
			Button button = new Button( mScreen, _strLabel );
			button.ClickHandler = _button =>
			{
				mFrame.Detach();
				mScreen.Root.Control.Enabled = true;
				mScreen.Focus( mScreen.FocusedWidget );
				_callback();
			};
			mButtonGroup.AddChild( button );
		}

		public void Open( int _iWidth, int _iHeight )
		{
			mFrame.Attach( mScreen.Host );
			mFrame.Place( AnchoredRect.CreateCentered( _iWidth, _iHeight ).Place( mScreen.Host.ClientRectangle ) );
			mScreen.Root.Control.Enabled = false;
			mScreen.Focus( mButtonGroup.mChildren[ 0 ].Control );
		}
	}

	public abstract class MenuManager< T > where T : Game
	{
		public readonly T Game;

		public readonly ContentManager Content;

		public readonly Screen MenuScreen;

		public readonly MessagePopup MessagePopup;

		protected MenuManager( T _game, Style _style, ContentManager _content )
		{
			Game = _game;
			Content = _content;
			MenuScreen = new Screen( (WF.Form)WF.Control.FromHandle( _game.Window.Handle ), _style );
			MessagePopup = new MessagePopup( MenuScreen );
		}

		public virtual void Update( float _fElapsedTime )
		{
			MenuScreen.Root.Update( _fElapsedTime );
		}
	}
}
