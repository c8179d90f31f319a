/*
 * Username and password that Login serializes as the JSON login body.
 */
namespace BrivoTra.FlexDisk
{
    public class FlexDiskCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
