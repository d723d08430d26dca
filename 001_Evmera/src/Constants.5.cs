using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class General
		{
			/// <summary>
			/// Reported version. API_VERSION is kept separately from it.
			/// </summary>
			public const string VERSION = "v0.3.0b1";
			public const string API_VERSION = "0.3";
			public const string COPYRIGHT = "Copyright © 2017 Evmera AB. All Rights Reserved.";
		}
	}
}
