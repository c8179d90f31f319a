namespace VirtFsService.Common.Caching
{
    /// <summary>One block of file data held in the memory cache.</summary>
    public class Block
    {
        public byte[] Data { get; set; }
    }
}
