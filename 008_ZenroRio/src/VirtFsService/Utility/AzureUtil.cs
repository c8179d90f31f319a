using System.Text.RegularExpressions;

namespace VirtFsService.Common.Utility
{
    public static class AzureUtil
    {
        /// <summary>Hides the signature of a SAS URL so it can be logged.</summary>
        public static string MaskSignature(string url)
        {
            return Regex.Replace(url, "(?i)(sig=)[^&]*", "$1*****");
        }
    }
}
