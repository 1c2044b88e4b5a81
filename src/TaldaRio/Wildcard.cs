using System.Text.RegularExpressions;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Wildcard class to parse wildcard strings and test against it
	/// </summary>
	public class Wildcard : Regex
	{
		/// <summary>
		/// Constructor which converts the wildcard pattern into a regular expression
		/// </summary>
		/// <param name="pattern">pattern</param>
		public Wildcard(string pattern) : base (pattern.WildcardToRegex())
		{
		}

		/// <summary>
		/// Both constructors convert the wildcard to a regex first, so the pattern is never used as
		/// a raw regex.
		/// </summary>
		public Wildcard(string pattern, RegexOptions options) : base(pattern.WildcardToRegex(), options)
		{
		}
	}
}
