using System;

namespace TaldaRio
{
	/// <summary>
	/// Thrown by an ad provider that cannot be set up (e.g. its ids are missing from the global
	/// properties); AdController then leaves it out.
	/// </summary>
	public class AdProviderInitException : Exception
	{
		public AdProviderInitException(string message)
			: base(message)
		{
		}
	}
}
