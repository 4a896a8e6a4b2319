/*
 * Builds one descriptive client header string per process and keeps it for later calls. A random
 * numeric key is built, split into number tokens and added to the public crypto key's character
 * codes. That result is reversed and appended with product, version, OS, user and domain details.
 */
using System;
using System.Windows.Forms;

namespace UsbStickguard_Update.Net
{
    static class userAgent
    {
        private static string _tHeader = ""; //cached header!


        static string getRndkey()
        {
            Random r = new Random();
            // The random bound mixes time parts, e.g. 500 ms at second 30, minute 4 gives
            // Next(15004); the current millisecond is then appended as more digits.
            string _str = r.Next((DateTime.Now.Millisecond * DateTime.Now.Second + DateTime.Now.Minute)) + "";
            string _res = "";
            _str += DateTime.Now.Millisecond;
            foreach (char c in _str)
            {
                // Each digit becomes "digit.number", e.g. '7' (code 55) gives "7." plus 55 XOR
                // Next(56). The pairs run together, so later tokens join a number with the next
                // digit.
                _res += c + "." + (c ^ r.Next(c + 1));
            }
            return _res;
          
        }
        public static string getHeader()
        {
            // After the first call, the same text is returned even if the environment changes.
            if (_tHeader.Length > 0) return _tHeader;
            int _ip = Environment.Is64BitOperatingSystem ? 2 : 1;
            string _key = getRndkey();
            var _key2 = _key.Split('.');
            string _ak = CryptoService.publicCryptokey.Value();
            string _ak2 = "";
            int ri = 0;
            foreach (var akc in _ak)
            {
                // Example on 64-bit: key char 'A' (65) at ri 0 with first token 7 gives (65^0)+2+7
                // = 74. Key tokens are reused in turn when the crypto key is longer.
                _ak2 += (_ak2.Length > 0 ? "." : "") + ((akc ^ ri) + _ip + int.Parse(_key2[ri % _key2.Length]));
                ri++;
            }
            var _ak3 = _ak2.ToCharArray();
            // Reversing the whole dotted string also reverses digits inside each number, so
            // "74.102" becomes "201.47".
            Array.Reverse(_ak3);
            _ak2 = new string(_ak3);
            string _finalResult=Application.ProductName + " " + Application.ProductVersion + " Client"
           + "\n  [Install Version :" + new Version().currentVersion + "]"
                        + "  [OS : " + Environment.OSVersion + "]"
                        + " [Version : " + Environment.Version + "]"
                        + "  [User : " + Environment.UserName + "]"
                        + " [Domain : " + Environment.UserDomainName + "]"
           + "  [OS Bit : " + (Environment.Is64BitOperatingSystem ? "x64]" : "x32]")
            + " [UIK:" + _key + "] [CBit32 : " + !Environment.Is64BitProcess + "] [UUID:" + _ak2 + "]";

            _tHeader = _finalResult;
            

            return _finalResult;
        }

    }
}
