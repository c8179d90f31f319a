/*
 * Holds the values for a program's Uninstall registry entry; EstimateSize -1 means compute from
 * Destination.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
	internal class WinAddRemoveProgramsData
	{
		public string Comments;
		public string Destination;
		public string DisplayIcon;
		public string DisplayName;
		public string DisplayVersion;
		public int EstimateSize = -1;
		public string Key;
		public int NoModify = 1;
		public int NoRepair = 1;
		public string Publisher;
		public string UninstallString;
	}
}
