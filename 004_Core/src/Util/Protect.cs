using System.Text;

namespace SelreVel.Core.Util
{
	/// <summary>
	/// Mangles a password for the login message, so that it never travels as typed:
	/// 12 bytes (the password padded with zeros, or cut), each byte mixed with a key byte
	/// and the byte before it, given as hex text.
	/// </summary>
	public class Protect
	{
		public const int PASSWORD_LEN = 12;
		private static readonly byte [] KEY = { 0x5A, 0xC3, 0x17, 0x8E, 0x61, 0xF4, 0x2B, 0x9D, 0x46, 0xB8, 0x0F, 0xE2 };

		public string mangle_pw (string password)
		{
			var pw = new byte [PASSWORD_LEN];
			byte [] typed = Encoding.Latin1.GetBytes (password ?? "");
			System.Array.Copy (typed, pw, System.Math.Min (typed.Length, PASSWORD_LEN));
			var sb = new StringBuilder ();
			byte prev = 0;
			for (int i = 0; i < PASSWORD_LEN; i++) {
				prev = (byte) ((pw [i] ^ KEY [i]) + prev);
				sb.Append (prev.ToString ("X2"));
			}
			return sb.ToString ();
		}
	}
}
