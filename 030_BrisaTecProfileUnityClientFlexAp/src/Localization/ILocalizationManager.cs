/*
 * Culture switching: either follow the current culture or select one by name.
 */
namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray.Localization
{
    internal interface ILocalizationManager
    {
        void SetToCurrentCulture();
        void SelectCulture(string culture);
    }
}
