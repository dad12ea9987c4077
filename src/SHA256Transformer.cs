/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as 64 lowercase hex
 * characters.
 */
using System.Text;
using System.Security.Cryptography;

namespace Telbemex
{
	internal class SHA256Transformer:ITransformer
	{
		readonly SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();

		public SHA256Transformer ()
		{
		}

		#region ITransformer implementation
		public string Transform (string input)
		{
			byte[] hashBytes = sha256.ComputeHash (Encoding.UTF8.GetBytes (input));
			StringBuilder hexHash = new StringBuilder (hashBytes.Length * 2);
			for (int i = 0; i < hashBytes.Length; i++) 
			{
				// Two hex digits per byte make 32 bytes into 64 characters, the length
				// TransformerFactory maps to this transformer.
				hexHash.Append (hashBytes [i].ToString ("x2"));
			}
			
			return hexHash.ToString();
		}
		#endregion
	}
}
