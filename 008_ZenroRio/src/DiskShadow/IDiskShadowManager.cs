using System.Collections.Generic;

namespace ZenroRio.DiskShadow
{
    public interface IDiskShadowManager
    {
        List<IDiskShadow> List();
    }
}
