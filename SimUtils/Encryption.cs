using System.Security.Cryptography;
using System.Text;

namespace SimUtils
{
    public static class Encryption
    {
        /// <summary>
        /// SHA-1 of the UTF-8 bytes of text, as 40 upper-case hex digits.
        /// </summary>
        public static string SHA1Encypt(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
