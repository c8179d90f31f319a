namespace BrisaTec.ProfileUnity.Client.ServiceManager.IoC
{
  public static class EmbeddedDllResolver
  {
    /// <summary>
    /// This needs to be declared so it stays even when an optimized build runs
    /// https://groups.google.com/forum/?fromgroups#!topic/ninject/D6_g1hfaurY
    /// </summary>
    public static void Add()
    {
      // Forwards to the framework resolver and adds no logic of its own.
      Framework.IoC.EmbeddedDllResolver.Add();
    }
  }
}
