/*
 * Holds a validation outcome: a validity flag that callers set themselves, independent of the
 * lists, plus error and warning message lists that start empty so the Add methods never meet null.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    public class SystemValidationResult
    {
        public bool IsValid { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public void AddError(string error) => Errors.Add(error);
        public void AddWarning(string warning) => Warnings.Add(warning);
    }
}
