/*
 * Exposes the machine's local current time through the IDateTimeNowProvider interface.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    internal class DateTimeNowProvider : IDateTimeNowProvider
    {
        public System.DateTime Now { get { return System.DateTime.Now; } }
    }
}
