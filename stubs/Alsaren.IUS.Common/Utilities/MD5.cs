// Stand-in for the Alsaren.IUS.Common MD5 helper: the MD5 hash of a string as upper-case hex.
using System.Text;

namespace Alsaren.IUS.Common.Utilities
{
    public static class MD5
    {
        /// <summary>
        /// MD5 of the text encoded with the given encoding, as 32 upper-case hex digits.
        /// </summary>
        public static string GetHashString(string text, Encoding encoding)
        {
            var hash = System.Security.Cryptography.MD5.HashData(encoding.GetBytes(text ?? string.Empty));
            return System.Convert.ToHexString(hash);
        }
    }
}
