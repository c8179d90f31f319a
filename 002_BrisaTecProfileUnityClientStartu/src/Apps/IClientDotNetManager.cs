namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	/// <summary>
	/// WaitForClientExeToFinish reports whether the client executable is still running after the wait.
	/// </summary>
	interface IClientDotNetManager
	{
		bool Deploy();
		void ReverseDeploy();
		bool WaitForClientExeToFinish();
	}
}
