/*
 * Chooses a transformer by looking at one sample value.
 */
using System;

namespace Telbemex
{
	internal static class TransformerFactory
	{
		/// <summary>
		/// A value containing "@" is left unchanged even if it is 32 or 64 long. Otherwise length
		/// 32 selects MD5, 64 selects SHA-256, and any other length leaves values unchanged. A null
		/// input throws at Contains.
		/// </summary>
		public static ITransformer Get (string input)
		{
			if (input.Contains ("@"))
				return new EmptyTransformer ();
			if (input.Length == 32)
				return new MD5Transformer ();
			if (input.Length == 64)
				return new SHA256Transformer ();

			return new EmptyTransformer();
		}
	}
}
