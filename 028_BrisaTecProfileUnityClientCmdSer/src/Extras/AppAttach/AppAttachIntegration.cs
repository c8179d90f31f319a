/*
 * Connects to a local named pipe served by a bootloader process running as SYSTEM, announces
 * itself with a fresh host identifier, and handles signed package messages while the pipe stays
 * connected. Each message must pass CMS certificate and signature checks, echo that host
 * identifier, and name only the expected package owner before its packages are stored per user
 * SID. The pipe task and the login and logoff calls share two SID-keyed dictionaries under one
 * static lock, so a message and a login may come in either order, and whichever arrives second
 * starts installation. Logoff passes image paths to an uninstall process through a named
 * memory-mapped file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Common.EventSources;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.FlexApp;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach
{
    /// <summary>
    /// The only mutable state is the two SID-keyed dictionaries and the logoff flag. Both
    /// dictionaries are read and written under the static _locker, except where a branch rereads
    /// the message dictionary after the lock is released.
    /// </summary>
    internal class AppAttachIntegration : IAppAttachIntegration
    {
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IFlexAppExe _flexAppExe;
        private readonly IFlexAppDiaModule_Latest _flexAppDiaModule_Latest;
        private readonly IWmiManager _wmiManager;
        /// <summary>
        /// WaitForProcess checks this name first on each poll and falls back to the mock name, so
        /// when both are running the real process wins.
        /// </summary>
        private const string ProcessNameReal = "RDAgentBootLoader";
        private const string ProcessNameMock = "MockRDAgentBootLoader";
        /// <summary>
        /// Opened on the local machine (".") as a duplex, message-mode client. A new connection is
        /// made for each pass of the loop in Start.
        /// </summary>
        private const string PipeName = "AppAttachThirdPartyServer_Pipe";
        /// <summary>
        /// Sent in the who-am-I message, and every package in a decoded signature must carry
        /// exactly this owner name. It is also the owner reported with every failure event.
        /// </summary>
        private const string PackageOwnerName = "FlexApp";
        /// <summary>
        /// Set to true on entry to UserLogoff and reset in its finally block, so it stays true
        /// through early returns and exceptions until that call ends.
        /// </summary>
        private bool _inProgress = false;
        /// <summary>
        /// Holds the latest validated message per user SID string. A newer message replaces the
        /// older one. UserLogoff reads entries but does not remove them, so a later login of the
        /// same SID installs again from the stored message.
        /// </summary>
        private Dictionary<string, AppAttachMessage> _sidsAndAppAttachMessages = new Dictionary<string, AppAttachMessage>();
        /// <summary>
        /// Holds the SIDs of users who are currently logged in, with the session data of their
        /// first login. It lets a pipe message that arrives after login install for that user at
        /// once. Entries are removed at logoff.
        /// </summary>
        private Dictionary<string, SessionData> _loggedInSidsAndSessionData = new Dictionary<string, SessionData>();

        /// <summary>
        /// Only stores the dependencies. No pipe work begins until Start is called.
        /// </summary>
        public AppAttachIntegration(ILogManager logManager, ISettingsManager settingsManager, IFlexAppExe flexAppExe, IFlexAppDiaModule_Latest flexAppDiaModule_Latest, IWmiManager wmiManager)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _flexAppExe = flexAppExe;
            _flexAppDiaModule_Latest = flexAppDiaModule_Latest;
            _wmiManager = wmiManager;
        }

        /// <summary>
        /// Lets the caller see whether a logoff uninstall is still running, including the
        /// up-to-five-minute wait for the uninstall process.
        /// </summary>
        public bool InProgress()
        {
            return _inProgress;
        }

        [Log]
        public virtual void Start()
        {
            // With the setting off, no task is created, so no package messages are ever received
            // and UserLogin finds nothing to install.
            if (!_settingsManager.RunAppAttachIntegration)
            {
                _logManager.WriteDebug("AppAttachIntegration.Run RunAppAttachIntegration is false, skipping");
                return;
            }

            // Created with new Task and started below, so Start returns without waiting. The loop
            // ends for good when no process appears within the timeout or the process found is not
            // SYSTEM-owned. After a disconnect or an exception it sleeps one second and starts
            // over with a fresh process search, a new connection and a new host identifier.
            var clientTask = new Task(() =>
            {
                string owner = null;
                while (true)
                {
                    try
                    {
                        _logManager.WriteDebug("AppAttachIntegration.Run.clientTask begin");
                        _logManager.WriteDebug("AppAttachIntegration.Run.clientTask beginning loop to check for process 'RDAgentBootLoader'");
                        // Polls every 1000 ms for up to 3600000 ms, which is one hour. For
                        // example, a process found on the third poll is reported after a logged
                        // wait of 2000 ms.
                        WaitForProcess(AppAttachIntegration.ProcessNameReal, AppAttachIntegration.ProcessNameMock, 1000, 3600000, out var foundProcessId, out var foundProcessName);
                        // A timeout yields -1, and the break ends the background task permanently,
                        // so nothing reconnects later in this process's lifetime.
                        if (foundProcessId <= 0)
                        {
                            _logManager.WriteDebug("AppAttachIntegration.Run.clientTask did not find process, done");
                            break;
                        }
                        else if (_wmiManager.IsProcessRunningAsSystem(foundProcessId, out owner) == false)
                        {
                            _logManager.WriteDebug("AppAttachIntegration.Run.clientTask found process '" + foundProcessName + "' but it is not running as SYSTEM, it was running as '" + owner + "', done");
                            break;
                        }

                        string message;
                        string receivedMessage;
                        _logManager.WriteDebug("AppAttachIntegration.Run.clientTask new NamedPipeClientStream");
                        // Disposing the client closes this connection before the outer loop sleeps
                        // and searches again.
                        using (var pipeStream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                        {
                            _logManager.WriteDebug("AppAttachIntegration.Run.clientTask connecting...");
                            // Connect without a timeout blocks this task until the server accepts
                            // the connection.
                            pipeStream.Connect();
                            _logManager.WriteDebug("AppAttachIntegration.Run.clientTask  connected");

                            // Message mode lets ReadMessage use IsMessageComplete to rebuild one
                            // whole server message from several 256-byte reads.
                            pipeStream.ReadMode = PipeTransmissionMode.Message;

                            // A new GUID for each connection. The signed payload must echo it
                            // back, so PipeMessageReceived rejects a signature issued for any
                            // other connection with error 2.
                            var hostIdentfier = Guid.NewGuid().ToString();

                            var appAttachWhoAmI = new AppAttachWhoAmI
                            {
                                PackageOwnerName = AppAttachIntegration.PackageOwnerName,
                                HostIdentifier = hostIdentfier,
                                Version = "1"
                            };

                            // The who-am-I JSON, with version "1", is the first thing written on
                            // the pipe. Everything after that is read and handled by the loop
                            // below.
                            message = JsonConvert.SerializeObject(appAttachWhoAmI);
                            _logManager.WriteDebug("AppAttachIntegration.Run.clientTask 'sending who am i' message");
                            WriteMessage(message, pipeStream);
                            _logManager.WriteDebug("sent sendMessage : " + message);

                            // Handles one complete message per pass. An exception from one message
                            // is logged and the loop goes on to the next message for as long as
                            // the pipe stays connected.
                            do
                            {
                                try
                                {
                                    _logManager.WriteDebug("waiting to read receivedMessage");
                                    receivedMessage = ReadMessage(pipeStream);
                                    // An empty read is retried once a second while connected. If
                                    // the pipe drops, the empty string is passed on, and
                                    // PipeMessageReceived returns at once for an empty message.
                                    while (string.IsNullOrEmpty(receivedMessage) && pipeStream.IsConnected)
                                    {
                                        Thread.Sleep(1000);
                                        receivedMessage = ReadMessage(pipeStream);
                                    }

                                    _logManager.WriteDebug("read receivedMessage : " + receivedMessage);
                                    PipeMessageReceived(receivedMessage, hostIdentfier);
                                }
                                catch (Exception ex)
                                {
                                    _logManager.WriteError("AppAttachIntegration.Run.Task read message exception");
                                    _logManager.WriteError(ex);
                                }
                            } while (pipeStream.IsConnected);
                        }

                        _logManager.WriteDebug("AppAttachIntegration.Run.clientTask end");
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteError("AppAttachIntegration.Run.Task exception");
                        _logManager.WriteError(ex);
                    }

                    // The pause keeps a failing connect or read from spinning in a tight loop
                    // before the next process search.
                    Thread.Sleep(1000);
                }
            });

            _logManager.WriteDebug("AppAttachIntegration.Run clientTask start, (no wait)...");
            clientTask.Start();
            _logManager.WriteDebug("AppAttachIntegration.Run clientTask start done");
        }

        [Log]
        // ReSharper disable once MemberCanBeProtected.Global
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        // (just want the log attribute)
        protected virtual void WaitForProcess(string processNameIn0, string processNameIn1, int intervalMs, int timeoutMs, out int foundProcessId, out string foundProcessName)
        {
            // waitedMs adds up the sleep intervals and does not measure real elapsed time. Because
            // the test is <=, 1000 ms and 3600000 ms give up to 3601 polls.
            int waitedMs = 0;
            while (waitedMs <= timeoutMs)
            {
                // Only the first process returned is used when several share the name.
                var processes = Process.GetProcessesByName(processNameIn0);
                if (processes.Length > 0)
                {
                    _logManager.WriteDebug(string.Format("AppAttachIntegration.WaitForProcess after '{0}'ms found '{1}' '{2}' process(es) running", waitedMs, processes.Length, processNameIn0));
                    foundProcessId = processes[0].Id;
                    foundProcessName = processes[0].ProcessName;
                    return;
                }

                var processes2 = Process.GetProcessesByName(processNameIn1);
                if (processes2.Length > 0)
                {
                    _logManager.WriteDebug(string.Format("AppAttachIntegration.WaitForProcess after '{0}'ms found '{1}' '{2}' process(es) running", waitedMs, processes2.Length, processNameIn1));
                    foundProcessId = processes2[0].Id;
                    foundProcessName = processes2[0].ProcessName;
                    return;
                }

                waitedMs += intervalMs;
                Thread.Sleep(intervalMs);
            }

            _logManager.WriteDebug(string.Format("AppAttachIntegration.WaitForProcess did not find '{0}' before '{1}'ms", processNameIn0, timeoutMs));
            // The -1 sentinel is what Start checks to decide that no process was found.
            foundProcessId = -1;
            foundProcessName = null;
            return;
        }

        // ReSharper disable once MemberCanBeMadeStatic.Global
        // ReSharper disable once MemberCanBeProtected.Global
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        protected virtual string ReadMessage(PipeStream pipeStream)
        {
            // Appends each chunk decoded as UTF-8 until the pipe reports the current message
            // complete. A 600-byte message, for example, arrives as reads of 256, 256 and 88
            // bytes.
            var message = new StringBuilder();
            var buffer = new byte[256];
            do
            {
                var bytesRead = pipeStream.Read(buffer, 0, buffer.Length);
                message.Append(Encoding.UTF8.GetString(buffer, 0, bytesRead));
            } while (!pipeStream.IsMessageComplete);

            return message.ToString();
        }

        // ReSharper disable once MemberCanBeMadeStatic.Global
        protected virtual void WriteMessage(string message, PipeStream pipeStream)
        {
            // The whole string is written in a single Write, which the message-mode pipe delivers
            // as one message.
            var buffer = Encoding.UTF8.GetBytes(message);
            pipeStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Ignores the server's who-am-I reply when its Context is non-empty. Any other message is
        /// treated as a package message and checked in order: signature (error 1), host identifier
        /// (error 2), package owner (error 3). Only a message that passes all three is stored under
        /// its SID, and stored packages are installed at once if that SID is already logged in.
        /// </summary>
        [Log]
        protected virtual void PipeMessageReceived(string message, string hostIdentfier)
        {
            // Stays null through checks 1 to 3, so those failure events report session 0. It is
            // set only once the SID is found among logged-in users.
            SessionData sessionData = null;
            AppAttachMessage appAttachMessage = null;
            try
            {
                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived begin");
                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived message       : '" + message + "'");
                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived hostIdentfier : '" + hostIdentfier + "'");
                if (string.IsNullOrEmpty(message))
                {
                    _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived message is null or empty, done");
                    return;
                }

                try
                {
                    // Tried first to recognise the server's reply. A parse failure, or a null or
                    // empty Context, falls through to handling the message as a package message.
                    var response = JsonConvert.DeserializeObject<AppAttachWhoAmIResponse>(message);
                    if (response != null)
                    {
                        _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived appAttachWhoAmIResponse is not null");
                        if (!string.IsNullOrEmpty(response.Context))
                        {
                            _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived appAttachWhoAmIResponse " + response.Context);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived message is not appAttachWhoAmIResponse");
                }

                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived translate message");
                // A JSON literal null yields a null object. The property access below then throws,
                // and that is reported as error 4.
                appAttachMessage = JsonConvert.DeserializeObject<AppAttachMessage>(message);

                // Returns null when any certificate fails Verify, when no signer's certificate
                // subject contains the required organisation, or when the signature check fails. Bad
                // base64 or a bad CMS blob throws instead, and the outer catch reports that as
                // error 4.
                var appAttachPackageSignatureString = DecodeSignedCMSData(appAttachMessage.PackageSignature);
                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived appAttachPackageSignatureString : '" + appAttachPackageSignatureString + "'");
                if (string.IsNullOrEmpty(appAttachPackageSignatureString))
                {
                    var msg = "AppAttachIntegration.PipeMessageReceived decoded signed cms data return null or empty, skipping";
                    _logManager.WriteWarning(msg);
                    LogAppAttachError(1, sessionData, msg);
                    return;
                }

                // The signed content is itself JSON. It carries the echoed host identifier and the
                // package list that the later checks and installs use.
                var appAttachPackageSignature = JsonConvert.DeserializeObject<AppAttachPackageSignature>(appAttachPackageSignatureString);
                appAttachMessage.PackageSignatureDecoded = appAttachPackageSignature;

                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived validating host identifier");
                if (appAttachMessage.PackageSignatureDecoded.HostIdentifier != hostIdentfier)
                {
                    var msg = "AppAttachIntegration.PipeMessageReceived host identifier was invalid.  was '" + hostIdentfier + "' should have been '" + appAttachMessage.PackageSignatureDecoded.HostIdentifier + "'. done";
                    _logManager.WriteWarning(msg);
                    LogAppAttachError(2, sessionData, msg);
                    return;
                }

                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived validating package owner");
                // One foreign owner rejects the whole message, and none of its packages are
                // stored. For example, owners [PackageOwnerName, "X"] produce error 3 listing "X".
                if (appAttachMessage.PackageSignatureDecoded.Packages.Where(x => x.PackageOwnerName != PackageOwnerName).Count() > 0)
                {
                    var packageOwnerNames = string.Join(",", appAttachMessage.PackageSignatureDecoded.Packages.Where(x => x.PackageOwnerName != PackageOwnerName).Select(x => x.PackageOwnerName).ToList());
                    var msg = "AppAttachIntegration.PipeMessageReceived one or more packages had an invalid package owner name, done. (" + packageOwnerNames + ")";
                    _logManager.WriteWarning(msg);
                    LogAppAttachError(3, sessionData, msg);
                    return;
                }

                // The lock is static, so it also serialises this update against UserLoginWithSid
                // and UserLogoff running on other threads.
                lock (_locker)
                {
                    _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived update _sidsAndAppAttachMessages");
                    var sid = appAttachMessage.UserSid;

                    // Removing and then adding makes the newest message for a SID replace any
                    // earlier one instead of throwing on a duplicate key.
                    if (_sidsAndAppAttachMessages.ContainsKey(sid))
                    {
                        _sidsAndAppAttachMessages.Remove(sid);
                    }

                    var vhds = appAttachMessage.PackageSignatureDecoded.Packages.Select(x => x.ImagePath).ToList();
                    _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived adding sid '" + sid + "' to _sidsAndAppAttachMessages with vhds:");
                    vhds.ForEach(vhd => _logManager.WriteDebug("   " + vhd));
                    _sidsAndAppAttachMessages.Add(sid, appAttachMessage);

                    // Only the session data is captured under the lock. The install call below
                    // runs after the lock is released.
                    if (_loggedInSidsAndSessionData.ContainsKey(sid))
                    {
                        sessionData = _loggedInSidsAndSessionData[sid];
                    }
                }

                // If the user is not logged in yet, the stored message waits until UserLogin for
                // that SID.
                if (sessionData != null)
                {
                    _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived user is already logged in, calling UserLogin");
                    UserLoginWithSid(appAttachMessage.UserSid, sessionData);
                }
            }
            catch (Exception ex)
            {
                // appAttachMessage may still be null here when deserialisation failed, so the SID
                // is read with ?..
                var msg = "AppAttachIntegration.PipeMessageReceived error sid:'" + appAttachMessage?.UserSid + "' error:'" + ex.GetType().Name + "' message:'" + ex.Message + "'";
                _logManager.WriteError(msg);
                _logManager.WriteError(ex);
                // Error 4 covers everything thrown after the empty check, such as bad JSON, bad
                // base64, a malformed CMS blob or a missing package list.
                LogAppAttachError(4, sessionData, msg);
            }
            finally
            {
                _logManager.WriteDebug("AppAttachIntegration.PipeMessageReceived end");
            }
        }

        /// <summary>
        /// Returns the signed content as UTF-8 text only after three checks pass in order: every
        /// embedded certificate verifies, at least one signer's certificate subject contains the
        /// required organisation, and the full signature check succeeds. Decoding errors are not
        /// caught here and reach the caller.
        /// </summary>
        [Log]
        protected virtual string DecodeSignedCMSData(string signedCMSData)
        {
            // Set to true and not changed within this method, so each failed check below returns
            // null.
            var enforceCertificateVerification = true;

            _logManager.WriteDebug("AppAttachIntegration.DecodeSignedCMSData signedCMSData : " + signedCMSData);

            var signedCms = new SignedCms();
            // FromBase64String and Decode throw on malformed input, and the exception propagates
            // to PipeMessageReceived.
            var signedCMSDataBytes = Convert.FromBase64String(signedCMSData);
            signedCms.Decode(signedCMSDataBytes);

            var foundValidSubject = false;

            var certificateCollections2 = signedCms.Certificates;
            // Every certificate in the envelope must pass Verify, not only the signer's. The
            // subject test is a case-insensitive substring match on a signer's certificate, and one
            // matching signer is enough.
            foreach (X509Certificate2 certificate2 in certificateCollections2)
            {
                // Verify builds a certificate chain against the machine's trust settings. It runs
                // once for this log line and again for the check below.
                _logManager.WriteDebug("Issuer:" + certificate2.Issuer + " Subject:" + certificate2.Subject + " NotAfter:" + certificate2.NotAfter + " Verify: " + certificate2.Verify());
                if (certificate2.Verify() == false)
                {
                    if (enforceCertificateVerification)
                    {
                        _logManager.WriteError("AppAttachIntegration.DecodeSignedCMSData failed to verify signedCMSData certificate, done");
                        return null;
                    }
                    else
                    {
                        _logManager.WriteWarning("AppAttachIntegration.DecodeSignedCMSData failed to verify signedCMSData certificate, but enforceCertificateVerification is false, continuing");
                    }
                }

                // The subject test compares lowercased strings as a substring, so "O=..." in any
                // position and in any case matches. A matching certificate that is not a signer's
                // certificate does not count.
                if (certificate2.Subject.ToLower().Contains("O=Microsoft Corporation".ToLower()) && signedCms.SignerInfos.Cast<SignerInfo>().Any(signerInfo => certificate2.Equals(signerInfo.Certificate)))
                {
                    foundValidSubject = true;
                }
            }

            if (foundValidSubject == false)
            {
                if (enforceCertificateVerification)
                {
                    _logManager.WriteError("AppAttachIntegration.DecodeSignedCMSData could not find valid subject, done");
                    return null;
                }
                else
                {
                    _logManager.WriteWarning("AppAttachIntegration.DecodeSignedCMSData could not find valid subject, but enforceCertificateVerification is false, continuing");
                }
            }

            try
            {
                // With verifySignatureOnly set to false, the signer certificates are validated as
                // well as the signature over the content. Any failure throws and is turned into a
                // null result.
                signedCms.CheckSignature(verifySignatureOnly: false);
            }
            catch (Exception ex)
            {
                if (enforceCertificateVerification)
                {
                    _logManager.WriteError("AppAttachIntegration.DecodeSignedCMSData checksignature error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                    return null;
                }
                else
                {
                    _logManager.WriteWarning("AppAttachIntegration.DecodeSignedCMSData checksignature error '" + ex.GetType().Name + "' '" + ex.Message + "', but enforceCertificateVerification is false, continuing");
                }
            }

            // The signed payload bytes are decoded as UTF-8 JSON, which the caller deserialises.
            var decodedMessage = Encoding.UTF8.GetString(signedCms.ContentInfo.Content);
            _logManager.WriteDebug("AppAttachIntegration.DecodeSignedCMSData decodedMessage   : " + decodedMessage);
            return decodedMessage;
        }

        /// <summary>
        /// Resolves the account name to a SID string and then shares the login path with late pipe
        /// messages through UserLoginWithSid. A failed resolution is reported as error 5 and any
        /// other exception as error 6.
        /// </summary>
        [Log]
        public virtual void UserLogin(SessionData sessionData)
        {
            try
            {
                // TryGetSecurityIdentifier returns null for an empty name or an unmapped account,
                // so ?. turns that into a null SID.
                var sid = TryGetSecurityIdentifier(sessionData.User)?.ToString();
                if (string.IsNullOrEmpty(sid))
                {
                    var msg = "AppAttachIntegration.UserLogin unable to convert user '" + sessionData.User + "' to sid, giving up";
                    _logManager.WriteError(msg);
                    LogAppAttachError(5, sessionData, msg);
                    return;
                }

                UserLoginWithSid(sid, sessionData);
            }
            catch (Exception ex)
            {
                var msg = "AppAttachIntegration.UserLogin error '" + ex.GetType().Name + "' '" + ex.Message + "'";
                _logManager.WriteError(msg);
                _logManager.WriteError(ex);
                LogAppAttachError(6, sessionData, msg);
            }
        }

        /// <summary>
        /// Records the login and then installs the stored packages, if any. In the "Remote"
        /// scenario every image goes to DaveJitCutInstall. Otherwise packages are split by
        /// OnDemandRegister: with A marked true and B marked false, A goes to DaveJitCutInstall and
        /// B to FullDesktopInstall.
        /// </summary>
        [Log]
        protected virtual void UserLoginWithSid(string sid, SessionData sessionData)
        {
            AppAttachMessage appAttachMessage = null;
            lock (_locker)
            {
                // save that the user is logged in
                if (!_loggedInSidsAndSessionData.ContainsKey(sid))
                {
                    _logManager.WriteDebug("AppAttachIntegration.UserLoginWithSid adding sid '" + sid + "' to _loggedInSidsAndSessionData");
                    _loggedInSidsAndSessionData.Add(sid, sessionData);
                }

                // do the user have any apps?
                if (!_sidsAndAppAttachMessages.ContainsKey(sid))
                {
                    _logManager.WriteDebug("AppAttachIntegration.UserLoginWithSid no package info for user, done");
                    return;
                }
                appAttachMessage = _sidsAndAppAttachMessages[sid];
            }

            _logManager.WriteDebug("AppAttachIntegration.UserLoginWithSid found sid '" + sid + "' in _sidsAndAppAttachMessages");

            _logManager.WriteDebug("AppAttachIntegration.UserLoginWithSid scenario '" + appAttachMessage.Scenario + "'");
            // The comparison is exact and case-sensitive, so any other value, including null,
            // takes the split path below.
            if (appAttachMessage.Scenario == "Remote")
            {
                var disks = _sidsAndAppAttachMessages[sid].PackageSignatureDecoded.Packages.Select(x => x.ImagePath).ToList();
                _logManager.WriteDebug(string.Format("disks (count:'{0}'):", disks.Count));
                disks.ForEach(vhd => _logManager.WriteDebug("   " + vhd));

                if (disks.Count > 0)
                {
                    DaveJitCutInstall(sessionData, disks);
                }
            }
            else
            {
                // The two filters partition the packages, so each image lands in exactly one of
                // the two lists.
                var onDemandRegisterTrueDisks = _sidsAndAppAttachMessages[sid].PackageSignatureDecoded.Packages.Where(x => x.OnDemandRegister).Select(x => x.ImagePath).ToList();
                var onDemandRegisterFalseDisks = _sidsAndAppAttachMessages[sid].PackageSignatureDecoded.Packages.Where(x => x.OnDemandRegister == false).Select(x => x.ImagePath).ToList();

                _logManager.WriteDebug(string.Format("onDemandRegisterTrueDisks (count:'{0}'):", onDemandRegisterTrueDisks.Count));
                onDemandRegisterTrueDisks.ForEach(disk => _logManager.WriteDebug("   " + disk));

                _logManager.WriteDebug(string.Format("onDemandRegisterFalseDisks (count:'{0}'):", onDemandRegisterFalseDisks.Count));
                onDemandRegisterFalseDisks.ForEach(disk => _logManager.WriteDebug("   " + disk));

                if (onDemandRegisterTrueDisks.Count > 0)
                {
                    DaveJitCutInstall(sessionData, onDemandRegisterTrueDisks);
                }

                if (onDemandRegisterFalseDisks.Count > 0)
                {
                    FullDesktopInstall(sessionData, onDemandRegisterFalseDisks);
                }
            }
        }

        /// <summary>
        /// Returns immediately. The call runs on a thread-pool task that nobody waits for, with the
        /// session id of the logging-in user.
        /// </summary>
        [Log]
        protected virtual void DaveJitCutInstall(SessionData sessionData, List<string> disks)
        {
            Task.Run(() => {
                _flexAppDiaModule_Latest.DaveJitCutInstall(disks, sessionData.SessionId);
            });
        }

        /// <summary>
        /// Writes the image paths as a JSON array to a temp file, asks _flexAppExe for the command
        /// line that installs from that file, and launches it in the user's session without waiting
        /// for it to finish.
        /// </summary>
        [Log]
        protected virtual void FullDesktopInstall(SessionData sessionData, List<string> vhds)
        {
            _logManager.WriteDebug("AppAttachIntegration.FullDesktopInstall");

            var tempFolder = Environment.ExpandEnvironmentVariables(@"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Temp");
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            // The GUID file name keeps concurrent installs for different users from overwriting
            // each other's lists.
            var tempFile = Path.Combine(tempFolder, string.Format("{0}.json", Guid.NewGuid()));

            var vhdsJsonStr = JsonConvert.SerializeObject(vhds);
            File.WriteAllText(tempFile, vhdsJsonStr);

            _flexAppExe.InstallPackages(tempFile, false, true, true, out var exe, out var args);
            // note: we're calling this out of process because ProfileUnity will shutdown the process
            // when the user logs off and it kills background tasks (not child processes of ProfileUnity's process)
            RunAsUserAsync(exe, args, sessionData.SessionId);
        }

        /// <summary>
        /// Removes the login record. If a package message is stored for the SID, it passes the
        /// image list to an uninstall process run with the user's token and waits for it. A SID
        /// that cannot be resolved returns without an event, and other failures are reported as
        /// error 7.
        /// </summary>
        [Log]
        public virtual void UserLogoff(SessionData sessionData)
        {
            try
            {
                _logManager.WriteDebug("setting AppAttachIntegration.InProgress = true");
                _inProgress = true;

                var sid = TryGetSecurityIdentifier(sessionData.User)?.ToString();
                if (string.IsNullOrEmpty(sid))
                {
                    _logManager.WriteError("AppAttachIntegration.UserLogoff unable to convert user '" + sessionData.User + "' to sid, giving up");
                    return;
                }

                List<string> vhds;
                lock (_locker)
                {
                    // remove user from the logged in sids
                    if (_loggedInSidsAndSessionData.ContainsKey(sid))
                    {
                        _logManager.WriteDebug("AppAttachIntegration.UserLogoff removing sid '" + sid + "' from _loggedInSids");
                        _loggedInSidsAndSessionData.Remove(sid);
                    }

                    // do the user have any apps?
                    if (!_sidsAndAppAttachMessages.ContainsKey(sid))
                    {
                        _logManager.WriteDebug("AppAttachIntegration.UserLogoff no package info for user, done");
                        return;
                    }

                    // The image list is copied while holding the lock, so the rest of the logoff
                    // works on its own list.
                    vhds = _sidsAndAppAttachMessages[sid].PackageSignatureDecoded.Packages.Select(x => x.ImagePath).ToList();
                }

                _logManager.WriteDebug("AppAttachIntegration.UserLogoff found sid '" + sid + "' in _sidsAndAppAttachMessages with vhds:");
                vhds.ForEach(vhd => _logManager.WriteDebug("   " + vhd));

                _logManager.WriteDebug("AppAttachIntegration.UserLogoff launch uninstall process");

                // Each logoff gets a unique mapping name, and that name is handed to the uninstall
                // command in place of a file path.
                var mappedfilename = string.Format("mm-{0}.json", Guid.NewGuid());
                var vhdsString = JsonConvert.SerializeObject(vhds);
                var bytes = Encoding.UTF8.GetBytes(vhdsString);

                // Grants the logging-off user full control, so the uninstall process started with
                // that user's token can open the mapping.
                var accessRule = new AccessRule<MemoryMappedFileRights>(new SecurityIdentifier(sid), MemoryMappedFileRights.FullControl, AccessControlType.Allow);
                var memoryMappedFileSecurity = new MemoryMappedFileSecurity();
                memoryMappedFileSecurity.AddAccessRule(accessRule);

                // CreateNew throws if a mapping with this name already exists. The capacity is
                // exactly the UTF-8 byte count of the JSON. Because the mapping exists only inside
                // this using block, the wait below keeps it alive while the child process reads
                // it.
                using (var mappedFile = MemoryMappedFile.CreateNew(mappedfilename, bytes.Length, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, memoryMappedFileSecurity, HandleInheritability.None))
                {
                    using (var accessor = mappedFile.CreateViewAccessor())
                    {
                        // write it to memory so that the child process can read the file
                        accessor.WriteArray(0, bytes, 0, bytes.Length);
                        // The mapping name replaces a file path as the input the command is built
                        // from. Exe and args are returned through out parameters and passed to
                        // RunAsUser.
                        _flexAppExe.UninstallPackages(mappedfilename, true, true, out var exe, out var args);
                        var task = RunAsUser(exe, args, sessionData.SessionId, sessionData.UserToken, sessionData.EnvironmentBock);
                        _logManager.WriteDebug("AppAttachIntegration.UserLogoff waiting for uninstall processes to finish");
                        // Waits at most 300000 ms, which is five minutes. On timeout the task is
                        // not cancelled, the mapping is disposed anyway, and IsCompleted logs
                        // false.
                        task.Wait(300000);
                        _logManager.WriteDebug(string.Format("AppAttachIntegration.UserLogoff task completed: {0}", task.IsCompleted));
                        _logManager.WriteDebug("AppAttachIntegration.UserLogoff waiting uninstall processes finished");
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = "AppAttachIntegration.UserLogoff error '" + ex.GetType().Name + "' '" + ex.Message + "'";
                _logManager.WriteError(msg);
                _logManager.WriteError(ex);
                LogAppAttachError(7, sessionData, msg);
            }
            finally
            {
                _logManager.WriteDebug("setting AppAttachIntegration.InProgress = false");
                _inProgress = false;
            }
        }

        #region Helpers

        /// <summary>
        /// Error codes raised in this class: 1 bad signature, 2 host identifier mismatch, 3 foreign
        /// package owner, 4 unexpected error handling a message, 5 login SID not resolved, 6
        /// unexpected login error, 7 unexpected logoff error. A null session is reported as session
        /// 0.
        /// </summary>
        private void LogAppAttachError(int errorCode, SessionData sessionData, string message)
        {
            // ReSharper disable once ConvertConditionalTernaryToNullCoalescing
            AppAttachEventSource.Log.RegistrationFailure(sessionData == null ? 0 : sessionData.SessionId, PackageOwnerName, "n/a", message, errorCode, true);
        }

        /// <summary>
        /// Translation exceptions, such as an account that cannot be mapped, are swallowed, so
        /// callers only need to test for null.
        /// </summary>
        private static SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            if (String.IsNullOrEmpty(user))
            {
                return null;
            }
            try
            {
                return (SecurityIdentifier)(new NTAccount(user)).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the started task so UserLogoff can wait on it. Exceptions are logged inside the
        /// task, so it completes normally even when the process could not be created.
        /// </summary>
        [Log(Args = true)]
        protected virtual Task RunAsUser(string exe, string args, int sessionId, IntPtr userToken, IntPtr environmentBlock)
        {
            var task = new Task(() => {
                try
                {
                    _logManager.WriteDebug("CreateProcessAsUser");
                    _logManager.WriteDebug("exe              : " + exe);
                    _logManager.WriteDebug("args             : " + args);
                    _logManager.WriteDebug(string.Format("userToken        : {0}", userToken));
                    _logManager.WriteDebug(string.Format("environmentBlock : {0}", environmentBlock));

                    // The process is created with the caller-supplied user token and environment
                    // block. Its exit code is then logged.
                    var processResult = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, exe, args);
                    _logManager.WriteDebug(string.Format("exitCode : {0}", processResult.ExitCode));
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("AppAttachIntegration.RunAsUser error");
                    _logManager.WriteError(ex);
                }
            }
            );

            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the command in the given session and does not report failure. Any exception is
        /// logged with its stack trace and swallowed, so FullDesktopInstall cannot tell whether the
        /// launch worked.
        /// </summary>
        [Log(Args = true)]
        protected virtual void RunAsUserAsync(string exe, string args, int sessionId)
        {
            try
            {
                _logManager.WriteDebug("CreateProcessInSessionAsync");
                _logManager.WriteDebug("exe      : " + exe);
                _logManager.WriteDebug("args     : " + args);
                CreateProcess.CreateProcessInSessionAsync(sessionId, exe, args, _logManager);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("AppAttachIntegration.RunAsUserAsync error " + ex.GetType().Name + " " + ex.Message + " " + ex.StackTrace);
                return;
            }
        }

        #endregion Helpers
        /// <summary>
        /// Static, so one lock is shared by every instance in the process and guards both
        /// dictionaries.
        /// </summary>
        private static object _locker = new object();
    }
}
