/*
 * Formats a byte count with two decimals and a unit, B to TB.
 */
namespace USB_Stick_Guard_General
{
    public class Generalus
    {
        #region Functions

        public static string formatBytes(float bytes)
        {
            string[] temp = new string[5] { "B", "KB", "MB", "GB", "TB" };
            int order;
            double number = bytes;

            // Divides while the whole quotient stays positive: 1536 gives 1.5 at order 1, so "1.50
            // KB".
            for (order = 0; (int)(bytes / 1024) > 0; order++, bytes /= 1024)
            {
                number = (double)bytes / 1024;
            }

            return string.Format("{0:0.00} {1}", number, temp[order]);
        }
        #endregion
    }
}
