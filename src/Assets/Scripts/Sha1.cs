using System.Security.Cryptography;
using System.Text;

namespace Sha1 {
	/// <summary>
	/// SHA-1 digest of a string (UTF-8) as lower-case hex.
	/// </summary>
	public class Sha1 {
		public static string Sha1Sum(string text) {
			// HashData requires .NET 5 or later.
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) {
				// "x2" writes two lower-case hex digits per byte, so the 20-byte digest gives 40
				// characters.
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
