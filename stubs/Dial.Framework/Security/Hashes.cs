// Stand-in for the maker's Dial.Security.Cryptography library: MD5 and SHA-256
// hashes of text (UTF-8) or bytes, returned as lower-case hexadecimal text.
using System.Security.Cryptography;
using System.Text;

namespace Dial.Security.Cryptography
{
    internal static class HexText
    {
        public static string From(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    public static class MD5Hash
    {
        public static string ComputeHash(string text)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string ComputeHash(byte[] data)
        {
            using (var md5 = MD5.Create())
                return HexText.From(md5.ComputeHash(data ?? new byte[0]));
        }
    }

    public static class SHA256Hash
    {
        public static string ComputeHash(string text)
        {
            using (var sha = SHA256.Create())
                return HexText.From(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
