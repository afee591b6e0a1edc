// Stand-in for Lidgren.Network, which no registry serves: the members that MasterClient and the master stand-in call,
// each message carried as a frame over a TCP socket.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// This stub has only two states. Lidgren's NetPeerStatus also has Starting and
	/// ShutdownRequested, which this stub never reports.
	/// </summary>
	public enum NetPeerStatus
	{
		NotRunning,
		Running,
	}

	public enum NetConnectionStatus
	{
		InitiatedConnect,	// the remote host took the connection and was sent the hail
		Connected,
		Disconnected,
	}

	public enum NetIncomingMessageType
	{
		StatusChanged,
		ConnectionApproval,
		Data,
	}

	internal enum Frame : byte
	{
		Connect,
		Approve,
		Deny,
	}

	public class NetPeerConfiguration
	{
		public readonly string AppIdentifier;

		public int Port;

		public NetPeerConfiguration( string _strAppIdentifier )
		{
			AppIdentifier = _strAppIdentifier;
		}
	}

	public class NetOutgoingMessage
	{
		internal readonly MemoryStream Stream = new MemoryStream();
		private readonly BinaryWriter mWriter;

		internal NetOutgoingMessage()
		{
			mWriter = new BinaryWriter( Stream );
		}

		public void Write( byte _value )	{ mWriter.Write( _value ); }
		public void Write( ushort _value )	{ mWriter.Write( _value ); }
		public void Write( string _value )	{ mWriter.Write( _value ); }
	}

	public class NetIncomingMessage
	{
		public readonly NetIncomingMessageType MessageType;

		public readonly NetConnection SenderConnection;

		private readonly BinaryReader mReader;

		internal NetIncomingMessage( NetIncomingMessageType _type, NetConnection _connection, byte[] _data )
		{
			MessageType = _type;
			SenderConnection = _connection;
			mReader = new BinaryReader( new MemoryStream( _data ) );
		}

		public byte ReadByte()		{ return mReader.ReadByte(); }
		public ushort ReadUInt16()	{ return mReader.ReadUInt16(); }
		public string ReadString()	{ return mReader.ReadString(); }
	}

	public class NetConnection
	{
		private readonly TcpClient mSocket;
		private readonly BinaryWriter mWriter;
		private readonly BinaryReader mReader;

		public NetIncomingMessage RemoteHailMessage { get; internal set; }

		internal NetConnection( TcpClient _socket )
		{
			mSocket = _socket;
			mWriter = new BinaryWriter( _socket.GetStream() );
			mReader = new BinaryReader( _socket.GetStream() );
		}

		public void Approve( NetOutgoingMessage _localHail )
		{
			Send( Frame.Approve, string.Empty, _localHail );
		}

		public void Deny( string _strReason )
		{
			Send( Frame.Deny, _strReason, null );
			mSocket.Close();
		}

		internal void Send( Frame _frame, string _strText, NetOutgoingMessage _message )
		{
			byte[] data = _message == null ? new byte[ 0 ] : _message.Stream.ToArray();
			lock( mWriter )
			{
				mWriter.Write( (byte)_frame );
				mWriter.Write( _strText );
				mWriter.Write( data.Length );
				mWriter.Write( data );
				mWriter.Flush();
			}
		}

		internal Frame Receive( out string _strText, out byte[] _data )
		{
			Frame frame = (Frame)mReader.ReadByte();
			_strText = mReader.ReadString();
			_data = mReader.ReadBytes( mReader.ReadInt32() );
			return frame;
		}

		internal void Close()
		{
			mSocket.Close();
		}
	}

	public abstract class NetPeer
	{
		public readonly NetPeerConfiguration Configuration;

		public NetPeerStatus Status { get; private set; }

		private readonly BlockingCollection< NetIncomingMessage > mMessages = new BlockingCollection< NetIncomingMessage >();

		protected NetPeer( NetPeerConfiguration _configuration )
		{
			Configuration = _configuration;
		}

		public virtual void Start()
		{
			Status = NetPeerStatus.Running;
		}

		/// <summary>
		/// The reason is ignored here. Lidgren sends it to the connected peers as their disconnect
		/// reason.
		/// </summary>
		public virtual void Shutdown( string _strReason )
		{
			Status = NetPeerStatus.NotRunning;
		}

		public NetOutgoingMessage CreateMessage()
		{
			return new NetOutgoingMessage();
		}

		public NetIncomingMessage ReadMessage()
		{
			return WaitMessage( 0 );
		}

		public NetIncomingMessage WaitMessage( int _iMaxMilliseconds )
		{
			NetIncomingMessage message;
			mMessages.TryTake( out message, _iMaxMilliseconds );
			return message;
		}

		internal void Post( NetIncomingMessageType _type, NetConnection _connection, byte[] _data )
		{
			if( Status == NetPeerStatus.Running ) mMessages.Add( new NetIncomingMessage( _type, _connection, _data ) );
		}

		internal void PostStatus( NetConnection _connection, NetConnectionStatus _status, string _strReason )
		{
			NetOutgoingMessage message = CreateMessage();
			message.Write( (byte)_status );
			message.Write( _strReason );
			Post( NetIncomingMessageType.StatusChanged, _connection, message.Stream.ToArray() );
		}

		protected static void StartThread( ThreadStart _start )
		{
			new Thread( _start ) { IsBackground = true }.Start();
		}
	}

	public class NetClient : NetPeer
	{
		private NetConnection mConnection;

		public NetClient( NetPeerConfiguration _configuration ) : base( _configuration )
		{
		}

		/// <summary>
		/// Returns nothing here, whereas Lidgren's NetClient.Connect returns the new NetConnection.
		/// </summary>
		public void Connect( string _strHost, int _iPort, NetOutgoingMessage _hailMessage )
		{
			StartThread( () =>
			{
				try
				{
					mConnection = new NetConnection( new TcpClient( _strHost, _iPort ) );
				}
				catch( SocketException exception )
				{
					PostStatus( null, NetConnectionStatus.Disconnected, exception.Message );
					return;
				}

				try
				{
					mConnection.Send( Frame.Connect, Configuration.AppIdentifier, _hailMessage );
					PostStatus( mConnection, NetConnectionStatus.InitiatedConnect, string.Empty );
					while( true )
					{
						string strText;
						byte[] data;
						if( mConnection.Receive( out strText, out data ) == Frame.Deny )
						{
							PostStatus( mConnection, NetConnectionStatus.Disconnected, strText );
							return;
						}
						mConnection.RemoteHailMessage = new NetIncomingMessage( NetIncomingMessageType.Data, mConnection, data );
						PostStatus( mConnection, NetConnectionStatus.Connected, string.Empty );
					}
				}
				catch( Exception exception ) when( exception is IOException || exception is ObjectDisposedException )
				{
					PostStatus( mConnection, NetConnectionStatus.Disconnected, "Connection closed" );
				}
			} );
		}

		public override void Shutdown( string _strReason )
		{
			base.Shutdown( _strReason );
			if( mConnection != null ) mConnection.Close();
		}
	}

	public class NetServer : NetPeer
	{
		private TcpListener mListener;

		public NetServer( NetPeerConfiguration _configuration ) : base( _configuration )
		{
		}

		public override void Start()
		{
			base.Start();
			mListener = new TcpListener( IPAddress.Any, Configuration.Port );
			mListener.Start();
			StartThread( () =>
			{
				while( true )
				{
					NetConnection connection = new NetConnection( mListener.AcceptTcpClient() );
					StartThread( () =>
					{
						try
						{
							string strAppIdentifier;
							byte[] hail;
							if( connection.Receive( out strAppIdentifier, out hail ) != Frame.Connect || strAppIdentifier != Configuration.AppIdentifier )
							{
								connection.Deny( "Wrong application identifier" );
								return;
							}
							// Every hail with the right identifier is posted for approval here.
							// Lidgren posts ConnectionApproval messages only when that type is
							// enabled in the configuration, and otherwise approves connections by
							// itself.
							Post( NetIncomingMessageType.ConnectionApproval, connection, hail );
						}
						catch( IOException )
						{
							connection.Close();
						}
					} );
				}
			} );
		}
	}
}
