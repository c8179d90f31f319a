/*
 * Runs as a Windows service that turns session logon and logoff events into license login, logout
 * and status requests published through the message client, then reacts to the client's result
 * events. Active sessions are cached in a dictionary keyed by session id and guarded by a
 * ReaderWriterLockSlim: login success adds or replaces entries, logoff removes them, and a
 * one-minute timer republishes status requests for entries whose timestamp has aged. Laptop users
 * also get an encrypted "UPN,time" line in a machine registry multi-string, and that line decides
 * whether a denial notice is shown. Denials launch a notification executable in the user's
 * session, after its Authenticode signature and certificate subject are checked. OnStart wires the
 * handlers and sets up the license servers, so it must run before session events are handled.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.License.Service.Framework;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using BrisaTec.ProfileUnity.Client.License.Service.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using System.Net;
using GARRETEC.Public.Extensions;
using System.Globalization;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class LicenseService : ILicenseService, IService
	{
		#region Assembly Fields

		internal const string Name = "ProuNetClientLicenseService";
		internal const string DisplayName = "Renvetor Labs Client License Service";
		/// <summary>
		/// File name of the notification executable. It is resolved against the service's image
		/// directory for the signature check, but it goes onto the launch command line as a bare
		/// file name.
		/// </summary>
		private const string NotificationCmdLine = "BrisaTec.ProfileUnity.Client.Notification.exe";
		#endregion

		#region Private Fields
		private readonly ILogManager _logManager;
		private readonly IMessageManagerClient _client;
		private readonly ILicenseUserManager _licenseUserManager;
		private readonly IRegistryManager _registryManager;
		private readonly System.Timers.Timer _sendStatusUpdateTimer;
		private readonly System.Timers.Timer _sendLaptopStatusUpdateTimer;
		private FolderWatcherWithDelay _folderWatcher2;
		#endregion

		/// <summary>
		/// Guards CurrentUsers, which is touched from session tasks, client event handlers and
		/// timer callbacks on different threads; every add, remove and timestamp reset is made
		/// under its write lock.
		/// </summary>
		private readonly ReaderWriterLockSlim UserLocker = new ReaderWriterLockSlim();
		/// <summary>
		/// One entry per Windows session id, so a later login result for the same session replaces
		/// or refreshes the earlier entry instead of adding a second one.
		/// </summary>
		private readonly Dictionary<int, LicenseUser> CurrentUsers = new Dictionary<int, LicenseUser>();

		#region Constructor(s)

		public LicenseService(ILogManager logManager, IMessageManagerClient client, ILicenseUserManager licenseUserManager, IRegistryManager registryManager)
		{
			_logManager = logManager;
			_client = client;
			_licenseUserManager = licenseUserManager;
			_registryManager = registryManager;

			// Elapsed fires on a thread-pool thread every 60000 ms, and Enabled starts the timer
			// here in the constructor, before OnStart has run.
			_sendStatusUpdateTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
			_sendStatusUpdateTimer.Elapsed += SendStatus;
			_sendStatusUpdateTimer.Enabled = true;

			_sendLaptopStatusUpdateTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
			// I decided to use the same event handler here as the SendStatus() because I couldn't differentiate between desktops and laptops.
			_sendStatusUpdateTimer.Elapsed += SendLaptopStatus;
			// Both SendStatus and SendLaptopStatus are attached to this one timer, so each tick
			// runs both; they tell their users apart only by age threshold, mode check and the
			// IsLaptop flag.
			_sendStatusUpdateTimer.Enabled = true;

			// This assignment replaces the process-wide protocol set with TLS 1.2 alone; the |=
			// below adds TLS 1.0 on top rather than replacing it.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			var allowInsecureTls = ConfigurationManager.AppSettings["AllowInsecureTlsConnections"];
			// Only the first character of the setting counts: values such as "true", "Yes" or "1"
			// allow TLS 1.0, while "false", "no", blank or a missing key keep TLS 1.2 only.
			if (!string.IsNullOrWhiteSpace(allowInsecureTls) && "YyTt1".Contains(allowInsecureTls.FirstOrDefault()))
			{
				_logManager.WriteError("Allowing INSECURE TLS 1.0 (or 1.2 or 1.3) for Win 7 / 2008R2");
				ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
			}
			else
			{
				_logManager.WriteInfo("Blocking insecure TLS 1.0, requiring 1.2");
			}
		}

		#endregion

		#region Public Properties

		public string ServiceName { get { return LicenseService.Name; } }

		public bool CanStop
		{
			get
			{
				return true;
			}
		}

		public bool CanPauseAndContinue
		{
			get { return false; }
		}

		public bool AutoLog
		{
			get
			{
				return true;
			}
		}

		#endregion
		#region Public Methods
		public virtual void OnStart(string[] args)
		{
			_logManager.WriteInfo("LicenseService::OnStart -> begin");

			// The returned watcher is held in _folderWatcher2 for the life of the service; the
			// first lambda reloads Settings.Default through ConfigFileManager and the second reads
			// the log level from it.
			_folderWatcher2 = LogLevelWatcher.UpdateLogLevelOnConfigFileChange("BrisaTec.ProfileUnity.Client.Common.config", _logManager, 100, () =>
			{
				new ConfigFileManager(null).Update(Settings.Default);
			}, () => Settings.Default.LogLevel);

			// ProcessUtil.Logger is static, so ProcessUtil only has a logger between OnStart and
			// OnStop, which sets it back to null.
			ProcessUtil.Logger = _logManager; // HACK: dependency injection

			_client.UserLoginSuccess += Client_UserLoginSuccess;
			_client.UserLoginFailed += Client_UserLoginFailed;
			_client.UserStatusSuccess += Client_UserStatusSuccess;
			_client.UserStatusFailed += Client_UserStatusFailed;
			_client.UserLogoutFailed += Client_UserLogoutFailed;

			// Checks the notification executable once at startup so a missing or badly signed file
			// raises a warning early; it is checked again before every launch.
			VerifyNotificationExe();

			_client.ParseConnectionStringAndSetupLicenseServers();

			_logManager.WriteInfo("LicenseService::OnStart -> end");
		}

		public virtual void OnStop()
		{
			_logManager.WriteInfo("LicenseService::OnStop -> begin");

			_client.UserLoginSuccess -= Client_UserLoginSuccess;
			_client.UserLoginFailed -= Client_UserLoginFailed;
			_client.UserStatusSuccess -= Client_UserStatusSuccess;
			_client.UserStatusFailed -= Client_UserStatusFailed;

			ProcessUtil.Logger = null; // HACK: dependency injection

			_logManager.WriteInfo("LicenseService::OnStop -> end");
		}

		public virtual void OnPreShutdown()
		{
		}

		public virtual void OnShutdown()
		{
		}

		public virtual void OnSessionChange(SessionChangeEventArgs sessionChangeEventArgs)
		{
			_logManager.WriteDebug(string.Format("LicenseService::OnSessionChange -> SessionId : {0} Reason : {1}", sessionChangeEventArgs.SessionId, sessionChangeEventArgs.Reason));

			// Only logon and logoff are acted on; every other switch reason is logged above and
			// ignored.
			switch (sessionChangeEventArgs.Reason)
			{
				case SessionSwitchReason.SessionLogon:
					{
						// Runs on a task because AttemptLogin can poll for up to two minutes, and
						// the session-change callback should return at once.
						Task.Factory.StartNew(() => AttemptLogin(sessionChangeEventArgs.SessionId));
					}
					break;
				case SessionSwitchReason.SessionLogoff:
					{
						Task.Factory.StartNew(() => Logoff(sessionChangeEventArgs.SessionId));
					}
					break;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Builds a LicenseUser for the session and sends it for licensing. The result comes back
		/// later through the client's success and failure events. Exceptions are logged, not
		/// rethrown, because this runs on a task that nothing awaits.
		/// </summary>
		protected virtual void AttemptLogin(int sessionId)
		{
			_logManager.WriteDebug(string.Format("LicenseService::AttemptLogin -> begin sessionId:{0}", sessionId));

			try
			{
				var licenseUser = _licenseUserManager.Create(sessionId);
				if (licenseUser.UserType == UserType.Frame || licenseUser.UserType == UserType.AppStream)
				{
					_logManager.WriteDebug("LicenseService::AttemptLogin -> usertype is not domain, waiting for more info before completing login");
					// 1000 ms between polls with a 120000 ms ceiling gives at most 120 checks,
					// about two minutes.
					WaitFor3rdPartyUserInfoThenLogin(licenseUser, 1000, 1000 * 120);
				}
				else
				{
					_logManager.WriteDebug("LicenseService::AttemptLogin -> usertype is domain user, Publish License Login Request");
					_client.PublishLicenseLoginRequest(licenseUser);
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteError("LicenseService::AttemptLogin -> Exception: " + ex.Message + ".");
				_logManager.WriteError(ex);
			}

			_logManager.WriteDebug("LicenseService::AttemptLogin -> end");
		}

		/// <summary>
		/// Polls for a UPN supplied by a third party: it sleeps first and then checks, so with
		/// 1000/120000 the checks run at 1 s, 2 s and so on up to 120 s. A non-empty UPN that
		/// differs from InitialUpn publishes at once. After the timeout any non-empty UPN, even the
		/// initial one, is published. With no UPN at all, the login-failed handler is called
		/// directly, which caches the session and shows the notice.
		/// </summary>
		protected virtual void WaitFor3rdPartyUserInfoThenLogin(LicenseUser licenseUser, int waitIntervalMs, int maxWaitMs)
		{
			_logManager.WriteDebug(string.Format("LicenseService::WaitFor3rdPartyUserInfoThenLogin -> sessionId:{0}. begin", licenseUser.SessionId));

			var totalWaitMs = 0;
			while (totalWaitMs < maxWaitMs)
			{
				Thread.Sleep(waitIntervalMs);
				totalWaitMs += waitIntervalMs;

				_licenseUserManager.AdjustUserFor3rdPartyinUsers(licenseUser);
				if (!String.IsNullOrEmpty(licenseUser.Upn) && licenseUser.Upn != licenseUser.InitialUpn)
				{
					_logManager.WriteDebug(string.Format("LicenseService::WaitFor3rdPartyUserInfoThenLogin -> sessionId:{0}. changed", licenseUser.SessionId));
					_client.PublishLicenseLoginRequest(licenseUser);
					return;
				}
			}

			if (!String.IsNullOrEmpty(licenseUser.Upn))
			{
				_logManager.WriteDebug(string.Format("LicenseService::WaitFor3rdPartyUserInfoThenLogin -> sessionId:{0}. didnt change, using initial upn", licenseUser.SessionId));
				_client.PublishLicenseLoginRequest(licenseUser);
				return;
			}

			// none of the load methods found the UPN, so give up and fail
			_logManager.WriteDebug(string.Format("LicenseService::WaitFor3rdPartyUserInfoThenLogin -> sessionId:{0}. didnt find, no upn", licenseUser.SessionId));
			// Tag carries the denial reason; Client_UserLoginFailed puts it into the notification
			// command line.
			licenseUser.Tag = "Unable to process license request, insufficient information available. Please contact your system administrator.";
			Client_UserLoginFailed(null, licenseUser);
		}

		/// <summary>
		/// Removes the session's cache entry and publishes a logout for it under the write lock, so
		/// other cache work waits until the publish call returns. A session with no entry publishes
		/// nothing.
		/// </summary>
		protected virtual void Logoff(int sessionId)
		{
			_logManager.WriteDebug(string.Format("LicenseService::Logoff -> begin sessionId:{0}", sessionId));

			try
			{

				UserLocker.EnterWriteLock();
				try
				{
					if (CurrentUsers.ContainsKey(sessionId))
					{
						var licenseUser = CurrentUsers[sessionId];
						CurrentUsers.Remove(sessionId);

						_logManager.WriteDebug(string.Format("LicenseService::Logoff -> Attempting to logoff session {0}.", sessionId));
						_client.PublishLicenseLogoutRequest(licenseUser);
					}
					else
					{
						_logManager.WriteDebug(string.Format("LicenseService::Logoff -> Session {0} does not exist in current users.", sessionId));
					}
				}
				finally
				{
					UserLocker.ExitWriteLock();
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteError("LicenseService::Logoff -> Exception: " + ex.Message + ".");
				_logManager.WriteError(ex);
			}
			_logManager.WriteDebug("LicenseService::Logoff -> end");
		}

		/// <summary>
		/// Stamps this user's registry line with the current UTC time whatever IsLaptop is; that
		/// time resets the 90-day window used by CheckLaptopTracker.
		/// </summary>
		protected virtual void Client_UserStatusSuccess(Object sender, LicenseUser e)
		{
			// updates the registry key of the user's status in which the DB still manages.
			CheckUserToHKLMLocalLicense(e, DateTime.UtcNow);

			_logManager.WriteDebug(string.Format("LicenseService::Client_UserStatusSuccess -> User {0} {1} [{2}] status success.", e.UserSid, e.Upn, e.SessionId));

			_logManager.WriteDebug(e.ToString());
		}

		/// <summary>
		/// A status denial always notifies desktop users. Laptop users are notified only when
		/// CheckLaptopTracker finds their last recorded success is more than 90 days old.
		/// </summary>
		protected virtual void Client_UserStatusFailed(Object sender, LicenseUser licenseUser)
		{
			_logManager.WriteDebug(new StringBuilder("LicenseService::Client_UserStatusFailed -> User ")
				.Append(licenseUser.UserSid).Append(" ")
				.Append(licenseUser.Upn).Append(" [")
				.Append(licenseUser.SessionId).Append("] [")
				.Append(licenseUser.IsLaptop).Append(")] status attempt was denied. Reason: ")
				.Append(licenseUser.Tag)
				.ToString());

			_logManager.WriteDebug(licenseUser.ToString());

			// Because of the short-circuit, CheckLaptopTracker only runs for laptop users.
			if (!licenseUser.IsLaptop || CheckLaptopTracker(licenseUser))
			{
				VerifyNotificationExe();
				ProcessUtil.ProcessAsUser.Launch(CreateNotificationCmdLine(licenseUser.Tag, "Status"), licenseUser.SessionId);
			}
		}

		/// <summary>
		/// Calls CheckUserToHKLMLocalLicense with no time first, which writes a DateTime.MinValue
		/// line only when the user has none. It then decrypts every line, keeps those starting with
		/// "UPN,", parses the time after the comma and takes the newest. The result is true when
		/// that time is more than 90 days ago: 100 days gives true and a notice, 10 days gives
		/// false, and a MinValue line always gives true.
		/// </summary>
		private bool CheckLaptopTracker(LicenseUser licenseUser)
		{
			if (!licenseUser.IsLaptop)
				return false;

			// Updates the registry key of the user's status in which the DB still manages.
			// no need for DateTime since we are just checking for the prior key which wont be updated at this moment.
			CheckUserToHKLMLocalLicense(licenseUser);

			// HKLM registry key that is to track the latest user. If the k is missing, it will proceed calling the DB.
			string localLicense = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "LocalLicense", RegistryView.Default);
			localLicense += _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Renvetor Labs\\ProfileDisk", "LocalLicense", RegistryView.Default);

			var licenseKeys = localLicense.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
					.Where(x => x.AesDecrypt().StartsWith(licenseUser.Upn + ","));

			if (!licenseKeys.Any())
				return true;

			var userLocalLicense = licenseKeys.Select(x => DateTime.Parse(x.AesDecrypt().Split(',')[1], CultureInfo.InvariantCulture))
					.OrderByDescending(x => x).First();

			_logManager.WriteDebug("CheckLaptopTracker: First HKLM LocalLicense added: " + localLicense);
			_logManager.WriteDebug($"CheckLaptopTracker: userLocalLicense: {userLocalLicense}");

			// Strictly older than 90 days; a line dated exactly at the cutoff does not count.
			return userLocalLicense < DateTime.UtcNow.AddDays(-90);
		}

		protected virtual void Client_UserLoginFailed(Object sender, LicenseUser licenseUser)
		{
			// possible order of events:
			// user logs off with DB failure, gets added to CurrentUsers
			// then try to login again, still denied, but at this point don't want to remove from from CurrentUsers or else future periodic DB calls keep them denied since they dont retry DB login
			// The circumstances above only need to apply to Amazon for now due toc the fact that the Status check (which is outside of this function for login) will deny the user, but do see it as an entry in the CurrentUser list before doing the PublishStatus denial check
			UserLocker.EnterUpgradeableReadLock();
			// The upgradeable read lock lets the cache be inspected and then raised to a write
			// lock; only one thread at a time may hold it, so two failure events cannot interleave
			// here.
			try
			{
				var logString = new StringBuilder("LicenseService::Client_UserLoginFailed -> User ")
					.Append(licenseUser.UserSid).Append(" [").Append(licenseUser.SessionId);

				// In MessageMode.Amazon a denied session is kept cached or refreshed, so
				// SendStatus keeps re-checking it every 50 minutes.
				if (_client.Mode == MessageMode.Amazon)
				{
					UserLocker.EnterWriteLock();
					try
					{
						if (CurrentUsers.ContainsKey(licenseUser.SessionId))
						{
							_logManager.WriteDebug(logString.Append("] already exists in the cache.").ToString());
							// Refreshing the timestamp postpones this session's next status
							// request, because SendStatus only picks entries at least 50 minutes
							// old.
							CurrentUsers[licenseUser.SessionId].Timestamp = DateTime.UtcNow;
						}
						else
						{
							CurrentUsers.Add(licenseUser.SessionId, licenseUser);
							_logManager.WriteDebug(logString.Append("] added to cache.").ToString());
						}
					}
					finally
					{
						UserLocker.ExitWriteLock();
					}
				}
				else if (CurrentUsers.ContainsKey(licenseUser.SessionId))
				{
					// An entry for the same session but a different SID is left as it is; only the
					// denied user's own entry is removed.
					if (CurrentUsers[licenseUser.SessionId].UserSid == licenseUser.UserSid)
					{
						_logManager.WriteDebug(logString.Append("] already exists in the cache, removing. Reason: ").Append(licenseUser.Tag).ToString());
						UserLocker.EnterWriteLock();
						try
						{
							CurrentUsers.Remove(licenseUser.SessionId);
						}
						finally
						{
							UserLocker.ExitWriteLock();
						}
					}
				}
				else
				{
					// in the even there is no user for the key, and no key, add it, register it and proceed with the login denial
					UserLocker.EnterWriteLock();
					try
					{
						CurrentUsers.Add(licenseUser.SessionId, licenseUser);
					}
					finally
					{
						UserLocker.ExitWriteLock();
					}

					_logManager.WriteError(logString.Append("] Session login attempt was denied. Reason: ").Append(licenseUser.Tag).ToString());
				}
			}
			finally
			{
				UserLocker.ExitUpgradeableReadLock();
			}

			// The notice is launched after every lock is released, so starting a process never
			// holds the cache lock.
			if (!licenseUser.IsLaptop || CheckLaptopTracker(licenseUser))
			{
				VerifyNotificationExe();
				ProcessUtil.ProcessAsUser.Launch(CreateNotificationCmdLine(licenseUser.Tag, "Login"), licenseUser.SessionId);
			}

			_logManager.WriteDebug(licenseUser.ToString());
		}

		/// <summary>
		/// Stamps the user with the current time and stores it under the write lock, replacing any
		/// entry for the same session. For laptops it then writes a fresh registry line, which
		/// keeps their denial notices quiet for 90 days.
		/// </summary>
		protected virtual void Client_UserLoginSuccess(Object sender, LicenseUser licenseUser)
		{
			UserLocker.EnterWriteLock();
			try
			{
				licenseUser.Timestamp = DateTime.UtcNow;

				var logString = new StringBuilder("LicenseService::Client_UserLoginSuccess -> User ")
					.Append(licenseUser.UserSid).Append(" [").Append(licenseUser.SessionId);

				if (CurrentUsers.ContainsKey(licenseUser.SessionId))
				{
					_logManager.WriteDebug(logString.Append("] already exists in the cache.").ToString());
					CurrentUsers[licenseUser.SessionId] = licenseUser;
				}
				else
				{
					CurrentUsers.Add(licenseUser.SessionId, licenseUser);
					_logManager.WriteDebug(logString.Append("] added to cache.").ToString());
				}
			}
			finally
			{
				UserLocker.ExitWriteLock();
			}

			// laptop registry key updates based on upn and timestamp. It should always be the current user, time the registry gets updated.
			if (licenseUser.IsLaptop)
				CheckUserToHKLMLocalLicense(licenseUser, DateTime.UtcNow);
		}

		/// <summary>
		/// With a time given, every line for this UPN is replaced by one new line at the front.
		/// With no time, a DateTime.MinValue line is added only when the UPN has none. Both
		/// registry values are read, but the list is written back only to the first path. Example:
		/// ["E(a,t1)","E(b,t2)"] updated for a at now becomes ["E(a,now)","E(b,t2)"].
		/// </summary>
		private void CheckUserToHKLMLocalLicense(LicenseUser licenseUser, DateTime? newHKLMLicenseConnectionDateTime = null)
		{
			_logManager.WriteDebug("CheckUserToHKLMLocalLicense: licenseUser: " + licenseUser.Upn);
			_logManager.WriteDebug("CheckUserToHKLMLocalLicense: newHKLMLicenseConnectionDateTime: " + (newHKLMLicenseConnectionDateTime?.ToString(CultureInfo.InvariantCulture) ?? DateTime.MinValue.ToString(CultureInfo.InvariantCulture)));

			// DateTime.ToString with InvariantCulture gives whole-second text that DateTime.Parse
			// reads back with the same culture in CheckLaptopTracker.
			var values = licenseUser.Upn + "," + (newHKLMLicenseConnectionDateTime?.ToString(CultureInfo.InvariantCulture) ?? DateTime.MinValue.ToString(CultureInfo.InvariantCulture));

			var localLicense = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "LocalLicense", RegistryView.Default);
			localLicense = localLicense + Environment.NewLine + _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Renvetor Labs\\ProfileDisk", "LocalLicense", RegistryView.Default);
			// Registry key updates based on upn and timestamp. It should always be the current user, time the registry gets updated.
			if (localLicense == null)
			{
				var userLocalLicense = new List<string>() { values.AesEncrypt() };
				_logManager.WriteDebug("Client_UserLoginSuccess: First HKLM LocalLicense added: " + values);
				_registryManager.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "LocalLicense", userLocalLicense.ToArray(), RegistryValueKind.MultiString, RegistryView.Default);
				return;
			}

			var userLocalLicenses = localLicense.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
			var currentUserLocalLicense = userLocalLicenses.Where(y => y.AesDecrypt().StartsWith(licenseUser.Upn + ","));

			if (!currentUserLocalLicense.Any() || newHKLMLicenseConnectionDateTime != null)
			{
				// Removes every matching line, so duplicate lines for one UPN collapse into the
				// single new one inserted next.
				userLocalLicenses.RemoveAll(x => currentUserLocalLicense.Contains(x));
				_logManager.WriteDebug("Client_UserLoginSuccess: User's new HKLM LocalLicense added: " + values);
				userLocalLicenses.Insert(0, values.AesEncrypt());
				_registryManager.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "LocalLicense", userLocalLicenses.ToArray(), RegistryValueKind.MultiString, RegistryView.Default);
			}
		}

		/// <summary>
		/// Only logged; Logoff removed the cache entry before publishing, so a failed logout leaves
		/// nothing cached.
		/// </summary>
		protected virtual void Client_UserLogoutFailed(Object sender, LicenseUser e)
		{
			_logManager.WriteDebug(new StringBuilder("LicenseService::Client_UserLogoutFailed -> User ")
				.Append(e.UserSid).Append(" Session ").Append(e.SessionId).Append(" loout attempt failed. Reason: ").Append(e.Tag)
				.ToString());

			_logManager.WriteDebug(e.ToString());
		}

		/// <summary>
		/// Works only in MessageMode.Amazon. Under the write lock it picks desktop entries stamped
		/// at least 50 minutes ago, resets their stamp and publishes a status request for each on
		/// its own task. With a one-minute tick, a user stamped at time T is re-checked between
		/// about T+50 and T+51 minutes, then again about every 50 minutes.
		/// </summary>
		protected virtual void SendStatus(Object sender, ElapsedEventArgs e)
		{
			if (_client.Mode != MessageMode.Amazon)
				return;

			UserLocker.EnterWriteLock();

			try
			{
				var addedDate = DateTime.UtcNow.AddMinutes(-50);

				foreach (var user in CurrentUsers.Values)
				{
					_logManager.WriteDebug(string.Format("LicenseService::CurrentUsers -> {0} < {1} || {2}", user.Timestamp, addedDate, user.ToString()));
				}

				var usersToUpdate = CurrentUsers.Values.Where(d => d.Timestamp <= addedDate && !d.IsLaptop);
				_logManager.WriteDebug(string.Format("LicenseService::SendStatus-> # of Users to update status for: {0}", usersToUpdate.Count()));

				foreach (var user in usersToUpdate)
				{

					_logManager.WriteDebug(string.Format("LicenseService::SendStatus -> Before: {0} < {1} || {2}", user.Timestamp, addedDate, user.ToString()));
					// The stamp is reset before publishing, so the next tick does not send a
					// second request while this one is pending.
					user.Timestamp = DateTime.UtcNow;
					_logManager.WriteDebug(string.Format("LicenseService::SendStatus -> After: {0} < {1} || {2}", user.Timestamp, addedDate, user.ToString()));

					Task.Factory.StartNew(() =>
					{
						_client.PublishLicenseStatusRequest(user);
					});
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteError("LicenseService::SendStatus -> Exception: " + ex.Message + ".");
				_logManager.WriteError(ex);
			}
			finally
			{
				UserLocker.ExitWriteLock();
			}

		}

		/// <summary>
		/// Runs in every mode and picks laptop entries stamped more than 4 hours ago, resets their
		/// stamp and publishes a status request for each on its own task. Example: a laptop stamped
		/// at T is re-checked on the first tick after T+4 hours.
		/// </summary>
		protected virtual void SendLaptopStatus(Object sender, ElapsedEventArgs e)
		{
			_logManager?.WriteDebug("LicenseService::SendLaptopStatus -> Begin");
			try
			{
				// Strict less-than: an entry stamped exactly 4 hours ago waits for the next tick.
				var addedDate = DateTime.UtcNow.AddHours(-4);
				UserLocker.EnterReadLock();
				IEnumerable<LicenseUser> laptopUsersToUpdate;
				try
				{
					laptopUsersToUpdate = CurrentUsers.Values.Where(d => d.Timestamp < addedDate && d.IsLaptop);
				}
				finally
				{
					UserLocker.ExitReadLock();
				}
				_logManager?.WriteDebug($"LicenseService::SendLaptopStatus -> user count: {CurrentUsers.Values.Where(d => d.Timestamp < addedDate).Count()}");
				var laptopUserCount = laptopUsersToUpdate.Count(); _logManager?.WriteDebug($"LicenseService::SendLaptopStatus -> Laptop user count: {laptopUserCount}");

				if (laptopUserCount == 0)
				{
					_logManager?.WriteDebug("LicenseService::SendLaptopStatus -> No laptop users exist, exiting method.");
					return;
				}

				foreach (var user in laptopUsersToUpdate)
				{
					_logManager.WriteDebug(string.Format("LicenseService::SendLaptopStatus -> Before: {0} < {1} || {2}", user.Timestamp, addedDate, user.ToString()));
					user.Timestamp = DateTime.UtcNow;
					_logManager.WriteDebug(string.Format("LicenseService::SendLaptopStatus -> After: {0} < {1} || {2}", user.Timestamp, addedDate, user.ToString()));

					Task.Factory.StartNew(() =>
					{
						_client.PublishLicenseStatusRequest(user);
					});
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteError("LicenseService::SendLaptopStatus -> Exception: " + ex.Message + ".");
				_logManager.WriteError(ex);
			}
			finally
			{
				_logManager?.WriteDebug("LicenseService::SendLaptopStatus -> End");
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Builds the notification command line. Double quotes in the message become single quotes
		/// so the text stays inside the quoted /msg argument, and a null message becomes empty.
		/// Example: message Say "hi" with title Login gives /msg:"Say 'hi'" and a title ending in
		/// "- Login".
		/// </summary>
		private string CreateNotificationCmdLine(string message, string title)
		{
			return String.Format("{0} /msg:\"{1}\" /title:\"ProfileUnity - {2}\"", NotificationCmdLine, (message ?? string.Empty).Replace("\"", "'"), title);
		}

		/// <summary>
		/// Looks for the executable in the service's directory and checks it. The file passes when
		/// the Authenticode check succeeds, or fails only with TRUST_E_TIME_STAMP, and in either
		/// case the signing certificate's subject contains the expected organization name. Any
		/// other outcome, or any exception such as an unsigned file, sends the warning.
		/// </summary>
		private void VerifyNotificationExe()
		{
			try
			{
				var cmdLine = Path.Combine(GetImagePath(), NotificationCmdLine);
				_logManager.WriteDebug("LicenseService::VerifyNotificationExe -> cmdLine : " + cmdLine);

				if (!File.Exists(cmdLine))
				{
					_logManager.WriteError("LicenseService::VerifyNotificationExe -> Profile Unity Licensing cannot find the Brisatec.ProfileUnity.Client.Notification assembly.");
					SendDigitalSignatureWarning();
				}

				var isValid = AuthenticodeTools.IsTrusted(cmdLine, _logManager);
				_logManager.WriteDebug($"LicenseService::VerifyNotificationExe -> 1 Result {isValid}");

				// AuthenticodeTools.Result is static and keeps the outcome of the last IsTrusted
				// call, so it is cleared here before the next check reads it.
				if (isValid || AuthenticodeTools.Result == IgnoredWinVerifyTrustResults.TRUST_E_TIME_STAMP)
				{
					AuthenticodeTools.ClearResult();
					if (!X509Certificate.CreateFromSignedFile(cmdLine).Subject.Contains("Renvetor Labs, Inc."))
					{
						isValid = false;
					}
					else
					{
						isValid = true;
					}
					_logManager.WriteDebug($"LicenseService::VerifyNotificationExe -> 2 Result {isValid}");
				}

				if (!isValid)
				{
					SendDigitalSignatureWarning();
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteError(ex);
				SendDigitalSignatureWarning();
			}
		}

		/// <summary>
		/// Logs the warning, sends a message box to every user session through SessionUtil, and
		/// logs what that call returns.
		/// </summary>
		private void SendDigitalSignatureWarning()
		{
			_logManager.WriteWarning("LicenseService::SendDigitalSignatureWarning ->  Profile Unity has detected an improper digital signature on an assembly with exception!!!");

			var result = SessionUtil.SendNotificationToAllUsers("Profile Unity - Verification", "Profile Unity has detected an improper digital signature on an assembly. Please contact your administrator.");
			_logManager.WriteWarning(result);
		}

		/// <summary>
		/// Reads the service's ImagePath from the registry under its service name, strips the
		/// quotes and returns the directory. Example: "\"C:\\svc\\x.exe\"" gives C:\svc. A missing
		/// key or value, or a registry error, returns an empty string, and Path.Combine then leaves
		/// the bare file name.
		/// </summary>
		private string GetImagePath()
		{
			try
			{
				// On Windows Vista and later (including Server 2008) the executable for our Launcher service is inside a protected location
				// we are unable to directly read the executable image path but we can read it from the registry
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + ServiceName))
				{
					if (key != null)
					{
						var imagePath = key.GetValue("ImagePath")?.ToString();

						if (!string.IsNullOrEmpty(imagePath))
						{
							_logManager.WriteDebug("imagePath : " + imagePath);
							return Path.GetDirectoryName(imagePath.Replace("\"", ""));
						}
					}
				}
			}
			catch (Exception exception)
			{
				_logManager.WriteError($"error reading service path from registry: {exception.GetType().Name} {exception.Message}");
			}

			return string.Empty;
		}

		#endregion
	}
}
