/*
 * Numbering starts at one: File is 1, Catalog 2, Blob 3, Signer 4 and Cert 5.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
}
