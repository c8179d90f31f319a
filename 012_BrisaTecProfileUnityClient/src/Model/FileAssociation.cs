/*
 * Maps a file extension to an executable and its command-line options under a Filter.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class FileAssociation
    {
        public virtual Filter Filter { get; set; }

        public virtual string Extension { get; set; }

        public virtual string Executable { get; set; }

        public virtual string CommandLineOptions { get; set; }
    }
}
