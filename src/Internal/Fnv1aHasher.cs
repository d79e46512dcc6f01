namespace ChartDirector.Internal
{
	/*! @class Fnv1aHasher
	 * @brief Computes the FNV-1a hash of a string.
	 */
	internal sealed class Fnv1aHasher
	{
		/*! @fn uint Fnv1aHasher::ComputeHash(string s)
		 * @brief Computes the FNV-1a hash of a string. See http://en.wikipedia.org/wiki/Fowler_Noll_Vo_hash
		 *
		 * @param s The string.
		 *
		 * @return the 32-bit FNV-1a hash, or 0 if the string is null.
		 */
		internal static uint ComputeHash(string s)
		{
			uint h = 0;
			if (s != null)
			{
				// Starts from the 32-bit FNV offset basis, so a null string hashes to 0 but an
				// empty string does not.
				h = 2166136261;
				for (int i = 0; i < s.Length; i++)
					h = unchecked((s[i] ^ h) * 16777619);
			}
			return h;
		}
	}
}
