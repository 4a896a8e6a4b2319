using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Scanner
{
    class Scanner
    {
        /// <summary>
        /// The lower-case hex MD5 of the file's bytes; "" when it cannot be read.
        /// </summary>
        public string getfileSig(string path)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                using (MD5 md5 = MD5.Create())
                using (FileStream fs = File.OpenRead(path))
                    foreach (byte b in md5.ComputeHash(fs))
                        sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
            catch
            {
                return "";
            }
        }
    }
}
