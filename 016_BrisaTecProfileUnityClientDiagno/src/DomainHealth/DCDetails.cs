/*
 * Holds the results for each domain controller: a name plus a list of file entries, each with its
 * version, signature and size as text, and flags for whether a version or hash difference was
 * found.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    class DCDetails
    {
        public string Name { get; set; }

        public List<DCFileDetails> Files { get; set; }

        public DCDetails()
        {
            // Starting with an empty list lets callers add file entries without checking for null.
            Files = new List<DCFileDetails>();
        }
    }

    class DCFileDetails
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Signature { get; set; }
        public string Size { get; set; }
        public bool FoundVersionDifference { get; set; }
        public bool FoundHashDifference { get; set; }
    }
}
