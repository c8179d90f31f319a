/*
 * Holds constant user-facing error texts. Because they are const, their values are compiled into
 * every assembly that references them.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public static class ErrorMessages
    {
        public const string CONNECTIION_STRING_INVALID = "No ProfileUnity License Server defined, Please contact your system administrator.";
        public const string LICENSE_PROCESSING_ERROR = "Unable to process license request, insufficient information available. Please contact your system administrator.";
    }
}
