/*
 * Plain data holder with two settable strings, title and addClass.
 */
namespace BrisaTec.ProfileUnity.Client.Diagnostic.HtmlHelpers
{
    public class FolderChild
    {
        public string title { get; set; }
        public string addClass { get; set; }
    }
}
