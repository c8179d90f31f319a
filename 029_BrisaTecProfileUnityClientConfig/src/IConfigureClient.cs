namespace BrisaTec.ProfileUnity.Client.Configure
{
    internal interface IConfigureClient
    {
        bool Run();
    }
}
