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

			pictureRequest.BeginGetResponse( delegate( IAsyncResult _result )
				{
					try
					{
						WebResponse pictureResponse = pictureRequest.EndGetResponse( _result );

						byte[] pictureData = new byte[ pictureResponse.ContentLength ];
						int iReadSize = 0;
						int i;
						while( ( i = pictureResponse.GetResponseStream().Read( pictureData, iReadSize, pictureData.Length - iReadSize ) ) > 0 )
						{
							iReadSize += i;
						}
						pictureResponse.Close();	// frees the connection for the next picture

						using( MemoryStream pictureStream = new MemoryStream( pictureData ) )
						{
							_callback( pictureData );
						}
					}
					catch
					{
						_callback( null );
					}
			}, null );
		}
	}
}
