/*
 * Maps the numeric result codes stored by LineDisplay to short names for display. Zero means
 * success and each failure has its own negative value. ErrorMessage turns any code outside these
 * five into ERR_UNKNOWN.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace DALTEREL
{
    internal static class ERR
    {
        public const long JALREFEN_SUCCESS = 0L;
        public const long JALREFEN_ERR_PORT_NOT_OPEN = -1L;
        public const long JALREFEN_ERR_PORT_OPEN_FAILED = -2L;
        public const long JALREFEN_ERR_TIMEOUT = -3L;
        public const long JALREFEN_ERR_NAK = -4L;

        /// <summary>
        /// A switch over the constants above. For example, -3 yields ERR_TIMEOUT, and any code
        /// outside the five, such as 7, yields ERR_UNKNOWN.
        /// </summary>
        public static string ErrorMessage(long i_lErrCode)
        {
            string result;
            switch (i_lErrCode)
            {
                case JALREFEN_SUCCESS:
                    result = "SUCCESS";
                    break;
                case JALREFEN_ERR_PORT_NOT_OPEN:
                    result = "ERR_PORT_NOT_OPEN";
                    break;
                case JALREFEN_ERR_PORT_OPEN_FAILED:
                    result = "ERR_PORT_OPEN_FAILED";
                    break;
                case JALREFEN_ERR_TIMEOUT:
                    result = "ERR_TIMEOUT";
                    break;
                case JALREFEN_ERR_NAK:
                    result = "ERR_NAK";
                    break;
                default:
                    result = "ERR_UNKNOWN";
                    break;
            }

            return result;
        }
    }
}
