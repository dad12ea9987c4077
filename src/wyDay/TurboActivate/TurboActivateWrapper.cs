using System;

namespace wyDay.TurboActivate
{
	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class PkeyRevokedException : TurboActivateException {
		/// <summary>
		/// The product key is revoked.
		/// </summary>
		public PkeyRevokedException() : base("The product key has been revoked.") {}
	}

	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class InvalidProductKeyException : TurboActivateException {
		/// <summary>
		/// The product key is invalid.
		/// </summary>
		public InvalidProductKeyException() : base("The product key is invalid.") {}
	}

	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class InternetException : TurboActivateException {
		/// <summary>
		/// The connection to the server failed.
		/// </summary>
		public InternetException() : base("Connection to the server failed.") {}
	}
	
	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class TrialExtUsedException : TurboActivateException {
		/// <summary>
		/// The trial extension has been used
		/// </summary>
		public TrialExtUsedException() : base("The trial extension has already been used.") {}
	}

	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class TrialExtExpiredException : TurboActivateException {
		/// <summary>
		/// The trial extension is expired
		/// </summary>
		public TrialExtExpiredException() : base("The trial extension has expired.") {}
	}

	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class TurboFloatKeyException : TurboActivateException {
		/// <summary>
		/// The key is for TurboFloat
		/// </summary>
		public TurboFloatKeyException() : base("The product key used is for TurboFloat, not TurboActivate.") {}
	}

	/// <summary>
	/// The TurboActivate exception thrown on error.
	/// </summary>
	public class TurboActivateException : Exception {
		/// <summary>
		/// Default constructor of the exception.
		/// </summary>
		public TurboActivateException(string message) : base(message) {}
	}

	/// <summary>
	/// Result of calling TurboActivate.IsGenuine()
	/// </summary>
	public enum IsGenuineResult { 
			/// <summary>The product key is genuinely activated.</summary>
			Genuine = 0,
			/// <summary>The product key is genuinely activated, but the system features have changed.</summary>
			GenuineFeaturesChanged = 1,
			/// <summary>The product key is not genuine.</summary>
			NotGenuine = 2,
			/// <summary>The product is running in a virtual machine.</summary>
			NotGenuineInVM = 3,
			/// <summary>The genuineness could not be checked because of an internet error.</summary>
			InternetError = 4
		}
}
