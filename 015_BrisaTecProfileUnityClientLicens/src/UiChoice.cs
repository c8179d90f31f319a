/*
 * Numbering starts at one: All is 1, NoUI 2, NoBad 3 and NoGood 4.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }
}
