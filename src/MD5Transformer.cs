/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters.
 */
using System.Text;
using System.Security.Cryptography;

namespace Telbemex
{
	class MD5Transformer:ITransformer
	{
		readonly MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider ();

		public MD5Transformer ()
		{
		}

		#region ITransformer implementation
		public string Transform (string input)
		{
			byte[] hashBytes = md5Service.ComputeHash (Encoding.UTF8.GetBytes (input));
			StringBuilder hexHash = new StringBuilder (hashBytes.Length * 2);
			for (int i = 0; i < hashBytes.Length; i++) 
			{
				// "x2" pads each byte to two digits, so 0x0A becomes "0a" and the length stays
				// fixed.
				hexHash.Append (hashBytes [i].ToString ("x2"));
			}

			return hexHash.ToString();
		}
		#endregion
	}
}
