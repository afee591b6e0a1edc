/*
 * Describes a signed-in user by Id, name, account type and roster. It can also fetch a user's
 * picture over HTTP without blocking. GetPicture starts the request and returns at once; the
 * callback later receives either the image bytes or null.
 */
using System;
using System.IO;
using System.Net;

namespace CraftStudioMasterCommon
{
	public class UserAccount
	{
		public long UserId = 0;

		public string Username;

		public string EmailAddress;

		public UserAccountType AccountType = UserAccountType.None;

		public readonly Roster Roster = new Roster();

		public UserAccount( long iUserId, string _strUsername, UserAccountType _accountType )
		{
			UserId = iUserId;
			Username = _strUsername;
			AccountType = _accountType;
		}

		public static void GetPicture( string _strUsername, Action< byte[] > _callback )
		{
			string strPictureUrl = "http://store.game-master.example/users/" + _strUsername + "/Picture.png";

			HttpWebRequest pictureRequest = (HttpWebRequest)WebRequest.Create( strPictureUrl );

			// The callback runs on whichever thread completes the request, not on the caller's
			// thread.
			pictureRequest.BeginGetResponse( delegate( IAsyncResult _result )
				{
					byte[] pictureData = null;
					try
					{
						using( WebResponse pictureResponse = pictureRequest.EndGetResponse( _result ) )	// frees the connection for the next picture
						{
							MemoryStream responseStream = new MemoryStream();
							pictureResponse.GetResponseStream().CopyTo( responseStream );	// its length may be unknown (-1)
							pictureData = responseStream.ToArray();
						}

						_callback( pictureData );
					}
					catch
					{
						// Any exception is caught here. The callback gets null only when reading
						// failed before any data was collected.
						if( pictureData == null )	_callback( null );	// not again where the callback itself threw
					}
			}, null );
		}
	}
}
