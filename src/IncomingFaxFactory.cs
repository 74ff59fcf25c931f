using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.HPXML;
using Com.HP.HPXML.DD.LEDMObjects;
using Com.HP.HPXML.Mapper;
using HPLaserJet;

namespace Com.HP.App.HPFaxUtilities {
	/// <summary>
	/// A Form so that InvokeRequired and BeginInvoke can move callers onto the UI thread. Each
	/// instance handles fax upload for the one device passed to the constructor.
	/// </summary>
	public class IncomingFaxFactory : Form, IDeviceObject {
		private ClientDevice _theDevice;

		private ArrayList _faxJobIDs;
		private FaxLogProcessor _faxLogProcessor;

		//spoof network checking
		private string _masterHost;
		private bool _faxUploadInitialized;
		private bool _showNotificationUI;

		//StateManager
		private StateDevice _stateDevice;

		private Timer _faxUploadTimer;
		private Dispatcher mainDispatcher;
		/// <summary>
		/// Set for the duration of a tick's upload work so that ticks arriving during it return at
		/// once. StopFaxUploadTimer also clears it.
		/// </summary>
		private bool _faxUploadElementMapperLocked; //it is unsafe to have multiple actions running on the FaxUploadElementMapper at one time

		private DfAPleaseWait _pleaseWaitForm;
		
		/// <summary>
		/// Initializing the class
		/// </summary>
		public IncomingFaxFactory(ClientDevice device) {
			_theDevice = device;
			_faxUploadInitialized = false;
			_showNotificationUI = false;
			// Timer creation and stopping are marshalled to this dispatcher, so the object must be
			// constructed on the UI thread.
			mainDispatcher = Dispatcher.CurrentDispatcher;
		}

		/// <summary>
		/// Turn on fax upload for this device
		/// </summary>
		/// <param name="sm">StateManager object</param>
		/// <param name="host">Primary Fax Host</param>
		public bool InitializeFaxUpload(string host, StateManager sm, FaxLogProcessor flp, bool showNotificationUI) {
			bool returnValue = false;
			
			// BeginInvoke followed by EndInvoke blocks the caller until the UI thread has run the
			// call. On this path the result is the state flag, so it is true when upload was
			// already on.
			if (InvokeRequired) {
				DebugOutput.WriteLine("IncomingFaxFactory: InitializeFaxUpload - Invoke required.", DebugBitConstants.SYSTEM_COMPONENTRY);
				// continue on the UI thread, even if the caller is from a background thread
				try {
					CallInitializeFaxUpload cd = new CallInitializeFaxUpload (this.InitializeFaxUpload);
					IAsyncResult result = this.BeginInvoke(cd, new object[] { host, sm, flp, showNotificationUI });
					EndInvoke(result);
					
					returnValue = _faxUploadInitialized;
				} catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory.InitializeFaxUpload() :: Exception occurred: {0}", DebugBitConstants.SYSTEM_INFO, ex.Message);
				}
			} else {
				// Registration happens only once. A different host while upload is already on
				// neither re-registers nor replaces _masterHost.
				if ((_masterHost==null) || (!host.Equals(_masterHost))) {
					if (!_faxUploadInitialized) {
						DebugOutput.WriteLine("IncomingFaxFactory: InitializeFaxUpload, {0}, registering with StateManager", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
						_stateDevice = sm.GetStateDevice(_theDevice.PortName);
						if(_stateDevice.IsLEDMDevice) {
							FaxRecvCallbackType fxCallBackRecv = new FaxRecvCallbackType(OnFaxRecieveToPcEvent);
							_stateDevice.RegisterForFaxReceiveToPcEvents(fxCallBackRecv);
						} else {
							_stateDevice.FaxRecieveToPcEvent += new StateDevice.FaxRecieveToPcEventHandler(OnFaxRecieveToPcEvent);
						}
						_masterHost = host;
						_faxUploadInitialized = true;
						_faxLogProcessor = flp;
						returnValue = _faxUploadInitialized;
					}
				}
			
				// Relies on _stateDevice having been set by an earlier registration. An LEDM
				// device is checked right away instead of waiting for the next event.
				if (_stateDevice.IsLEDMDevice) {
					NewFaxNotification();
				}

				// The notification setting is updated on every call, even when registration was
				// skipped.
				_showNotificationUI = showNotificationUI;
			}
			return returnValue;
		}

		/// <summary>
		/// Turn off fax upload for this device
		/// </summary>
		public void TurnOffFaxUpload() {
			if (InvokeRequired) {
				DebugOutput.WriteLine("IncomingFaxFactory: TurnOffFaxUpload - Invoke required.", DebugBitConstants.SYSTEM_COMPONENTRY);
				// continue on the UI thread, even if the caller is from a background thread
				try {
					CallOffFaxUpload cd = new CallOffFaxUpload(this.TurnOffFaxUpload);
					IAsyncResult result = this.BeginInvoke(cd, null);
					EndInvoke(result);
				} catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory.TurnOffFaxUpload() :: Exception occurred: {0}", DebugBitConstants.SYSTEM_INFO, ex.Message);
				}
			} else {
				if (_faxUploadInitialized) {
					DebugOutput.WriteLine("IncomingFaxFactory: TurnOffFaxUpload(), {0}, unregistering with StateManager", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
					if (_stateDevice != null) {
						if(_stateDevice.IsLEDMDevice) {
							FaxRecvCallbackType fxCallBackRecv = new FaxRecvCallbackType(OnFaxRecieveToPcEvent);
							_stateDevice.UnregisterForFaxReceiveToPcEvents(fxCallBackRecv);
						} else {
							// A new delegate instance removes the handler because delegates
							// compare equal by target and method.
							_stateDevice.FaxRecieveToPcEvent -= new StateDevice.FaxRecieveToPcEventHandler(OnFaxRecieveToPcEvent);
						}
					}
					_masterHost = null;
					StopFaxUploadTimer();
					_faxUploadInitialized = false;
				}
				_showNotificationUI = false;
			}
		}

		/// <summary>
		/// Turn off fax upload for this device
		/// </summary>
		/// <param name="sm">StateManager object</param>
		public void TurnOffFaxUpload(StateManager sm) {
			if (InvokeRequired) {
				DebugOutput.WriteLine("IncomingFaxFactory: TurnOffFaxUpload(StateManager) - Invoke required.", DebugBitConstants.SYSTEM_COMPONENTRY);
				// continue on the UI thread, even if the caller is from a background thread
				try {
					CallOffFaxUpload2 cd = new CallOffFaxUpload2(this.TurnOffFaxUpload);
					IAsyncResult result = this.BeginInvoke(cd, new object[] { sm });
					EndInvoke(result);
				} catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory.TurnOffFaxUpload(StateManager) :: Exception occurred: {0}", DebugBitConstants.SYSTEM_INFO, ex.Message);
				}
			} else {
				if (_faxUploadInitialized) {
					DebugOutput.WriteLine("IncomingFaxFactory: TurnOffFaxUpload, {0}, unregistering with StateManager", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
					// Looks up the state device from the given manager rather than using the
					// cached _stateDevice.
					StateDevice stateDevice = sm.GetStateDevice(_theDevice.PortName);
					if (stateDevice.IsLEDMDevice) {
						FaxRecvCallbackType fxCallBackRecv = new FaxRecvCallbackType(OnFaxRecieveToPcEvent);
						stateDevice.UnregisterForFaxReceiveToPcEvents(fxCallBackRecv);
					} else {
						stateDevice.FaxRecieveToPcEvent -= new StateDevice.FaxRecieveToPcEventHandler(OnFaxRecieveToPcEvent);
					}
					_masterHost = null;
					StopFaxUploadTimer();
					_faxUploadInitialized = false;
				}
				_showNotificationUI = false;
			}
		}
		
		/// <summary>
		/// A new fax is in this device's fax log and ready to be uploaded on this PC.
		/// </summary>
		private void NewFaxNotification () {
			// When the same application runs in a lower session, only that process retrieves
			// faxes.
			if (DoesOtherUserProcessTakePrecedence) {
				DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification, {0}, other user's process will retrieve fax, bailing.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
				return;
			}

			DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification, {0}, checking for new incoming fax(es)", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
			XmlObjectManager xom = (XmlObjectManager)_theDevice["XmlObjectManager"];
			if (xom.IsDeviceConnected) {
				LedmXmlObjectManager xom_ledm = xom as LedmXmlObjectManager;
				if (xom_ledm != null) { // LEDM behavior
					// A running timer is already draining the device's job queue, so a second one
					// is not started.
					if ((_faxUploadTimer == null) || (!_faxUploadTimer.Enabled)) {
						try {
							LedmFaxUploadElementMapper fem = (LedmFaxUploadElementMapper)xom.GetUiElementMapper("FaxUploadElementMapper");
							if (fem != null) {
							
								// check for spoofing. the master host must be set 
								if ((_masterHost != null) && (fem.FaxMasterHostname != null) && fem.FaxMasterHostname.Equals(_masterHost)) {
									if (fem.IsFaxEnabled
										&& fem.FaxUploadJobAvailable) {
										CreateFaxUploadTimer();
									} else {
										DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification, {0}, no fax(es) available for upload", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
									}
								} else {
									DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification({0}), this PC is not the fax master host, _masterHost: {1}, host stored on device: {2}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, _masterHost, fem.FaxMasterHostname);
								}
								
							}
							
						}
						catch (Exception ex) {
							DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification({0}), mapper exception: {1}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, ex.Message);
						}
					} else {
						DebugOutput.WriteLine("IncomingFaxFactory: NewFaxNotification({0}), timer already created and running. Exiting.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
						return;
					}
				} else { // PML behavior
					// load new faxes
					FaxUploadElementMapper fem = (FaxUploadElementMapper)xom.GetUiElementMapper("FaxUploadElementMapper"); // EIO FaxUploadElementMapper
					if (fem.IsFaxEnabled) {

						FaxDocument[] faxDocuments = fem.FaxDocuments;

						if (faxDocuments != null) {
							foreach (FaxDocument faxDocument in faxDocuments) {
								FaxJobUploadManager uploadMgr = StartFaxUpload(faxDocument);
								FinishFaxUpload(uploadMgr, faxDocument);
							}
						}
					}
				}
			}
		}

		private bool DoesOtherUserProcessTakePrecedence {
			get {
				// Precedence is true when any process with this name runs in a lower session ID
				// than the current one. Every Process object is disposed.
				Process[] currentProcesses = Process.GetProcessesByName("HPTLBXFX"); // HP ToolboxFX AppID
				Process currentProcess = Process.GetCurrentProcess();
				bool precedence = false;
				foreach (Process proc in currentProcesses) {
					if (currentProcess.SessionId > proc.SessionId) {
						precedence = true;
					}
					proc.Dispose();
				}
				currentProcess.Dispose();
				
				return precedence;
			}
		}

		private void CreateFaxUploadTimer() {
			if (_faxUploadTimer == null) {
				DebugOutput.WriteLine("IncomingFaxFactory: CreateFaxUploadTimer({0}), creating timer on UI thread.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
				// A Windows Forms timer ticks through the message loop of the thread that created
				// it, so creation is forwarded to the UI dispatcher with a synchronous Invoke.
				if (mainDispatcher != Dispatcher.CurrentDispatcher) {
					mainDispatcher.Invoke(new CreateFaxUploadTimerDelegate(CreateFaxUploadTimer));
				} else {
					_faxUploadTimer = new Timer();
					_faxUploadTimer.Tick += new EventHandler(FaxUploadTimerTick);
					_faxUploadTimer.Interval = 1000;
					_faxUploadTimer.Start(); // must call Start or Enabled = true for timer to do anything.
				}
			} else if (!_faxUploadTimer.Enabled) {
				if (mainDispatcher != Dispatcher.CurrentDispatcher) {
					mainDispatcher.Invoke(new CreateFaxUploadTimerDelegate(CreateFaxUploadTimer));
				} else {
					DebugOutput.WriteLine("IncomingFaxFactory: CreateFaxUploadTimer({0}), timer created, re-enabling.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
					_faxUploadTimer.Enabled = true;
				}
			} else {
				DebugOutput.WriteLine("IncomingFaxFactory: CreateFaxUploadTimer({0}), timer already created and enabled.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
			}
		}

		/// <summary>
		/// Timer callback occurs when _faxUploadTimer.Tick is fired (every 1000ms - see CreateFaxUploadTimer).
		/// </summary>
		private void FaxUploadTimerTick(object sender, EventArgs e) {

			// returns true if queuing the document failed in any way. this flag will flow to the caller to indicate that something bad happened and we can quit.
			bool bail = false;

			// Ticks run on the UI thread, so they re-enter only when a tick pumps messages, such
			// as while a dialog is shown. The flag makes those nested ticks skip.
			if (!_faxUploadElementMapperLocked) {
				XmlObjectManager xom = (XmlObjectManager)_theDevice["XmlObjectManager"];
				try {
					LedmFaxUploadElementMapper fem_ledm = (LedmFaxUploadElementMapper)xom.GetUiElementMapper("FaxUploadElementMapper");

					if (xom.IsDeviceConnected && fem_ledm != null) {

						// this lockoff should allow queueing of all available documents at once.
						lock (fem_ledm) {
							_faxUploadElementMapperLocked = true;       //////(LOCKED)////////////////////////////////////

							if (fem_ledm.IsFaxEnabled
								&& fem_ledm.FaxUploadJobAvailable) {

								// load new faxes
								bool queueupDocError = false;
								try {
									FaxDocument[] faxDocuments = fem_ledm.FaxDocuments;
									if (faxDocuments != null) {
										foreach (FaxDocument faxDocument in faxDocuments) {
											FaxJobUploadManager uploadMgr = StartFaxUpload(faxDocument);
											// StartFaxUpload returns null only when the password
											// prompt was canceled, so the remaining documents are
											// left for later.
											if (uploadMgr != null) {
												FinishFaxUpload(uploadMgr, faxDocument);
											} else {
												// uploadMgr will only be null if the user canceled out of the device password prompt, so bail out.
												DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), password canceled, destroying timer", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
												bail = true;
												break;
											}
										}
									}
									
									if (!xom.IsDeviceConnected) { // device got disconnected on retrieving next job, stop checking for new faxes.
										DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), device is disconnected on retrieving next job, stop checking for new faxes.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
										bail = true;
									}
								}
								catch (Exception ex) {
									DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), upload exception: {1}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, ex.Message);
									queueupDocError = true;
								}
	
								// Stops when upload was turned off during this tick or a document
								// failed to queue.
								if ((!_faxUploadInitialized) || (queueupDocError)) {
									// stop checking for new faxes
									DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), fax upload has been turned off, stop checking for new faxes.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
									bail = true;
								}
							} else {
								DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), no faxes available for upload from device", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
								bail = true;
							}
						}
					} else {
						DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), device is disconnected, stop checking for new faxes.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
						bail = true;
					}

					// Without a bail condition the timer keeps firing every 1000 ms to pick up
					// further jobs.
					if (bail) {
						StopFaxUploadTimer();
					}
					_faxUploadElementMapperLocked = false;      //////(UNLOCKED)////////////////////////////////////
				}
				catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), mapper exception: {1}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, ex.Message);
					StopFaxUploadTimer();
					_faxUploadElementMapperLocked = false;      //////(UNLOCKED)////////////////////////////////////
				}
			} else {
				// Nothing to do because the fax upload object is already in use, so exit this routine.
				DebugOutput.WriteLine("IncomingFaxFactory: FaxUploadTimerTick({0}), fax upload object locked, skipping", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
				return;
			}
		}

		public delegate void CreateFaxUploadTimerDelegate();
		public delegate void StopFaxUploadTimerDelegate();
		
		private void StopFaxUploadTimer() {
			if ((_faxUploadTimer != null) && (_faxUploadTimer.Enabled)) {
				if (mainDispatcher != Dispatcher.CurrentDispatcher) {
					mainDispatcher.Invoke(new StopFaxUploadTimerDelegate(StopFaxUploadTimer));
				} else {
					DebugOutput.WriteLine("IncomingFaxFactory: StopFaxUploadTimer({0}), stopping timer.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
					_faxUploadTimer.Stop(); // must call Stop or Enabled = false to stop the timer
					_faxUploadElementMapperLocked = false;
				}
			} else {
				DebugOutput.WriteLine("IncomingFaxFactory: StopFaxUploadTimer({0}), timer already stopped.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
			}

			// The wait form is closed even when the timer was already stopped.
			if (_pleaseWaitForm != null) {
				_pleaseWaitForm.Close();
				_pleaseWaitForm = null;
			}
		}

		/// <summary>
		/// Initializes fax log entry and does some HTTP GET on data.
		/// </summary>
		protected FaxJobUploadManager StartFaxUpload(FaxDocument faxDocument) {
			DebugOutput.WriteLine("IncomingFaxFactory: StartFaxUpload, {0}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
			XmlObjectManager xom = (XmlObjectManager)_theDevice["XmlObjectManager"];
			ViewProcessor viewProcessor = (ViewProcessor)_theDevice["ViewProcessor"];
			StringFactory sf = viewProcessor.StringFactory;
			FaxJobUploadManager uploadMgr = null;
			// Retries creating the upload manager until it succeeds or the user cancels the
			// password prompt. The invalid-password message appears only on retries whose last
			// response was 401.
			bool validPassword = true;
			// Do {} While (validPassword); to prompt for password in standard HPT-type password dialog
			// For shared line multi user security.
			do {
				try {
					if (!validPassword) {
						if ((xom.CurrentResponseCode != null) && (xom.CurrentResponseCode.Equals("401"))) {
							OOVMessageBox.Show(sf.GetString("res_HPToolboxFX"), sf.GetString("res_invalid_pw_entry"), OOVMessageBoxButtons.OK, OOVMessageBoxImageType.ErrorSmall);
						}
					}
					uploadMgr = new FaxJobUploadManager(faxDocument,
														_faxLogProcessor,
														_masterHost,
														_theDevice);
					break;
				}
				catch (DevicePasswordException ex) {
					DebugOutput.WriteLine("IncomingFaxFactory: StartFaxUpload({0}), password exception: {1}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, ex.Message);
					// The timer is paused while the password dialog is open and re-enabled only if
					// the user confirms.
					if (_faxUploadTimer != null) {
						_faxUploadTimer.Enabled = false;
					}
					validPassword = false;
					PasswordForm pForm = new PasswordForm(_theDevice);
					pForm.Password = xom.Password;
					if (pForm.ShowDialog() == DialogResult.OK) {
						xom.Password = pForm.Password;
						if (_faxUploadTimer != null) {
							_faxUploadTimer.Enabled = true;
						}
					} else {
						// User canceled out of device password, return null and bail out.
						return null;
					}
				}
			} while (!validPassword);

			return uploadMgr;
		}

		/// <summary>
		/// Completes the fax upload after fax log entry is initiated.
		/// </summary>
		protected void FinishFaxUpload(FaxJobUploadManager uploadMgr, FaxDocument faxDocument) {
			DebugOutput.WriteLine("IncomingFaxFactory: FinishFaxUpload, {0}, >>", DebugBitConstants.SYSTEM_DATA, _theDevice.PortName);

			// Incomplete documents are neither moved nor announced.
			if (faxDocument.IsFaxDocumentComplete) {
				FaxLogEntry jobLog = uploadMgr.GetFaxLogEntry();
				if (jobLog != null) {
					// this renames the directory (and the local fax data file) that the document was saved to.
					string newFilePath = _faxLogProcessor.MoveFaxDataToNewDirectory(jobLog);
					
					// check to see if the new file path is different than the old one
					if (!newFilePath.Equals(jobLog.FileReference)) {
						// update the file path / reference with the new one because it changed
						uploadMgr.UpdateFaxLogFileReference(newFilePath);
					}
					
					DebugOutput.WriteLine("IncomingFaxFactory: FinishFaxUpload, {0}, show UI popup: {1}", DebugBitConstants.SYSTEM_DATA, _theDevice.PortName, _showNotificationUI.ToString());
					
					if (_showNotificationUI) {
						
						// display notification bubble
						PopupNotificationUI(jobLog, newFilePath);
					}
				} else {
					DebugOutput.WriteLine("IncomingFaxFactory: FinishFaxUpload, {0}, logEntry is null. it wasn't present in the fax log table!", DebugBitConstants.SYSTEM_INFO, _theDevice.PortName);
				}
			}
			DebugOutput.WriteLine("IncomingFaxFactory: FinishFaxUpload, {0}, <<", DebugBitConstants.SYSTEM_DATA, _theDevice.PortName);
		}

		/// <summary>
		/// Pops up message indicating successful fax transfer
		/// </summary>
		private void PopupNotificationUI(FaxLogEntry logEntry, string newFilePath) {
			ViewProcessor viewProcessor = (ViewProcessor)_theDevice["ViewProcessor"];
			StringFactory stringFactory = viewProcessor.StringFactory;
			AlertInfo alertInfo = new AlertInfo();
			alertInfo.ShortDescription = stringFactory.GetString("res_FaxReceived");
			alertInfo.LongDescription = stringFactory.GetString("res_FaxHasBeenReceivedToThisComputer");
			string pageCount
				= stringFactory.GetString("res_num_pages_col") + " "
				+ logEntry.NumberOfPages.ToString();
			string senderInfo
				= stringFactory.GetString("res_From") + " "
				+ logEntry.FaxNumber;
			DateTime timeDate = AppUtilities.GetTimeDate(logEntry.TimeDate);
			string date
				= stringFactory.GetString("res_Date_colon") + " "
				+ timeDate.ToString(stringFactory.CurrentCulture);

			alertInfo.LongDescription = alertInfo.LongDescription + "\r\r\n"
				+ pageCount + "\r\n"
				+ senderInfo + "\r\n"
				+ date;

			// Use Path utilities to get path correct when opening file.
			alertInfo.OrderSuppliesURL = Path.Combine(newFilePath, logEntry.FileName); //this variable is the path that gets launched when the Link is clicked. 
			alertInfo.OrderSuppliesURLText = stringFactory.GetString("res_ViewFax");

			alertInfo.Severity = "Notification";
			alertInfo.FriendlyName = this._theDevice.FriendlyName;
			alertInfo.EventName = "FaxUploadedNotification";


			PopupNotification pupUI = new PopupNotification(alertInfo, GetDeviceImage(), GetBMP("Alerts.resources.images.msgnotific.bmp"), this._theDevice);
			// Setting TopMost true and then false brings the popup to the front once without
			// pinning it above other windows.
			pupUI.TopMost = true;
			pupUI.Show();
			pupUI.TopMost = false;
		}
		
		/// <summary>
		/// Loads a bitmap from the manifest resources of AlertInfo's assembly. An unknown name
		/// yields a null stream and throws here. The colour of pixel (1,1) is treated as background
		/// and made transparent.
		/// </summary>
		private Image GetBMP(string BMPName) {
			AlertInfo alert_Info = new AlertInfo();
			Stream myStream = alert_Info.GetType().Assembly.GetManifestResourceStream(BMPName);
			byte[] myBuffer = new byte[myStream.Length];
			myStream.Read(myBuffer, 0, Convert.ToInt32(myStream.Length));
			ImageConverter imgConverter = new ImageConverter();
			imgConverter.CanConvertFrom(myBuffer.GetType());
			Bitmap BMPFormImg = (Bitmap)imgConverter.ConvertFrom(myBuffer);

			// make some color transparent..
			Color bgcolor = BMPFormImg.GetPixel(1, 1);
			BMPFormImg.MakeTransparent(bgcolor);

			myStream.Close();
			return BMPFormImg;
		}

		/// <summary>
		/// Returns the device image for the alert.  Either a .BMP or .GIF.
		/// </summary>
		/// <returns></returns>
		private Image GetDeviceImage() {
			// Prefers ProductPath\resources\images\<model>.bmp and falls back to .gif. Any load
			// failure is logged and returns null.
			string productPath = (string)this._theDevice["ProductPath"] + "\\resources\\images\\";
			string model = (string)this._theDevice["model"];
			string BMPName = productPath + model + ".bmp";
			if (!File.Exists(BMPName))
				BMPName = productPath + model + ".gif";

			Bitmap BMPFormImg = null;

			try {
				FileStream myStream = new FileStream(BMPName, FileMode.Open, FileAccess.Read, FileShare.Read);
				byte[] myBuffer = new byte[myStream.Length];
				myStream.Read(myBuffer, 0, Convert.ToInt32(myStream.Length));
				myStream.Close();
				ImageConverter imgConverter = new ImageConverter();
				BMPFormImg = (Bitmap)imgConverter.ConvertFrom(myBuffer);

				// make some color transparent..
				Color bgcolor = BMPFormImg.GetPixel(1, 1);
				BMPFormImg.MakeTransparent(bgcolor);
			} catch (Exception ex) {
				DebugOutput.WriteLine("IncomingFaxFactory.GetDeviceImage() exception: {0}", DebugBitConstants.SYSTEM_DATA, ex.Message);
			}

			return BMPFormImg;
		}

		public override string ToString() {
			/* We need to override this so that EndTask will work */
			return this.GetType().FullName;
		}

		private delegate void CallNewFaxNotificationEvent();
		private delegate void CallOnFaxRecieveToPcEvent(string devicePort);
		private delegate bool CallInitializeFaxUpload(string host, StateManager sm, FaxLogProcessor flp, bool showNotificationUI);
		private delegate void CallOffFaxUpload();
		private delegate void CallOffFaxUpload2(StateManager sm);

		/// <summary>
		/// OnFaxRecieveToPcEvent Handler.
		/// </summary>
		/// <param name="devicePort">Location of device that is with fax pending.</param>
		private void OnFaxRecieveToPcEvent(string devicePort) {
			if (InvokeRequired) {
				DebugOutput.WriteLine("IncomingFaxFactory: OnFaxRecieveToPcEvent - Invoke required.", DebugBitConstants.SYSTEM_COMPONENTRY);
				// continue on the UI thread, even if the caller is from a background thread
				try {
					CallOnFaxRecieveToPcEvent cd = new CallOnFaxRecieveToPcEvent (this.OnFaxRecieveToPcEvent);
					IAsyncResult result = this.BeginInvoke(cd, new object[] { devicePort });
					EndInvoke(result);
				} catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory.OnFaxRecieveToPcEvent() :: Exception occurred: {0}", DebugBitConstants.SYSTEM_INFO, ex.Message);
				}
			} else if (devicePort.Equals(_theDevice.PortName)) {
				NewFaxNotification();
			}
		}
		
		/// <summary>
		/// Clean up after the device is gone.
		/// </summary>
		public void CleanUp() {
			if (_faxUploadTimer != null) {
				DebugOutput.WriteLine("IncomingFaxFactory: CleanUp({0}), destroying timer.", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName);
				try {
					_faxUploadTimer.Stop();
					// Tick is unhooked before Dispose so that no pending tick reaches this object.
					_faxUploadTimer.Tick -= FaxUploadTimerTick;
					_faxUploadTimer.Dispose();
				}
				catch (Exception ex) {
					DebugOutput.WriteLine("IncomingFaxFactory: CleanUp({0}), exception destroying timer: {1}", DebugBitConstants.SYSTEM_COMPONENTRY, _theDevice.PortName, ex.Message);
				}
				_faxUploadTimer = null;
			}

			if (_pleaseWaitForm != null) {
				_pleaseWaitForm.Close();
				_pleaseWaitForm = null;
			}

			// Clear ArrayList
			if (_faxJobIDs != null) {
				_faxJobIDs.Clear();
				_faxJobIDs = null;
			}

			_masterHost = null;

			// FaxLogProcessor
			_faxLogProcessor = null;

			// After CleanUp the device reference is null, so methods that use _theDevice must not
			// be called.
			_theDevice = null;
		}
	}
}
