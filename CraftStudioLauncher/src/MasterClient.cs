/*
 * Runs one login attempt against the master server. Connect starts a NetClient and sends the
 * protocol version, username and password as its hail. Pump turns the status messages that arrive
 * into ConnectedHandler or DisconnectedHandler calls, and Reset shuts the client down before
 * another try. mbMasterReached is set by Pump and cleared by Reset, and it tells an unreachable
 * host apart from a refusal.
 */
using System;
using Lidgren.Network;
using CraftStudioMasterCommon;

namespace CraftStudioLauncher
{
	// Logs in at the master server: the login travels with the connection request, the master's answer with its approval or denial
	internal class MasterClient
	{
		public enum DisconnectReason
		{
			Unknown,
			CouldNotConnect,
			ProtocolVersionMismatch,
		}

		public Action<UserAccountType, string, string, string> ConnectedHandler;
		public Action<DisconnectReason, string> DisconnectedHandler;
		private NetClient mClient;
		private bool mbMasterReached;

		public NetPeerStatus Status
		{
			get { return mClient == null ? NetPeerStatus.NotRunning : mClient.Status; }
		}

		public void Connect(string _strUsername, string _strPassword, string _strHost, int _iPort)
		{
			mClient = new NetClient(new NetPeerConfiguration(Network.MasterAppIdentifier));
			mClient.Start();
			NetOutgoingMessage _hail = mClient.CreateMessage();
			_hail.Write(Network.ProtocolVersion);
			_hail.Write(_strUsername);
			_hail.Write(_strPassword);
			// Connect returns at once; the outcome arrives later as messages that Pump reads.
			mClient.Connect(_strHost, _iPort, _hail);
		}

		// Handles what has arrived, calling the handlers on the caller's thread
		public void Pump()
		{
			NetIncomingMessage _message;
			while (mClient != null && (_message = mClient.ReadMessage()) != null)
			{
				// Each message is read as a status change: a status byte, then a reason string.
				var _status = (NetConnectionStatus)_message.ReadByte();
				string _strReason = _message.ReadString();
				switch (_status)
				{
					case NetConnectionStatus.InitiatedConnect:
						mbMasterReached = true;
						break;
					case NetConnectionStatus.Connected:
						NetIncomingMessage _answer = _message.SenderConnection.RemoteHailMessage;
						ConnectedHandler((UserAccountType)_answer.ReadByte(), _answer.ReadString(), _answer.ReadString(), _answer.ReadString());
						break;
					case NetConnectionStatus.Disconnected:
						// A denial with reason "ProtocolVersionMismatch" after InitiatedConnect
						// gives ProtocolVersionMismatch. A Disconnected before InitiatedConnect
						// gives CouldNotConnect, whatever its text. Any other reason gives
						// Unknown.
						DisconnectReason _reason = !mbMasterReached ? DisconnectReason.CouldNotConnect
							: _strReason == DisconnectReason.ProtocolVersionMismatch.ToString() ? DisconnectReason.ProtocolVersionMismatch
							: DisconnectReason.Unknown;
						DisconnectedHandler(_reason, _strReason);
						break;
				}
			}
		}

		public void Reset()
		{
			if (mClient != null)
			{
				mClient.Shutdown(string.Empty);
				mClient = null;
			}
			// Cleared so that the next attempt starts out assuming the master was not reached.
			mbMasterReached = false;
		}
	}
}
