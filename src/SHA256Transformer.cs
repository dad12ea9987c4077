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
			byte[] hasBytes = sha256.ComputeHash (Encoding.UTF8.GetBytes (input));
			StringBuilder hexHash = new StringBuilder (hasBytes.Length * 2);
			for (int i = 0; i < hasBytes.Length; i++) 
			{
				hexHash.Append (hasBytes [i].ToString ("x2"));
			}
			
			return hexHash.ToString();
		}
		#endregion
	}
}
