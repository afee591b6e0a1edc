// Stand-in for the master server, a sign-in service that is not rebuilt: approves the accounts named on its command line
// as Basic (unpaid) and hands them the latest versions named there; refuses other logins, and clients of another protocol.
// Usage: MasterServer.exe CLIENT_VERSION SERVER_VERSION RUNTIME_VERSION [NAME:PASSWORD ...] [--protocol=N]
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using CraftStudioMasterCommon;

namespace MasterServer
{
	internal static class Program
	{
		private static void Main( string[] _args )
		{
			ushort usProtocolVersion = Network.ProtocolVersion;
			Dictionary< string, string > passwordsByName = new Dictionary< string, string >();
			foreach( string strArg in _args.Skip( 3 ) )
			{
				if( strArg.StartsWith( "--protocol=" ) ) usProtocolVersion = ushort.Parse( strArg.Substring( "--protocol=".Length ) );
				else passwordsByName[ strArg.Split( ':' )[ 0 ] ] = strArg.Substring( strArg.IndexOf( ':' ) + 1 );
			}

			NetServer server = new NetServer( new NetPeerConfiguration( Network.MasterAppIdentifier ) { Port = Network.MasterPort } );
			server.Start();
			Console.WriteLine( "Master server stand-in listening on port {0}", Network.MasterPort );

			while( true )
			{
				NetIncomingMessage message = server.WaitMessage( 1000 );
				if( message == null || message.MessageType != NetIncomingMessageType.ConnectionApproval ) continue;

				ushort usClientProtocolVersion = message.ReadUInt16();
				string strUsername = message.ReadString();
				string strPassword;
				if( usClientProtocolVersion != usProtocolVersion )
				{
					message.SenderConnection.Deny( "ProtocolVersionMismatch" );
				}
				else if( !passwordsByName.TryGetValue( strUsername, out strPassword ) || strPassword != message.ReadString() )
				{
					message.SenderConnection.Deny( "Wrong username or password" );
				}
				else
				{
					NetOutgoingMessage answer = server.CreateMessage();
					answer.Write( (byte)UserAccountType.Basic );
					for( int i = 0; i < 3; i++ ) answer.Write( _args[ i ] );
					message.SenderConnection.Approve( answer );
				}
			}
		}
	}
}
