namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	/// <summary>
	/// WaitForClientExeToFinish reports whether the client executable finished.
	/// </summary>
	interface IClientDotNetManager
	{
		bool Deploy();
		void ReverseDeploy();
		bool WaitForClientExeToFinish();
	}
}
