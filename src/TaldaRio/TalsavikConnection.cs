/*
 * Drives the client's connection to the game server as a series of jobs: connect, host migration,
 * quick reconnect, and three kinds of disconnect. NextStep works out the current ConnectionState
 * from the stored fields and the client, then performs the one action that moves toward the job's
 * goal. HTTP replies call NextStep again directly, and the SmartFox events registered in
 * SetupCallbacks do the same, until the job ends through EndJob. Only one job runs at a time, and
 * starting a new job ends the running one with false. Credentials, configuration and the
 * global-properties flag are the shared state that the steps and the public API read and clear.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;
using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using XUPorterJSON;

namespace TaldaRio {

	public class TalsavikConnection : MonoBehaviour {

		public enum LoginType { Facebook, TalsaVik, GooglePlus }

		/// <summary>
		/// Bit values that are combined into JobType; the disconnect steps test the SFS_ONLY and
		/// OFFLINE bits to decide how far to tear down.
		/// </summary>
		private const byte CONNECTION = 1;
		private const byte RECONNECTION = 3;
		private const byte DISCONNECTION = 4;
		private const byte SFS_ONLY = 8;
		private const byte OFFLINE = 16;

		/// <summary>
		/// The values are Connect 1, MigrateHost 3, QuickReconnect 11, Disconnect 4, SfsDisconnect
		/// 12 and OfflineDisconnect 20. NextStep dispatches on the exact value, so a new member
		/// also needs a case there.
		/// </summary>
		public enum JobType : byte {
			Connect = CONNECTION,
			MigrateHost = RECONNECTION,
			QuickReconnect = RECONNECTION | SFS_ONLY,
			Disconnect = DISCONNECTION,
			SfsDisconnect = DISCONNECTION | SFS_ONLY,
			OfflineDisconnect = DISCONNECTION | OFFLINE,
		}

		/// <summary>
		/// Ordered by progress. GetConnectionState returns the first milestone not yet passed, and
		/// Retry(LoginType) compares states with &gt;=, so this order must match the order of the
		/// checks there. Disconnecting is never returned.
		/// </summary>
		private enum ConnectionState {
			Disconnected = 0,
			GlobalProperties, Credentials, Configuration, Connected, LoggedIn, WaitingRoomJoin, Ready,
			Disconnecting,
		}

		/// <summary>
		/// A job's identity is its JobId, taken from a static counter that only increases, so a job
		/// held by a pending callback can be told apart from a newer job of the same type.
		/// </summary>
		private struct Job {
			private static long JobIdGen;
			public readonly long JobId;
			public readonly JobType JobType;
			public readonly Action<bool> Callback;

			public Job(JobType type, Action<bool> callback) {
				JobId = JobIdGen++;
				this.JobType = type;
				// A null callback becomes a no-op so EndJob and NextStep can call it without a
				// check.
				this.Callback = callback ?? delegate(bool _) {};
			}

			public static bool operator ==(Job a, Job b) {
				return a.JobId == b.JobId;
			}

			public static bool operator !=(Job a, Job b) {
				return a.JobId != b.JobId;
			}
		}

		/// <summary>
		/// Given the current TalsaVik token, a matcher reports matched credentials through
		/// onSuccess, a server rejection through onError, and a provider token failure through
		/// onTokenError; MatchAccount reconnects only on onSuccess.
		/// </summary>
		public delegate void AccountMatcher(string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError, Action<string> onTokenError);

		public LoginType CurrentLoginType { get; private set; }

		/// <summary>
		/// Set once the global properties arrive and never cleared in this class, so a disconnect
		/// stops at GlobalProperties and later connects skip that request.
		/// </summary>
		private bool hasGlobalProperties;

		private TalsavikCredentials _currentCredentials;
		private TalsavikCredentials currentCredentials {
			get { return _currentCredentials; }
			set {
				_currentCredentials = value;
				// A non-null value is also pushed to the game client. Assigning null only clears
				// the local field, which is enough to move GetConnectionState back to an earlier
				// state.
				if (value != null) PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.SetCredentials(value);
			}
		}

		private TalsavikConfiguration _currentConfiguration;
		private TalsavikConfiguration currentConfiguration {
			get { return _currentConfiguration; }
			set {
				_currentConfiguration = value;
				// Same rule as currentCredentials: only non-null values reach the client.
				if (value != null) PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.SetConfiguration(value);
			}
		}

		private Job? _currentJob;
		private Job? currentJob {
			get { return _currentJob; }
			set {
				_currentJob = value;
				// Every assignment notifies the game controller, including NextStep storing the
				// same job again.
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionJobChanged();
			}
		}

		// ### Event registration & handlers
		public void SetupCallbacks() {
			// Each handler either advances the running job through NextStep or reacts when no job
			// is running. The steps rely on these events to continue after Connect, SendLogin,
			// Disconnect and SendLogout.
			var client = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client;
			FacebookController.OnDeepLinkChanged += OnDeepLinkChanged;
			client.RegisterServerListener(this, SFSEvent.SOCKET_ERROR, OnSocketError);
			client.RegisterServerListener(this, SFSEvent.CONNECTION, OnConnection);
			client.RegisterServerListener(this, SFSEvent.CONNECTION_LOST, OnConnectionLost);
			client.RegisterServerListener(this, SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			client.RegisterServerListener(this, SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			client.RegisterServerListener(this, SFSEvent.LOGIN, OnLogin);
			client.RegisterServerListener(this, SFSEvent.LOGOUT, OnLogout);
			client.RegisterServerListener(this, SFSEvent.LOGIN_ERROR, OnLoginError);
			client.RegisterServerListener(this, "UserVariablesInitialized", OnUserVariablesInitialized);
			client.RegisterServerListener(this, SFSEvent.ROOM_JOIN, OnRoomJoin);
			client.RegisterServerListener(this, SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
		}

		// ### PUBLIC API

		public bool IsConnectionReady() {
			return GetConnectionState() == ConnectionState.Ready;
		}

		public bool HasRunningJob() {
			return _currentJob.HasValue;
		}

		public void TryRequestGlobalProperties(Action onSuccess, Action onError) {
			if (hasGlobalProperties) {
				onSuccess();
			} else {
				Req.RequestGlobalProperties(delegate(ArrayList properties) {
					// The flag makes OnReceivedGlobalProperties run at most once even when two
					// requests overlap; onSuccess still runs for every caller.
					if (!hasGlobalProperties) {
						hasGlobalProperties = true;
						PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnReceivedGlobalProperties(properties);
					}
					onSuccess();
				}, onError);
			}
		}

		// We don't know the connection is lost, but we have our suspicions. Let's double-check with TalsaVik
		public void HintConnectionLost() {
			Debug.LogWarning(":CONN: Connection may be lost");
			Req.RequestMaintenanceStatus(delegate(bool? maintenance) {
				// The maintenance check gives null only when the HTTP request itself failed. A
				// true or false reply shows the server is reachable, so nothing is done.
				if (!maintenance.HasValue) {
					if (currentJob.HasValue) {
						Debug.LogWarning(":CONN: Connection has been lost, but a connection job is already running");
					} else if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IsTheoreticallyConnected) {
						Debug.Log(":CONN: Connection lost and the SFS didn't tell us, disconnecting");
						StartJob(JobType.OfflineDisconnect, delegate {
							ConnectionUI.NotifyConnectionLost();
						});
					}
				}
			});
		}

		public void DisconnectOnApplicationPause(bool pauseStatus) {
			if (pauseStatus) {
				// Pausing drops only the SFS connection and keeps credentials and configuration,
				// so resuming can reconnect without new provider or configuration requests. After
				// the disconnect, the delegate retries when the current scene is not paused.
				ForceDisconnect(DisconnectionFlag.GoToLogin.False, DisconnectionFlag.ClearToken.False, DisconnectionFlag.SfsOnly.True, delegate {
					ClassExt.Map(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene, delegate(Scene s) {
						if (!s.IsPaused) Retry();
					});
				});
			} else {
				Retry();
			}
		}

		public void Retry() {
			// Does nothing while any job runs, so repeated calls do not restart a connect that is
			// in progress.
			if (!currentJob.HasValue) {
				StartJob(JobType.Connect);
			}
		}

		public void Retry(LoginType loginType) {
			// Changing the login type drops the credentials so the next connect asks the new
			// provider. A live session is torn down first, which drops them, then reconnected.
			if (loginType != CurrentLoginType) {
				CurrentLoginType = loginType;
				if (GetConnectionState() >= ConnectionState.Connected) { // Connection and beyond
					StartJob(JobType.Disconnect, delegate(bool _) {
						Retry();
					});
				} else {
					currentCredentials = null;
					StartJob(JobType.Connect);
				}
			} else {
				CurrentLoginType = loginType;
				Retry();
			}
		}

		public void MigrateHost(HostItem target, Action<bool> callback = null) {
			Debug.Log(":CONN: Migrating host...");
			callback = callback ?? delegate {};
			// The configuration is fetched first, with the target host and port as a hint, so a
			// failure leaves the current session up. The full Disconnect then clears credentials
			// and configuration. Restoring only the configuration makes the MigrateHost job
			// request credentials again and then connect straight to the new server.
			Req.RequestConfiguration(delegate(TalsavikConfiguration configuration) {
				Debug.Log(":CONN: Received new configuration");
				StartJob(JobType.Disconnect, delegate(bool ok) {
					if (ok) {
						currentConfiguration = configuration;
						StartJob(JobType.MigrateHost, callback);
					} else {
						callback(false);
					}
				});
			}, delegate(TalsavikConfiguration.Maintenance? maintenance) {
				// On a configuration failure only the UI is notified; the callback is not called.
				ConnectionUI.NotifyConfigurationFailed(maintenance);
			}, target.Host, target.Port);
		}

		public void MatchFacebookAccount() {
			MatchAccount(LoginType.Facebook, delegate(string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError, Action<string> onTokenError) {
				// Gets a Facebook access token, then asks the server to link it to the current
				// TalsaVik token.
				FacebookAuthentication.WithAccessToken(delegate(string token) {
					Debug.Log(":CONN: Facebook token ok (matching)");
					FacebookAuthentication.MatchFacebookAccount(token, talsavikToken, onSuccess, onError);
				}, delegate(string tokenError) {
					onTokenError(tokenError);
				});}
			);
		}

		public void MatchGPlusAccount() {
			MatchAccount(LoginType.GooglePlus, delegate(string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError, Action<string> onTokenError) {
				// Same flow for Google+: the signed-in account is linked to the current TalsaVik
				// token, and a sign-in failure reaches onTokenError as a fixed message.
				GPlusAuthentication.WithLoggedInAccount(delegate(GPlusAuthentication.GPlusCredentials gpc) {
					Debug.Log(":CONN: GooglePlus token ok (matching)");
					GPlusAuthentication.MatchGPlusAccount(gpc, talsavikToken, onSuccess, onError);
					}, delegate() {
						onTokenError("Error during Google+ login");
					});
				}
			);
		}

		private void MatchAccount(LoginType loginType, AccountMatcher matcher) {
			// Matching needs an existing TalsaVik session. Without a token, nothing happens and no
			// callback runs.
			string talsavikToken = currentCredentials != null ? currentCredentials.TalsavikToken : null;
			if (string.IsNullOrEmpty(talsavikToken)) {
				Debug.LogWarning(":CONN: Cannot match account because talsavikToken is null or empty");
				return;
			}
			// The old login type is kept because ClearToken must log out of the provider in use
			// before the switch.
			LoginType prevLoginType = CurrentLoginType;
			matcher(talsavikToken,
				delegate(TalsavikCredentials credentials) {
					// Captured here because the Disconnect job below sets the configuration to
					// null. Restoring it together with the matched credentials puts the state at
					// Configuration, so the Connect job skips both requests and connects directly.
					var configuration = currentConfiguration;
					ClearToken(prevLoginType, delegate {
						StartJob(JobType.Disconnect, delegate(bool ok) {
							if (ok) {
								CurrentLoginType = loginType;
								currentCredentials = credentials;
								currentConfiguration = configuration;
								StartJob(JobType.Connect, delegate(bool _) {
									Debug.Log(":CONN: Successfully matched account");
									// The scene reloads whatever the connect result is.
									Scene.ReloadScene();
								});
							} else {
								Debug.Log(":CONN: Account matching aborted, reconnecting just in case");
								Retry();
							}
						});
					});
				}, delegate(TalsavikCredentials.Error error) {
					ConnectionUI.NotifyCredentialsFailed(loginType, error);
				}, delegate(string tokenError) {
					Debug.LogWarning(":CONN: Error during matching: " + tokenError);
				});
		}

		private void OnDeepLinkChanged(Uri oldLink, Uri newLink) {
			// A delayed retry may carry a link that has since been replaced; only the link that is
			// still current in FacebookController is acted on.
			if (newLink != FacebookController.DeepLink) {
				Debug.Log(":CONN: Cancelled outdated deep link activation");
				return;
			}
			if (newLink != null && !newLink.Equals(oldLink)) {
				if (HasRunningJob()) {
					Debug.Log(":CONN: Connection job already running (" + currentJob.Value.JobType + "), deeplink postponed");
					// Checks again every 5 seconds until no job is running. A newer link cancels
					// the pending retry through the check above.
					this.WaitForSecondAndExec(5, delegate {
						OnDeepLinkChanged(oldLink, newLink);
					});
				} else if (IsConnectionReady()) {
					Debug.Log(":CONN: Reconnecting for deeplink activation: " + newLink);
					// SfsDisconnect keeps the configuration. Dropping the credentials afterwards
					// makes the Connect job started by Retry request them again while reusing the
					// configuration.
					StartJob(JobType.SfsDisconnect, delegate(bool _) {
						currentCredentials = null; // Force credentials reset and reconnect to get Talsavik token again
						Retry();
					});
				} else {
					Debug.Log(":CONN: Not connected nor reconnecting, next try will have the deep linking info anyway, let's wait");
				}
			}
		}

		public void Status(Action<bool> callback) {
			Status(CurrentLoginType, callback);
		}

		public void Status(LoginType loginType, Action<bool> callback) {
			// Reports whether the given provider is usable, without running a job. For Facebook,
			// the SDK must initialise and IsFacebookReady must also hold.
			switch (loginType) {
			case LoginType.Facebook:
				FacebookAuthentication.WithInitializedSDK(delegate(bool ok) {
					callback(ok && FacebookAuthentication.IsFacebookReady());
				});
				break;
			case LoginType.GooglePlus:
				GPlusAuthentication.Status(delegate(GPlusAuthentication.GPlusCredentials gpc) {
					callback(true);
				}, delegate() {
					callback(false);
				});
				break;
			case LoginType.TalsaVik:
				TalsavikAuthentication.Status(delegate(TalsavikCredentials credentials) {
					Debug.Log(":CONN: TalsaVik status ok");
					callback(true);
				}, delegate(TalsavikCredentials.Error error) {
					Debug.Log(":CONN: TalsaVik status error: " + error.DebugText());
					callback(false);
				});
				break;
			}
		}

		private void ClearToken(LoginType loginType, Action callback) {
			// The callback runs on every path, including a failed TalsaVik logout, so the chain in
			// ClearAllTokens reaches its end.
			switch (loginType) {
			case LoginType.Facebook:
				if (FacebookAuthentication.IsFacebookReady()) {
					Debug.Log(":CONN: Cleared facebook token");
					FacebookAuthentication.DestroyToken();
				}
				callback();
				break;
			case LoginType.GooglePlus:
				if (GPlusAuthentication.IsConnected()) {
					Debug.Log(":CONN: Cleared Google+ account");
					GPlusAuthentication.Disconnect();
				}
				callback();
				break;
			case LoginType.TalsaVik:
				TalsavikAuthentication.Logout(delegate() {
					Debug.Log(":CONN: TalsaVik logout ok");
					callback();
				}, delegate(TalsavikCredentials.Error error) {
					Debug.Log(":CONN: TalsaVik logout error: " + error.DebugText());
					callback();
				});
				break;
			}
		}

		/// <summary>
		/// Providers are cleared one after another: Facebook, then TalsaVik, then Google+. The
		/// callback runs once, after the last one.
		/// </summary>
		private void ClearAllTokens(Action callback) {
			ClearToken(LoginType.Facebook, delegate {
				ClearToken(LoginType.TalsaVik, delegate {
					ClearToken(LoginType.GooglePlus, delegate {
						callback();
					});
				});
			});
		}

		public void ForceDisconnect(DisconnectionFlag.GoToLogin goToLogin, DisconnectionFlag.ClearToken clearToken = DisconnectionFlag.ClearToken.False, DisconnectionFlag.SfsOnly sfsOnly = DisconnectionFlag.SfsOnly.False, Action<bool> callback = null) {
			Debug.Log(":CONN: ForceDisconnect requested, goToLogin:" + goToLogin + ", clearToken:" + clearToken + ", sfsOnly:" + sfsOnly);
			// The scene change is requested before the job starts, and not at all when the login
			// scene is already current.
			if (goToLogin == DisconnectionFlag.GoToLogin.True && !PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin) {
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.TravelToScene("LoginScene");
			}
			JobType jobType = sfsOnly == DisconnectionFlag.SfsOnly.True ? JobType.SfsDisconnect : JobType.Disconnect;
			// With ClearToken set, all three providers are logged out before the disconnect job
			// starts.
			if (clearToken == DisconnectionFlag.ClearToken.False) {
				StartJob(jobType, callback);
			} else {
				ClearAllTokens(delegate {
					StartJob(jobType, callback);
				});
			}
		}

		// ### INTERNALS

		private ConnectionState GetConnectionState() {
			// Checks run in connection order and return the first milestone not reached; for
			// example, properties and credentials present with no configuration gives Credentials.
			// The state is derived on each call and never stored, so clearing a field moves it
			// back.
			if (!hasGlobalProperties) {
				return ConnectionState.Disconnected;
			}
			if (currentCredentials == null) {
				return ConnectionState.GlobalProperties;
			}
			if (currentConfiguration == null) {
				return ConnectionState.Credentials;
			}
			if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IsConnected) {
				return ConnectionState.Configuration;
			}
			if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IsLoggedIn) {
				return ConnectionState.Connected;
			}
			if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.UserVariablesInitialized) {
				return ConnectionState.LoggedIn;
			}
			if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.IsInRoom) {
				return ConnectionState.WaitingRoomJoin;
			}
			return ConnectionState.Ready;
		}

		private void StartJob(JobType type, Action<bool> callback = null) {
			// The loading popup opens only when the job type changes, so restarting the same type
			// keeps the existing popup.
			if (currentJob == null || currentJob.Value.JobType != type) {
				ConnectionUI.OpenLoadingPopup(type);
			}
			// The aborted job's callback runs with false before the new job is stored, so that
			// callback sees no running job.
			if (currentJob != null) EndJob(false); // Abort previous job if exists
			Debug.Log(":CONN: StartJob " + type);
			var job = new Job(type, callback);
			currentJob = job;
			// firstStep is true only here; only the quick-reconnect step reads it.
			NextStep(job, true);
		}

		private void EndJob(bool result) {
			if (currentJob != null) {
				Debug.Log(":CONN: EndJob " + currentJob.Value.JobType);
				var callback = currentJob.Value.Callback;
				// The job is cleared before its callback runs, so the callback can start another
				// job.
				currentJob = null;
				callback(result);
			} else {
				Debug.LogWarning(":CONN: EndJob: no job!");
			}
		}

		private void NextStep(Job job, bool firstStep = false) {
			Debug.Log(":CONN: NextStep (job: " + job.JobType + ") reached " + GetConnectionState());
			// A job held by a pending callback may have been replaced by StartJob. Such a stale
			// job gets false and leaves the current one untouched.
			if (currentJob != null && !currentJob.Value.Equals(job)) {
				Debug.LogWarning(":CONN: Inconsistent connection jobs, running:" + job.JobType + " current:" + currentJob.Value.JobType);
				job.Callback(false);
				return;
			}
			currentJob = job;
			switch (job.JobType) {
			case JobType.Connect:
			case JobType.MigrateHost:
				NextConnectStep(job, firstStep);
				break;
			case JobType.Disconnect:
			case JobType.SfsDisconnect:
			case JobType.OfflineDisconnect:
				NextDisconnectStep(job, firstStep);
				break;
			case JobType.QuickReconnect:
				NextQuickReconnectStep(job, firstStep);
				break;
			}
		}

		private void NextConnectStep(Job job, bool firstStep) {
			// Each call performs one action for the current state. HTTP callbacks call NextStep
			// directly, while the Configuration, Connected and WaitingRoomJoin states wait for the
			// SFS CONNECTION, LOGIN and ROOM_JOIN events to re-enter.
			switch (GetConnectionState()) {
			case ConnectionState.Disconnected:
				TryRequestGlobalProperties(delegate {
					NextStep(job);
				}, delegate {
					ConnectionUI.NotifyNetworkError();
					EndJob(false);
				});
				break;
			case ConnectionState.GlobalProperties:
				Req.RequestCredentials(CurrentLoginType, delegate(TalsavikCredentials credentials) {
					currentCredentials = credentials;
					PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SetCredentials(currentCredentials);
					NextStep(job);
				}, delegate(TalsavikCredentials.Error? error) {
					if (error != null) {
						ConnectionUI.NotifyCredentialsFailed(CurrentLoginType, error.Value);
					} else {
						ConnectionUI.NotifyPlatformAuthFailed(CurrentLoginType);
					}
					EndJob(false);
				});
				break;
			case ConnectionState.Credentials:
				Req.RequestConfiguration(delegate(TalsavikConfiguration configuration) {
					currentConfiguration = configuration;
					NextStep(job);
				}, delegate(TalsavikConfiguration.Maintenance? error) {
					ConnectionUI.NotifyConfigurationFailed(error);
					EndJob(false);
				});
				break;
			case ConnectionState.Configuration:
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.Connect();
				break;
			case ConnectionState.Connected:
				// The configuration that reached a working connection is cached;
				// RequestConfiguration reuses its host as a hint for up to one hour.
				currentConfiguration.SaveCache();
				if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.SendLogin()) {
					Debug.Log(":CONN: Could not send login request, (connection error?)");
					ConnectionUI.NotifyNetworkError();
					EndJob(false);
				}
				break;
			case ConnectionState.LoggedIn:
				// Nothing to do here: OnUserVariablesInitialized sends client ready, and the job
				// continues on ROOM_JOIN.
				break;
			case ConnectionState.WaitingRoomJoin:
				// Nothing, we have to wait for the Room Join event from SFS
				break;
			case ConnectionState.Ready:
				ConnectionUI.JobFinished();
				EndJob(true);
				break;
			}
		}

		private void NextDisconnectStep(Job job, bool firstStep) {
			// Walks the states backwards to GlobalProperties. For Disconnect from Ready:
			// SendLogout runs, and the LOGOUT event gives Connected. Client.Disconnect runs, and
			// CONNECTION_LOST gives Configuration. Clearing the configuration gives Credentials,
			// clearing the credentials gives GlobalProperties, and the job ends with true.
			// SFS_ONLY jobs stop at Credentials or Configuration and keep both fields.
			switch (GetConnectionState()) {
			case ConnectionState.Disconnected:
			case ConnectionState.GlobalProperties:
				ConnectionUI.JobFinished();
				EndJob(true);
				break;
			case ConnectionState.Credentials:
				if (JobTypeExt.Has(job.JobType, SFS_ONLY)) goto case ConnectionState.Disconnected; // Already disconnected enough
				currentCredentials = null; // Force clear & reload tokens
				NextStep(job);
				break;
			case ConnectionState.Configuration:
				if (JobTypeExt.Has(job.JobType, SFS_ONLY)) goto case ConnectionState.Disconnected; // Already disconnected enough
				currentConfiguration = null; // Force clear of cached config
				NextStep(job);
				break;
			case ConnectionState.Connected:
				// The job continues from OnConnectionLost.
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.Disconnect();
				break;
			case ConnectionState.LoggedIn:
			case ConnectionState.WaitingRoomJoin:
			case ConnectionState.Ready:
				if (JobTypeExt.Has(job.JobType, OFFLINE)) goto case ConnectionState.Connected; // We are in this state but definetely offline, there's no point in trying to connect first to reconnect imminently
				// A logout that was sent continues from OnLogout.
				if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.SendLogout()) {
					Debug.LogWarning(":CONN: Could not logout, disconnecting anyway");
					goto case ConnectionState.Connected;
				}
				break;
			}
		}

		private void NextQuickReconnectStep(Job job, bool firstStep) {
			// SFS reconnects by itself here, and this step only waits. On the first step, if the
			// state is not Ready, a timer aborts SFS's reconnection when this same job is still
			// current. Any later step, driven by CONNECTION_RESUME or CONNECTION_LOST, ends the
			// job: true if Ready, otherwise false with a connection-lost notice.
			var connState = GetConnectionState();
			if (connState != ConnectionState.Ready) {
				if (firstStep) {
					// SFS's Auto-reconnection is active now, but we also want to fallback to a regular connection after some seconds instead of keep waiting forever
					this.WaitForSecondAndExec(15, delegate {
						if (currentJob != null && currentJob.Value.JobId == job.JobId) {
							PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.AbortReconnection();
						}
					});
				} else {
					ConnectionUI.NotifyConnectionLost();
					EndJob(false);
				}
			} else {
				ConnectionUI.JobFinished();
				EndJob(true);
			}
		}

		private void OnSocketError(ServerCommand cmd) {
			// Let's ignore this, there will be a CONNECTION_LOST event which is the one we process
		}

		private void OnConnection(ServerCommand cmd) {
			var param = cmd.SmartFoxEvent.Params;
			// Success advances the running job, or starts a connect if none is running.
			if (param.Contains("success") && param["success"].Equals(true)) {
				if (currentJob != null) {
					NextStep(currentJob.Value);
				} else {
					Retry();
				}
			} else {
				Debug.LogWarning(":CONN: SFS Connection error");
				// Reset current configuration
				currentConfiguration = null;
				// The cleared configuration makes the next connect request a fresh one. With no
				// job running, an offline disconnect tears down the rest and shows the network
				// error once it ends.
				if (currentJob != null) {
					ConnectionUI.NotifyNetworkError();
					EndJob(false);
				} else {
					StartJob(JobType.OfflineDisconnect, delegate {
						ConnectionUI.NotifyNetworkError();
					});
				}
			}
		}

		private void OnConnectionLost(ServerCommand cmd) {
			// A running connect, disconnect or quick-reconnect job continues from here; without a
			// job the loss is only reported.
			if (currentJob != null) {
				NextStep(currentJob.Value);
			} else {
				ConnectionUI.NotifyConnectionLost();
			}
		}
		
		private void OnConnectionRetry(ServerCommand cmd) {
			// SFS has started its automatic reconnection. Starting QuickReconnect ends any running
			// job with false.
			StartJob(JobType.QuickReconnect);
		}
		
		private void OnConnectionResume(ServerCommand cmd) {
			if (currentJob != null) {
				NextStep(currentJob.Value);
			} else {
				Debug.LogWarning(":CONN: We got a ConnectionResume, but we didn't know we were in a quick reconnection!");
			}
		}

		private void OnLogin(ServerCommand cmd) {
			var result = cmd.SmartFoxEvent.Params["data"] as ISFSObject;
			int minDeviceGameVersion = result.GetInt("minDeviceGameVersion");
			// A server minimum above the client's GameVersion, such as 12 against 11, shows the
			// old-version notice and disconnects without going to the login scene.
			if (minDeviceGameVersion > PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.GameVersion) {
				ConnectionUI.NotifyOldVersion();
				ForceDisconnect(DisconnectionFlag.GoToLogin.False);
			} else {
				FacebookController.ClearDeepLinkData();
				if (currentJob != null) {
					NextStep(currentJob.Value);
				} else {
					Retry();
				}
			}
		}

		private void OnLogout(ServerCommand cmd) {
			if (currentJob != null) {
				NextStep(currentJob.Value);
			} else {
				ConnectionUI.NotifyConnectionLost();
			}
		}

		private void OnLoginError(ServerCommand cmd) {
			// The error is read and shown inside the callback, after the Disconnect job has ended,
			// whether it finished or was aborted.
			StartJob(JobType.Disconnect, delegate(bool _) {
				var errorCode = (short) cmd.SmartFoxEvent.Params["errorCode"];
				var errorMessage = (string) cmd.SmartFoxEvent.Params["errorMessage"];
				Debug.Log(":CONN: SFS Login error[" + errorCode + "]: " + errorMessage);
				ConnectionUI.NotifySFSLoginError(errorCode);
			});
		}

		private void OnUserVariablesInitialized(ServerCommand cmd) {
			// Does not advance the job itself. If the send fails, the client disconnects and
			// returns to the login scene.
			if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.RequestClientReady()) {
				Debug.LogWarning(":CONN: Could not send lobby.clientready!");
				ForceDisconnect(DisconnectionFlag.GoToLogin.True);
			} else {
				Debug.Log(":CONN: Sent client ready");
			}
		}

		private void OnRoomJoin(ServerCommand cmd) {
			if (currentJob != null) {
				NextStep(currentJob.Value);
			}
		}

		private void OnRoomJoinError(ServerCommand cmd) {
			// Re-evaluates the state; while still outside a room, a connect job stays at
			// WaitingRoomJoin.
			if (currentJob != null) {
				NextStep(currentJob.Value);
			}
		}

		// ### REQUESTS

		public static class Req {

			internal static void RequestGlobalProperties(Action<ArrayList> onSuccess, Action onError) {
				// Fetches the device properties for this game and platform. A reply that does not
				// parse as a JSON array is treated as an error.
				Debug.Log(":CONN: Requesting global properties");
				var game = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
				var platform = game.Platform; var host = game.GameHost; var gameName = game.gameName;
				var device = platform.ToLower();
				var url = string.Format("{0}/facebook/game/{1}/deviceProperty/{2}", host, gameName, device);
				HTTPClient.GetInstance().Get(url, delegate(string text) {
					Debug.Log(":CONN: Global properties ok");
					var properties = text.arrayListFromJson();
					if (properties == null) Debug.LogWarning(":CONN: Error parsing global properties");
					if (properties != null) onSuccess(properties);
					else onError();
				}, delegate(string error) {
					Debug.Log(":CONN: Global properties error: " + error);
					onError();
				}, 30);
			}

			internal static void RequestMaintenanceStatus(Action<bool?> callback) {
				Debug.Log(":CONN: Checking for maintenance");
				var url = string.Format("{0}/home/game/{1}/maintenance", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName);
				HTTPClient.Instance.Get(url, delegate(string text) {
					Debug.Log(":CONN: Maintenance check result: " + text);
					var table = text.hashtableFromJson();
					// A missing key counts as no maintenance. The callback gets null only when the
					// request fails, which HintConnectionLost treats as lost connectivity.
					callback(table.GetOrDefault<bool>("maintenance", false).Box());
				}, delegate(string error) {
					Debug.LogWarning(":CONN: Maintenance check failed (connection error?)");
					callback(null);
				}, 5);
			}

			internal static void RequestCredentials(LoginType loginType, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
				// Each provider first yields its own token, then exchanges it for TalsaVik
				// credentials. onError gets an Error for a server rejection and null when the
				// provider token step failed, which the connect step shows as a platform auth
				// failure.
				Debug.Log(":CONN: Requesting credentials");
				switch (loginType) {
				case LoginType.Facebook:
					FacebookAuthentication.WithAccessToken(delegate(string token) {
						FacebookAuthentication.RequestCredentials(token, delegate(TalsavikCredentials credentials) {
							Debug.Log(":CONN: Facebook credentials ok");
							onSuccess(credentials);
						}, delegate(TalsavikCredentials.Error error) {
							Debug.LogWarning(":CONN: Facebook credentials error: " + error.DebugText());
							onError(error.Box());
						});
					}, delegate(string error) {
						Debug.LogWarning(":CONN: Facebook token error: " + error);
						onError(null);
					});
					break;
				case LoginType.GooglePlus:
					GPlusAuthentication.WithLoggedInAccount(delegate(GPlusAuthentication.GPlusCredentials gpc) {
						GPlusAuthentication.RequestCredentials(gpc, delegate(TalsavikCredentials credentials) {
							Debug.Log(":CONN: Google Plus credentials ok");
							onSuccess(credentials);
						}, delegate(TalsavikCredentials.Error error) {
							Debug.LogWarning(":CONN: Google Plus credentials error: " + error.DebugText());
							onError(error.Box());
						});
					}, delegate() {
						Debug.LogWarning(":CONN: Google plus token error");
						onError(null);
					});
					break;
				case LoginType.TalsaVik:
					// An existing TalsaVik session is tried first; Login runs only when that check
					// fails.
					TalsavikAuthentication.Status(delegate(TalsavikCredentials credentials) {
						Debug.Log(":CONN: TalsaVik status ok (status)");
						onSuccess(credentials);
					}, delegate(TalsavikCredentials.Error error) {
						// Login returns false when it could not try at all, and then the original
						// status error is reported. When it returns true, its own callbacks report
						// the outcome.
						if (TalsavikAuthentication.Login(delegate(TalsavikCredentials credentials) {
							Debug.Log(":CONN: TalsaVik credentials ok (login)");
							onSuccess(credentials);
						}, delegate(TalsavikCredentials.Error loginError) {
							Debug.LogWarning(":CONN: TalsaVik credentials error: " + loginError.DebugText());
							onError(loginError.Box());
						})) {
							// Cool, it tried, let's silently wait for the callbacks
						} else {
							Debug.LogWarning(":CONN: TalsaVik status error (and no username/password saved): " + error.DebugText());
							onError(error.Box());
						}
					});
					break;
				}
			}

			internal static void RequestConfiguration(Action<TalsavikConfiguration> onSuccess, Action<TalsavikConfiguration.Maintenance?> onError, string preferredHost = null, int preferredPort = -1) {
				var url = string.Format("{0}/facebook/game/{1}/sfsConfig.xml?device={2}&gameVersion={3}",
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.GameVersion);
				// An explicit host and a positive port take priority. Otherwise a cached
				// configuration at most one hour old, with its Timestamp read as Unix
				// milliseconds, supplies the hint. A cache from 40 minutes ago gives 0.67 hours
				// and is sent; one from 90 minutes ago gives 1.5 and is not.
				if (!string.IsNullOrEmpty(preferredHost) && preferredPort > 0) {
					url += string.Format("&lastServer={0}:{1}", preferredHost, preferredPort);
				} else {
					TalsavikConfiguration cache = TalsavikConfiguration.LoadCache();
					if (cache != null && (DateTime.UtcNow - TimeUtils.DateTimeFromUnixTimestampMilliseconds(cache.Timestamp)).TotalHours <= 1) {
						url += string.Format("&lastServer={0}:{1}", cache.Host, cache.Port);
					}
				}
				Debug.Log(":CONN: Requesting configuration at " + url);
				HTTPClient.GetInstance().Get(url, delegate(string xml) {
					// A parsed reply is either a maintenance notice, passed to onError, or a
					// configuration passed to onSuccess. A failed request passes null to onError
					// instead.
					TalsavikConfiguration.Parse(xml).Match(delegate(TalsavikConfiguration.Maintenance maintenance) {
						Debug.LogWarning(":CONN: Configuration error: " + maintenance.DebugText());
						onError(maintenance);
					}, delegate(TalsavikConfiguration configuration) {
						Debug.Log(":CONN: Configuration ok");
						onSuccess(configuration);
					});
				}, delegate(string error) {
					Debug.LogWarning(":CONN: Configuration error: " + error);
					onError(null);
				}, 30);
			}
		}

	}
}
