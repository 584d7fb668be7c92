using System.Text;

namespace DorteTia.Mobile.Crypto
{
    public class SHA1
    {
        /// <summary>
        /// The SHA-1 of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public string CalculateHash(string text)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
