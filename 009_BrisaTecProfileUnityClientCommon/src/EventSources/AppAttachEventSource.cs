/*
 * Publishes app-attach package registration results and app start and exit as self-describing
 * events through one shared static instance, Log. Each event method packs its arguments into an
 * anonymous object and passes it to Write, using "Error" for failures and "Checkpoint" otherwise.
 * Each payload also carries its own EventName field.
 */
using System.Diagnostics.Tracing;

namespace BrisaTec.ProfileUnity.Client.Common.EventSources
{
    [EventSource(Name = "Renvetor-FlexApp-AppAttachIntegration")]
    public sealed class AppAttachEventSource : EventSource
    {
        //https://msdn.microsoft.com/en-us/library/system.diagnostics.tracing.eventsource(v=vs.110).aspx
        public static AppAttachEventSource Log = new AppAttachEventSource();

        /// <summary>
        /// The event IDs 1 to 4 are fixed by these attributes, so renumbering one changes how
        /// listeners identify the event.
        /// </summary>
        [Event(1)]
        public void RegistrationFailure(int SessionID, string Source, string PackageName, string ErrorMessage, int ErrorCode, bool IsInternalErrorCode)
        {
            Write("Error", new { SessionID, EventName = "RegistrationFailure", Source, PackageName, ErrorMessage, ErrorCode, IsInternalErrorCode });
        }

        [Event(2)]
        public void RegistrationSuccess(int SessionID, string Source, string PackageName)
        {
            Write("Checkpoint", new { SessionID, EventName = "RegistrationSuccess", Source, PackageName });
        }

        [Event(3)]
        public void AppInvocation(int SessionID, string Source, string AppName)
        {
            Write("Checkpoint", new { SessionID, EventName = "AppInvocation", Source, AppName });
        }

        [Event(4)]
        public void AppExit(int SessionID, string Source, string AppName)
        {
            Write("Checkpoint", new { SessionID, EventName = "AppExit", Source, AppName });
        }
        /// <summary>
        /// Returns the GUID that EventSource derives for this source type, as text, so the same
        /// session can be enabled by listeners outside the process.
        /// </summary>
        public string GetGuid()
        {
            return GetGuid(Log.GetType()).ToString();
        }
        /// <summary>
        /// Returns the name given in the EventSource attribute on this class.
        /// </summary>
        public string GetName()
        {
            return GetName(Log.GetType()).ToString();
        }
    }
}
