using System.Net;

namespace UsbStickguard_Update.Net
{
    static class fenroroNET
    {
        /// <summary>
        /// True when a web server answers at the address, whatever its status code.
        /// </summary>
        public static bool isConnected(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
