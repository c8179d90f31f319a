namespace ZenroRio.DiskShadow
{
    public enum DiskShadowKinds
    {
        S3,
        AzureBlob,
        GoogleCloud,
        Cifs,
        Composite
    }
}
