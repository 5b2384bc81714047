/*
 * Shows the player's ID and redeems gift links stored in PlayerPrefs under "url". The text after
 * the scheme prefix is Base64-decoded, AES-CBC decrypted and parsed as a JSON object. Item counts
 * from it are added to the inventory only when its userid matches and its uniqueGift key has not
 * been recorded before.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class DevGiftManager : MonoBehaviour
{
	public FontRenderer userIDText;

	public string ID
	{
		get { return Inventory.Instance.UserID; }
	}

	/// <summary>
	/// Turns each pair of hex digits into one byte, so "0aff" becomes {0x0A, 0xFF}; the input must
	/// have an even length.
	/// </summary>
	public static byte[] StringToByteArray( string hex )
	{
		int NumberChars = hex.Length;
		byte[] bytes = new byte[NumberChars / 2];
		for( int i = 0; i < NumberChars; i += 2 )
			bytes[i / 2] = Convert.ToByte( hex.Substring( i, 2 ), 16 );
		return bytes;
	}

	public void Update()
	{
		if( userIDText != null && userIDText.gameObject.activeInHierarchy )
		{
			userIDText.SetActualText( ID );
		}

		if( PlayerPrefs.HasKey( "url" ) )
		{
			var payload = PlayerPrefs.GetString( "url" );

			// The key is removed before any decoding, so each link is handled once even if a later
			// step fails.
			PlayerPrefs.DeleteKey( "url" );

			if( payload.StartsWith( "steppypants://" ) )
			{
				payload = payload.Substring( "steppypants://".Length );

				byte[] incomingBytes = Convert.FromBase64String(payload);
				byte[] outgoingBytes = new byte[incomingBytes.Length];
				string outText = string.Empty;

				byte[] key = StringToByteArray("YOUR_AES_KEY_HEX");
				byte[] iv = StringToByteArray("YOUR_AES_IV_HEX");

				using( var aes = new RijndaelManaged())
				{
					aes.Mode = CipherMode.CBC;
					aes.Padding = PaddingMode.PKCS7;
					using (var decryptor = aes.CreateDecryptor(key, iv))
					{
						using (var memoryStream = new MemoryStream(incomingBytes))
						{
							using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
							{
								// A single Read into a buffer the size of the ciphertext; the
								// decrypted text is never longer than that, since padding only
								// removes bytes.
								var bytesRead = cryptoStream.Read(outgoingBytes, 0, outgoingBytes.Length);
								outText = System.Text.Encoding.UTF8.GetString(outgoingBytes, 0, bytesRead);
							}
						}
					}
				}

				var users = MiniJSONV.Json.Deserialize(outText) as Dictionary<string, object>;
				if( users == null )
				{
					PlayerPrefs.DeleteKey( "url" );
					return;
				}

				string debugText = string.Empty;
				Dictionary<string, int> giftsToGive = new Dictionary<string, int>();

				bool userMatches = false;
				bool alreadyClaimed = true;
				foreach( var kvp in users )
				{
					var k = kvp.Key;
					var v = kvp.Value;

					if( k == "userid" )
					{
						if( v.ToString() != ID )
						{
							debugText += "ID/No match ";
						}
						else
						{
							debugText += "ID/Match ";
							userMatches = true;
						}
					}
					else if( k == "uniqueGift" )
					{
						string uniqueGiftKey = v.ToString();
						if( PlayerPrefs.HasKey( uniqueGiftKey ) )
						{
							debugText += "Claimed/Yes ";
						}
						else
						{
							debugText += "Claimed/No ";
							// The claim is recorded as soon as it is seen, whether or not the
							// userid matches.
							PlayerPrefs.SetInt( uniqueGiftKey, 1 );
							alreadyClaimed = false;
						}
					}
					else
					{
						// Every key other than userid and uniqueGift is taken as an inventory item
						// name, and its value must parse as an int.
						int amount = int.Parse( v.ToString() );
						debugText += "Giving "+ amount + "x " + k + ";";
						giftsToGive.Add( k, amount );
					}
				}

				// alreadyClaimed starts true, so a payload without a uniqueGift key never grants
				// anything.
				if( userMatches && !alreadyClaimed )
				{
					foreach( var item in giftsToGive )
					{
						Inventory.Instance.GetItem( item.Key ).Value += item.Value;
					}
				}
			}
		}
	}
}
