/*
 * Proxy configuration paired with a Filter: automatic detection, a script address, a proxy server
 * address and integer port, a local-bypass switch and an exclusion string.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class InternetProxy
    {
        public virtual Filter Filter { get; set; }

        public virtual bool DetectSettings { get; set; }

        public virtual bool UseScript { get; set; }

        public virtual string ScriptAddress { get; set; }

        public virtual bool UseProxyServer { get; set; }

        public virtual string ProxyAddress { get; set; }

        public virtual int ProxyPort { get; set; }

        public virtual bool BypassProxyForLocal { get; set; }

        public virtual string Exclude { get; set; }
    }
}
