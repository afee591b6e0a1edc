/*
 * Holds a user's login and account type, and saves them to a local binary file. The user name and
 * password are stored Base64-encoded, and the account type is guarded by a salted SHA-1 checksum.
 * WriteToFile hashes the name, password, account type byte and salt. ReadFromFile recomputes that
 * hash for each enum value to learn which type was stored. ComputeAuthenticationKey is separate:
 * it derives an MD5 hex key from a server salt, the user name and the account type.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace CraftStudioMasterCommon
{
	public class Authentication
	{
		public string Username = string.Empty;

		public string Password = string.Empty;

		public UserAccountType AccountType = UserAccountType.None;

		public bool IsPremium
		{
			get	{	return IsAccountTypePremium( AccountType );	}
		}

		/// <summary>
		/// Only None and Basic count as non-premium. Every other value is premium, including
		/// PremiumFreeWeekEnd and any unnamed byte.
		/// </summary>
		public static bool IsAccountTypePremium( UserAccountType _accountType )
		{
			switch( _accountType )
			{
				case UserAccountType.None:
				case UserAccountType.Basic:
					return false;
					
				default:
					return true;
			}
		}

		public bool RememberMe = false;

		public void ReadFromFile( string _strAuthfilepath )
		{
			using( FileStream fileStream = File.OpenRead( _strAuthfilepath ) )
			{
				BinaryReader fileReader = new BinaryReader( fileStream );

				// The file holds two length-prefixed Base64 strings, then optionally a 20-byte
				// checksum and a RememberMe flag. Files that end after the password are accepted.
				Username = Encoding.UTF8.GetString( Convert.FromBase64String( fileReader.ReadString() ) );
				Password = Encoding.UTF8.GetString( Convert.FromBase64String( fileReader.ReadString() ) );

				// Without a checksum, AccountType and RememberMe keep whatever values they already
				// had.
				if( fileStream.Position < fileStream.Length )
				{
					byte[] checksum = new byte[ 20 ];
					fileStream.Read( checksum, 0, 20 );

					// The type itself is not stored, so each enum value is hashed in turn until
					// one matches the checksum. If none matches, AccountType stays unchanged.
					foreach( byte accountTypeValue in Enum.GetValues( typeof( UserAccountType ) ) )
					{
						byte[] computedChecksum;
						using( MemoryStream hashInput = new MemoryStream( 128 ) )
						{
							using( BinaryWriter hashInputWriter = new BinaryWriter( hashInput ) )
							{
								hashInputWriter.Write( Username );
								hashInputWriter.Write( Password );
								hashInputWriter.Write( accountTypeValue );
								hashInputWriter.Write( strUserAccountTypeSalt );

								hashInput.Position = 0;

								SHA1 cryptoProvider = SHA1.Create();
								computedChecksum = cryptoProvider.ComputeHash( hashInput );
							}
						}

						if( checksum.SequenceEqual( computedChecksum ) )
						{
							AccountType = (UserAccountType)accountTypeValue;
							break;
						}
					}
					
					// A checksum with no trailing flag after it sets RememberMe to true.
					if( fileReader.BaseStream.Position < fileReader.BaseStream.Length )
					{
						RememberMe = fileReader.ReadBoolean();
					}
					else
					{
						RememberMe = true;
					}
				}
			}
		}
		private const string strUserAccountTypeSalt = @"USER_ACCOUNT_TYPE_SALT_PLACEHOLDER";

		public void WriteToFile( string _strAuthfilepath )
		{
			using( FileStream fileStream = File.OpenWrite( _strAuthfilepath ) )
			{
				BinaryWriter fileWriter = new BinaryWriter( fileStream );

				fileWriter.Write( Convert.ToBase64String( Encoding.UTF8.GetBytes( Username ) ) );
				fileWriter.Write( Convert.ToBase64String( Encoding.UTF8.GetBytes( Password ) ) );

				byte[] checksum;
				using( MemoryStream hashInput = new MemoryStream( 128 ) )
				{
					using( BinaryWriter hashInputWriter = new BinaryWriter( hashInput ) )
					{
						hashInputWriter.Write( Username );
						hashInputWriter.Write( Password );

						// Because of this substitution, a file saved with PremiumFreeWeekEnd reads
						// back as Basic.
						UserAccountType accountType = AccountType;
						if( accountType == UserAccountType.PremiumFreeWeekEnd )	accountType = UserAccountType.Basic;	// trial accounts will be forced to basic used account
						hashInputWriter.Write( (byte)accountType );

						hashInputWriter.Write( strUserAccountTypeSalt );

						hashInput.Position = 0;

						SHA1 cryptoProvider = SHA1.Create();
						checksum = cryptoProvider.ComputeHash( hashInput );
					}
				}
				fileWriter.Write( checksum );
				fileWriter.Write( RememberMe );
			}
		}

		/// <summary>
		/// Example: salt "s", user "bob" and Premium give the input "sbob2", because the type byte
		/// is appended as decimal text. The MD5 digest then becomes 32 lowercase hex characters.
		/// </summary>
		public static string ComputeAuthenticationKey( string _strUsername, UserAccountType _accountType, string _strServerSalt )
		{
			string strInputValue = _strServerSalt + _strUsername + (byte)_accountType;

			MD5 cryptoProvider = MD5.Create();
			byte[] checksum = cryptoProvider.ComputeHash( Encoding.UTF8.GetBytes( strInputValue ) );

			StringBuilder sb = new StringBuilder( checksum.Length );
			foreach( byte b in checksum )
			{
				sb.Append( b.ToString( "x2" ) );
			}
			return sb.ToString();
		}
	}
}
