using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Types
{
    /// <summary>
    /// Marks a model property that is left out when two configurations are compared.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcludeFromComparisonAttribute : Attribute
    {
    }
}
