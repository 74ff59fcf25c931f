using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using FaxConstants = Com.HP.App.AppConstants.IFaxConstants;
using DeviceAPI = Com.HP.App.HPToolkit.HPDevice;
using Mapper = Com.HP.HPXML.Mapper;
using Preferences = Com.HP.App.HPTools.Preferences;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Processes fax log data.
	/// </summary>
	public class FaxLogProcessor 	:	Hashtable, Com.HP.App.HPTools.IStartupModule
	{
		/////////////////////////////////////
		// Protected  members
		/////////////////////////////////////

		/// <summary>
		/// Cached privately to use for EventHandling
		/// </summary>
		protected DeviceAPI.EnumerateClientDeviceList _deviceList;

		/// <summary>
		/// Cached privately to use for Alert Polling Status
		/// </summary>
		protected Com.HP.App.Alerts.InitAlerts _alertsModule;

		/// <summary>
		/// Cached privately for disposing.
		/// </summary>
		protected bool _disposed;

		/// <summary>
		/// Cached privately for disposing.
		/// </summary>
		protected System.Windows.Forms.Timer _stateDevTimer;
		#region Constructors

		/// <summary>
		/// The table itself maps a device port name to its FaxLogSettings, and the public members
		/// expect an entry for the device they are given. This field holds the value from the last
		/// device log entry read and is true until then.
		/// </summary>
		private bool _displayJobNumber = true;
		/////////////////////////////////////
		// Constructors
		/////////////////////////////////////

		/// <summary>
		/// Custom constructor
		/// </summary>
		public FaxLogProcessor()
		{
			_disposed = false;
		}




		#endregion
		///////////////////////////////////////////////////////
		#region Public methods 
		///////////////////////////////////////////////////////

#region IStartupModule Members

		/// <summary>
		/// Initialize the module
		/// </summary>
		/// <param name="modules">Hashtable containing all modules required by FaxLogProcessor</param>
		public void InitializeModule(Hashtable modules)
		{
			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor: entering constructor...", 3);
			// The modules table must hold "Enumeration" and "Alerts". Device events are hooked
			// before the first pass over the current devices.
			_deviceList = (DeviceAPI.EnumerateClientDeviceList)modules["Enumeration"];
			_alertsModule = (Com.HP.App.Alerts.InitAlerts)modules["Alerts"];
			RegisterForEnumerationChanges();
			EnumerateSettings();
			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor: ...exiting constructor", 3);
		}

		/// <summary>
		/// ShutDown
		/// </summary>
		public void ShutDown()
		{
			// Events are unhooked first, so no device is processed again while the others are
			// released.
			UnregisterForEnumChanges();
			// ReleaseDevice leaves the table unchanged, so enumerating Keys here is allowed.
			foreach (string devAddress in Keys)
			{
				ReleaseDevice(devAddress);
			}
			_disposed = true;
		}

		/// <summary>
		/// Boolean indicating ModuleDisposed
		/// </summary>
		public bool ModuleDisposed
		{
			get
			{
				return _disposed;
			}
		}

#endregion
		#endregion // End Public methods region

		///////////////////////////////////////////////////////
		#region Event Registration 
		///////////////////////////////////////////////////////
		/// <summary>
		/// Register with enumeration object to receive add and remove events.
		/// </summary>
		private void RegisterForEnumerationChanges()
		{
			_deviceList.ClientEnumerationAdditionEvent +=new DeviceAPI.DeviceEnumAddEventHandler(OnAddDevice);
			_deviceList.ClientEnumerationRemoveEvent +=new DeviceAPI.DeviceEnumRemoveEventHandler(OnRemoveDevice);
		}

		/// <summary>
		/// Deregister removal and addition events.
		/// </summary>
		private void UnregisterForEnumChanges()
		{
			_deviceList.ClientEnumerationAdditionEvent -=new DeviceAPI.DeviceEnumAddEventHandler(OnAddDevice);
			_deviceList.ClientEnumerationRemoveEvent -=new DeviceAPI.DeviceEnumRemoveEventHandler(OnRemoveDevice);
		}

		#endregion // End Event Registration region

		///////////////////////////////////////////////////////
		#region Protected methods 
		///////////////////////////////////////////////////////

		/// <summary>
		/// Get settings for all devices.
		/// </summary>
		protected void EnumerateSettings()
		{
			// The old settings are captured before Clear, and only devices without earlier
			// settings are processed again.
			Hashtable devSettings = GetAllDeviceSettings();
			Clear();

		    // Check all current devices
			Hashtable currDevices = _deviceList.DeviceList;
			foreach( DeviceAPI.ClientDevice device in currDevices.Values )
			{
				FaxLogSettings fls = (FaxLogSettings)devSettings[device.PortName];
				if( fls == null )
				{
					ProcessDevice(device);
				}
			}
		}

		/// <summary>
		/// Get all settings.
		/// </summary>
		/// <returns>A hashtable containing all device settings.</returns>
		protected Hashtable GetAllDeviceSettings()
		{
			Hashtable devSettings = new Hashtable();
			foreach (string devAddress in Keys)
			{
				devSettings[devAddress] = GetSettings(devAddress);
			}

			return devSettings;
		}

		/// <summary>
		/// Add FaxLogSettings.
		/// </summary>
		/// <param name="deviceAddress">Address of the device.</param>
		/// <param name="faxLogSettings">FaxLogSettings associated w/ device.</param>
		protected void AddSettings(string deviceAddress, FaxLogSettings faxLogSettings)
		{
			this[deviceAddress] = faxLogSettings;
		}

		/// <summary>
		/// Get settings for device.
		/// </summary>
		/// <param name="deviceAddress">Address of device.</param>
		/// <returns>FaxLogSettings associated w/ deviceAddress.</returns>
		protected FaxLogSettings GetSettings(string deviceAddress)
		{
			return (FaxLogSettings)this[deviceAddress];
		}

		/// <summary>
		/// Obtain the faxed job list.
		/// </summary>
		/// <param name="device">Printer to process.</param>
		protected void ProcessDevice(DeviceAPI.ClientDevice device)
		{
			Com.HP.HPXML.XmlObjectManager xom =
				(Com.HP.HPXML.XmlObjectManager)device["XmlObjectManager"];

			// A disconnected device is processed when it first connects, and the handler then
			// unhooks itself.
			if( xom.IsDeviceConnected )
			{
				try
				{
					Mapper.FaxLogElementMapper logMapper =
						(Mapper.FaxLogElementMapper)xom.GetUiElementMapper("FaxLogElementMapper");

					if (logMapper.IsFaxSupported)
					{
						// Settings persist per device identifier. New ones are made only when the
						// device carries NumMinutes, FaxLogFolderPrefix and ImageFilter; otherwise
						// fls stays null.
						FaxLogSettings fls = (FaxLogSettings)Com.HP.App.HPTools.PersistenceManager.GetObject(
							device.DeviceIdentifier, "FaxLogSettings");

						if(( fls == null ) &&
							device.Contains("NumMinutes") &&
							device.Contains("FaxLogFolderPrefix") &&
							device.Contains("ImageFilter"))
						{
							fls = new FaxLogSettings((int)device["NumMinutes"],
								(string)device["FaxLogFolderPrefix"], (string)device["ImageFilter"], device);

							Com.HP.App.HPTools.PersistenceManager.SetObject(device.DeviceIdentifier,
								"FaxLogSettings", fls);
						}

						// Settings are added before InitializeFaxLog, which looks them up by port
						// name through GetSettings.
						AddSettings(device.PortName, fls);
						InitializeFaxLog(device, fls);
					}
				}
				catch( Exception e )
				{
					Com.HP.App.HPTools.HPDebug.DebugOutput
						.WriteLine("FaxLogProcessor: ProcessDevice({0}), mapper exception: {1}", 3, device.PortName, e.Message);
				}
			}
			else
			{
				xom.DeviceConnected += new Com.HP.HPXML.XmlObjectManager.DeviceConnectedEventHandler(OnDeviceConnected);
			}
		}

		private void OnDeviceConnected(object sender, EventArgs e)
		{
			Com.HP.HPXML.XmlObjectManager xom = (Com.HP.HPXML.XmlObjectManager)sender;
			xom.DeviceConnected -= new Com.HP.HPXML.XmlObjectManager.DeviceConnectedEventHandler(OnDeviceConnected);
			ProcessDevice(xom.Device);
		}

		/// <summary>
		/// Called when device is added.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">DevEnumEventArgs via PortName</param>
		private void OnAddDevice(object sender, DeviceAPI.DevEnumEventArgs e)
		{
			try
			{
				DeviceAPI.ClientDevice dev = _deviceList[e.PortName];
				Hashtable devSettings = GetAllDeviceSettings();

			    // If this is a device we're not caching yet, let's add it.
				FaxLogSettings fls = (FaxLogSettings)devSettings[dev.PortName];
				if( fls == null )
				{
					ProcessDevice(dev);
				}
			}
			catch (Exception err)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.OnAddDevice() Exception occurred: {0}", 1, err.Message);
			}
		}

		/// <summary>
		/// Called when device is removed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">DevEnumEventArgs via PortName</param>
		private void OnRemoveDevice(object sender, DeviceAPI.DevEnumEventArgs e)
		{
			try
			{
				// The device is released before Remove, because ReleaseDevice finds its settings
				// through the table.
				ReleaseDevice(e.PortName);
				Remove(e.PortName);
			}
			catch (Exception err)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.OnRemoveDevice() Exception occurred: {0}", 1, err.Message);
			}
		}

		/// <summary>
		/// Stops the device's scrubber and fax log notifications; the persisted limits and polling
		/// state start them again when the device is processed anew.
		/// </summary>
		/// <param name="devRef">Address of the device.</param>
		private void ReleaseDevice(string devRef)
		{
			// A device without settings makes this a no-op.
			FaxLogSettings fls = GetSettings(devRef);
			if (fls != null)
			{
				StopLogDataScrubber(fls);
				if (fls.RegisteredForFaxLogNotifications)
				{
					Com.HP.App.Alerts.StateDevice stateDev = _alertsModule.GetMasterManager.GetStateDevice(devRef);
					if (stateDev != null)
					{
						stateDev.FaxLogChangedEvent -=new Com.HP.App.Alerts.StateDevice.FaxLogChangedEventHandler(this.OnFaxLogChangedEvent);
					}
					fls.RegisteredForFaxLogNotifications = false;
				}
			}
		}

		/// <summary>
		/// Initialize fax log with settings.
		/// </summary>
		/// <param name="device">The printer.</param>
		/// <param name="fls">FaxLogSettings associated w/ device.</param>
		private void InitializeFaxLog(DeviceAPI.ClientDevice device, FaxLogSettings fls)
		{
			// The stored copy is tried first. With none, an empty log stands in, so
			// IsLocalFaxLogEmpty can read its Count and GetFaxLog takes the device log whole.
			fls.LocalFaxLog = GetLocalFaxLog( device.DeviceIdentifier, fls, true );
			if ( fls.LocalFaxLog == null )
			{
				fls.LocalFaxLog = Hashtable.Synchronized( new Hashtable() );
				fls.LocalFaxLog = GetFaxLog(device, true);
            }

			// The data folder is set before the scrubber is created, because the scrubber takes it
			// as the folder to clean.
			fls.FaxDataFolder = GetFaxDataPath(device.DeviceIdentifier, fls.FaxLogFolderAppend);
			// Passing null limits makes the scrubber use the persisted ones.
			CreateFaxLogDataScrubber(device.PortName, fls, null);

			if( IsFaxLogPollingTurnedOn( device.DeviceIdentifier ) )
			{
				RegisterForFaxLogNotifications(device);
			}
		}

		/// <summary>Gets fax data folder name.</summary>
		/// <param name="devRef">Device identifier.</param>
		/// <param name="pathElement">File name element like "fax" or "overlay".</param>
		/// <returns>The full name of the fax folder.</returns>
		private string GetFaxDataPath( string devRef, string pathElement )
		{
			StringBuilder sbFaxLogFolder = GetPersistenceDirectory();
			// The element "fax" with identifier "D1" gives <settings folder>\fax_D1.
			sbFaxLogFolder.Append(Path.DirectorySeparatorChar).Append(pathElement).Append('_').Append(devRef);

			string faxLogFolder = sbFaxLogFolder.ToString();
		    if (!Directory.Exists(faxLogFolder))
		    {
			    Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(faxLogFolder);
		    }
		    return faxLogFolder;
		}

		/// <summary>
		/// Register for fax log notifications.
		/// </summary>
		/// <param name="device">The printer.</param>
		public void RegisterForFaxLogNotifications(DeviceAPI.ClientDevice device)
		{
			FaxLogSettings fls = GetSettings(device.PortName);

			if (!fls.RegisteredForFaxLogNotifications)
			{
				Com.HP.App.Alerts.StateManager mgr = _alertsModule.GetMasterManager;
				Com.HP.App.Alerts.StateDevice stateDev = mgr.GetStateDevice(device.PortName);
				// With no state device yet, the settings create a timer instead. Polling is
				// persisted as on only once the event is actually hooked.
				if (stateDev == null)
				{
					fls.CreateStateDeviceTimer(this, mgr, device);
				}
				else
				{
					stateDev.FaxLogChangedEvent +=new Com.HP.App.Alerts.StateDevice.FaxLogChangedEventHandler(this.OnFaxLogChangedEvent);

					Com.HP.App.HPTools.PersistedBoolean FaxLogOn = new Com.HP.App.HPTools.PersistedBoolean(true);
					Com.HP.App.HPTools.PersistenceManager.SetObject(device.DeviceIdentifier, FaxConstants.FaxLogPolling, FaxLogOn);

					fls.RegisteredForFaxLogNotifications = true;
				}
			}
		}

		/// <summary>
		/// Unregister from fax log notifications.
		/// </summary>
		/// <param name="device">The printer.</param>
		protected void UnregisterForFaxLogNotifications(DeviceAPI.ClientDevice device)
		{
			FaxLogSettings fls = GetSettings(device.PortName);
			// Unhooking also persists polling as off, so it stays off when the device is processed
			// again.
			if (fls.RegisteredForFaxLogNotifications)
			{
				Com.HP.App.Alerts.StateManager mgr = _alertsModule.GetMasterManager;
				Com.HP.App.Alerts.StateDevice stateDev = mgr.GetStateDevice(device.PortName);

				stateDev.FaxLogChangedEvent -=new Com.HP.App.Alerts.StateDevice.FaxLogChangedEventHandler(this.OnFaxLogChangedEvent);

				Com.HP.App.HPTools.PersistedBoolean FaxLogOn = new Com.HP.App.HPTools.PersistedBoolean(false);
				Com.HP.App.HPTools.PersistenceManager.SetObject(device.DeviceIdentifier, FaxConstants.FaxLogPolling, FaxLogOn);

				fls.RegisteredForFaxLogNotifications = false;
			}
		}

		/// <summary>
		/// Check if the fax log should be polled.
		/// </summary>
		/// <param name="devRef">Device identifier of the printer.</param>
		/// <returns>Returns true is fax log is polled/updated.</returns>
		public bool IsFaxLogPollingTurnedOn(string devRef)
		{
			// The first query for a device stores off, so polling starts disabled.
			Com.HP.App.HPTools.PersistedBoolean FaxLogOn = (Com.HP.App.HPTools.PersistedBoolean)Com.HP.App.HPTools.PersistenceManager.GetObject(
				devRef, FaxConstants.FaxLogPolling);

			// If not set yet, let's default to off (false/UnRegistered).
			if ( FaxLogOn == null )
			{
				FaxLogOn = new Com.HP.App.HPTools.PersistedBoolean(false);
				Com.HP.App.HPTools.PersistenceManager.SetObject(devRef, FaxConstants.FaxLogPolling, FaxLogOn);
				return false;
			}
			else
			{
				if ( FaxLogOn.BooleanValue == true )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Set fax log polling state.
		/// </summary>
		/// <param name="device">Device being polled.</param>
		/// <param name="onOff">True to turn on.</param>
		public void SetFaxLogPollingState(DeviceAPI.ClientDevice device, bool onOff)
		{
			if( onOff )
			{
				RegisterForFaxLogNotifications(device);
			}
			else
			{
				UnregisterForFaxLogNotifications(device);
			}
		}

		/// <summary>
		/// Return file filter associated w/ device.
		/// </summary>
		/// <param name="devRef">device identifier</param>
		/// <returns></returns>
		public string SupportedImgTypes(string devRef)
		{
			FaxLogSettings fls = GetSettings(devRef);

			return fls.Filter;
		}

		/// <summary>
		/// Add fax log entry.
		/// </summary>
		/// <param name="device">The printer.</param>
		/// <param name="logEntry">FaxLogEntry to be added.</param>
		/// <returns>timedate key of the stored entry</returns>
		public string AddFaxLogEntry(DeviceAPI.ClientDevice device, FaxLogEntry logEntry)
		{
			string result = null;

			FaxLogSettings fls = GetSettings(device.PortName);

			// The normal case is that the device fax log has been obtained via auto-online,
			// manual refresh, etc..., and the new event's corresponding entry is already in
			// the cached fax log.
			FaxLogEntry devFaxLogEntry = GetDeviceFaxLogEntryByID(fls, logEntry.DeviceFaxLogID);
			if (devFaxLogEntry == null)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.AddFaxLogEntry({0}), logEntry ID, {1}, did not exist in cached device fax log.  getting new fax log from device...", 3,
					device.PortName, logEntry.DeviceFaxLogID);
				// A miss refreshes the cached device log once and looks again.
				fls.DeviceFaxLog = GetDeviceFaxLog(device, fls, true);
				devFaxLogEntry = GetDeviceFaxLogEntryByID(fls, logEntry.DeviceFaxLogID);
			}

			if (devFaxLogEntry != null)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.AddFaxLogEntry({0}), logEntry ID, {1}, matches devFaxLogEntry ID: {2}", 3,
					device.PortName, logEntry.DeviceFaxLogID, devFaxLogEntry.DeviceFaxLogID);

				// The device fields, TimeDate included, overwrite the new entry's, so it is stored
				// under the device's time-date key. File reference, read flag and master host stay
				// as given.
				SynchronizeFaxLogEntryFields(devFaxLogEntry, logEntry);
				
				// Save new fax job with the timedate key we have instead of using the timing from device default
				fls.LocalFaxLog[logEntry.TimeDate] = logEntry;
				StoreFaxLogLocally(device.DeviceIdentifier, fls.LocalFaxLog);
				result = logEntry.TimeDate;
			}
			else
			{
				// return a dummy entry
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.AddFaxLogEntry({0}), logEntry ID, {1}, not found in cached device fax log or refreshed device fax log.  creating dummy entry.", 3,
					device.PortName, logEntry.DeviceFaxLogID);

				// Without a device entry, the key is the current local time as 14 digits.
				logEntry.TimeDate = DateTime.Now.ToString("yyyyMMddHHmmss");
				fls.LocalFaxLog[logEntry.TimeDate] = logEntry;
				StoreFaxLogLocally(device.DeviceIdentifier, fls.LocalFaxLog);
				result = logEntry.TimeDate;
			}

			return result;
		}

		private FaxLogEntry GetLocalFaxLogEntryByTimeDate(FaxLogSettings fls, string timeDateFaxLogKey)
		{
			if (fls.LocalFaxLog != null && fls.LocalFaxLog.ContainsKey(timeDateFaxLogKey))
			{
				return (FaxLogEntry)fls.LocalFaxLog[timeDateFaxLogKey];
			}
			return null;
		}

		private FaxLogEntry GetDeviceFaxLogEntryByID(FaxLogSettings fls, string logID)
		{
			if (fls != null && fls.DeviceFaxLog != null && fls.DeviceFaxLog.Values != null)
			{
				foreach (FaxLogEntry logEntry in fls.DeviceFaxLog.Values)
				{
					// Every cached device entry must have a non-null DeviceFaxLogID.
					if (logEntry.DeviceFaxLogID.Equals(logID))
					{
						return logEntry;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Set a fax log entry as "read"
		/// </summary>
		/// <param name="device">device to set the fax entry status on</param>
		/// <param name="timeDateFaxLogKey">the fax log entry to set to read</param>
		/// <returns></returns>
		public FaxLogEntry SetFaxLogEntryAsRead(DeviceAPI.ClientDevice device, string timeDateFaxLogKey)
		{
			FaxLogSettings fls = GetSettings(device.PortName);
			FaxLogEntry logEntry = GetFaxLogEntry(device.PortName, timeDateFaxLogKey);
			
			if (logEntry != null)
			{
				// Read state lives only in the local log, and device syncs never overwrite it.
				logEntry.FaxReadFlag = true;
				StoreFaxLogLocally(device.DeviceIdentifier, fls.LocalFaxLog);
			}

			return logEntry;
		}

		/// <summary>
		/// Get a FaxLogEntry specific to a device
		/// </summary>
		/// <param name="devRef">device</param>
		/// <param name="timeDateFaxLogKey">the fax log entry (key is timedate) to get</param>
		/// <returns></returns>
		public FaxLogEntry GetFaxLogEntry(string devRef, string timeDateFaxLogKey)
		{
			FaxLogSettings fls = GetSettings(devRef);
			FaxLogEntry result = GetLocalFaxLogEntryByTimeDate(fls, timeDateFaxLogKey);
			return result;
		}

		/// <summary>
		/// Update the file reference for a specific fax job
		/// </summary>
		/// <param name="device">device that has the file</param>
		/// <param name="timeDateFaxLogKey">hashtable key of the fax job whose file to update</param>
		/// <param name="fileReference">the new file locaion</param>
		public void UpdateFileReference(DeviceAPI.ClientDevice device, string fileReference, string timeDateFaxLogKey)
		{
			FaxLogSettings fls = GetSettings(device.PortName);
			FaxLogEntry logEntry = GetLocalFaxLogEntryByTimeDate(fls, timeDateFaxLogKey);

			if (logEntry != null)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor: UpdateFileReference({0}), updating file reference to: {1}", 5, device.PortName, fileReference);
				logEntry.FileReference = fileReference;
				StoreFaxLogLocally(device.DeviceIdentifier, fls.LocalFaxLog);
			}
			else
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor: UpdateFileReference({0}), fax log entry NOT found", 5, device.PortName);
			}
		}

		/// <summary>
		/// Get base fax log folder name for this device.
		/// </summary>
		/// <param name="devRef">DeviceReference.</param>
		/// <returns>Fax data base folder.</returns>
		public string FaxLogFolder(string devRef)
		{
			FaxLogSettings fls = GetSettings(devRef);
			return fls.FaxDataFolder;
		}

		/// <summary>
		/// Get the fax log.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="update">True causes the system to poll the printer.</param>
		/// <returns>Fax Log hashtable.</returns>
		public Hashtable GetFaxLog(DeviceAPI.ClientDevice device, bool update)
		{
			FaxLogSettings fls = GetSettings(device.PortName);
			fls.DeviceFaxLog = GetDeviceFaxLog(device, fls, update);
			// Merging happens only on an update that reached the device. A failed poll leaves the
			// local log as it was.
			if (update && fls.DeviceFaxLog != null && fls.LastError == null)
			{
				SynchronizeLocalDeviceFaxLogs(device, fls);
			}

			return fls.LocalFaxLog;
		}

		/// <summary>
		/// Get local copy of fax log.
		/// </summary>
		/// <param name="devRef">DeviceReference</param>
		/// <returns>Local fax log; the cached one if the stored copy cannot be read.</returns>
		protected Hashtable GetLocalFaxLog( string devRef, FaxLogSettings fls, bool update )
		{
			// Without update, or when the file is missing or unreadable, the cached log is
			// returned.
			Hashtable localFaxLog = fls.LocalFaxLog;

			if (update)
			{
				IFormatter deserializer = new SoapFormatter();
				// Only the fax log's own types may come back from the file.
				deserializer.Binder = new FaxLogBinder();
				Stream deserializerStream = null;

				try
				{
					StringBuilder sbPersistenceFile = GetPersistenceDirectory();
					// An identifier "a.b" reads <settings folder>\a_b_FaxLog.bin.
					sbPersistenceFile.Append( "\\" + devRef.Replace('.', '_') + "_FaxLog.bin" );
					Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessFileSecurity(sbPersistenceFile.ToString());
					deserializerStream = new FileStream( sbPersistenceFile.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read );
					localFaxLog = (Hashtable)deserializer.Deserialize(deserializerStream);
				}
				catch (Exception err)
				{
					Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("Persistence file not found: {0}", 1, err.Message);
				}
				finally
				{
					if( deserializerStream != null )
					{
						deserializerStream.Close();
					}
				}
			}

			return localFaxLog;
		}

		/// <summary>
		/// Lets the stored fax log bring back only the types that StoreFaxLogLocally writes.
		/// </summary>
		private sealed class FaxLogBinder : SerializationBinder
		{
			/// <summary>
			/// Any other type in the file throws, and GetLocalFaxLog then keeps the cached log.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Hashtable).FullName)
				{
					return typeof(Hashtable);
				}
				if (typeName == typeof(FaxLogEntry).FullName)
				{
					return typeof(FaxLogEntry);
				}
				throw new SerializationException("FaxLogProcessor: " + typeName + " is no part of a fax log.");
			}
		}

		/// <summary>
		/// Gets the correct full path a fax log entry based on the CSID and timestamp data.
		/// Appends a \\OtherFaxes folder for those without a CSID.
		/// Does not check or try to create the folder.
		/// </summary>
		/// <param name="logEntry">the FaxLogEntry whose details we'll use to checks/create a folder</param>
		/// <returns>returns full path of the created folder OR the logEntry.FileReference if creation did not succeed</returns>
		public string GetNewFaxDataDirectory(FaxLogEntry logEntry)
		{
			string faxCSID = logEntry.FaxNumber;
			string faxTimeDate = logEntry.TimeDate;

			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() originalLogFolder: {0}", 5, logEntry.FileReference);
			// FileReference must end with a separator. "X\F\12_\" loses its last character, the
			// parent "X\F" is kept, and \<CSID>\<TimeDate>\ is appended.
			string originalLogFolder = logEntry.FileReference.Remove(logEntry.FileReference.Length - 1, 1);
			int lastIndex = originalLogFolder.LastIndexOf('\\');
			StringBuilder sbLogFolder = new StringBuilder(originalLogFolder.Substring(0, lastIndex));
			// A blank or whitespace-only CSID goes under OtherFaxes.
			if (faxCSID != null && !faxCSID.Trim().Equals(string.Empty))
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() faxCSID is present", 5);
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append(faxCSID.Trim()).Append(Path.DirectorySeparatorChar).Append(faxTimeDate).Append(Path.DirectorySeparatorChar);
				if (Directory.Exists(sbLogFolder.ToString()))
				{
					Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() returning path: {0}", 5, sbLogFolder.ToString());
					return sbLogFolder.ToString();
				}
			}
			else
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() faxCSID is NOT present", 5);
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append("OtherFaxes").Append(Path.DirectorySeparatorChar).Append(faxTimeDate).Append(Path.DirectorySeparatorChar);
				if (Directory.Exists(sbLogFolder.ToString()))
				{
					Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() returning path: {0}", 5, sbLogFolder.ToString());
					return sbLogFolder.ToString();
				}
			}

			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.GetNewFaxDataDirectory() path did not exist, returning path: {0}", 5, logEntry.FileReference);
			// The folder is only looked up here, never created.
			return logEntry.FileReference;
		}

		/// <summary>
		/// Move the fax log data from original location to new fax log folder location "\Fax\<CSID>\<timeStamp>".
		/// </summary>
		/// <param name="logEntry">the FaxLogEntry whose details we'll use to move/create a folder</param>
		/// <returns>returns full path of the created folder OR the logEntry.FileReference if creation did not succeed</returns>
		public string MoveFaxDataToNewDirectory(FaxLogEntry logEntry)
		{
			string faxCSID = logEntry.FaxNumber;
			string faxTimeDate = logEntry.TimeDate;

			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.MoveDataToNewDirectory() originalLogFolder: {0}", 5, logEntry.FileReference);
			// This takes the same parent folder as GetNewFaxDataDirectory, but the result has no
			// trailing separator.
			string originalLogFolder = logEntry.FileReference.Remove(logEntry.FileReference.Length - 1, 1);
			int lastIndex = originalLogFolder.LastIndexOf(Path.DirectorySeparatorChar);
			StringBuilder sbLogFolder = new StringBuilder(originalLogFolder.Substring(0, lastIndex));
			if (faxCSID != null && !faxCSID.Trim().Equals(string.Empty))
			{
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append(faxCSID.Trim());
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.MoveDataToNewDirectory() faxCSID is present: {0}", 5, sbLogFolder.ToString());
				if (!Directory.Exists(sbLogFolder.ToString()))
				{
					try
					{
						Directory.CreateDirectory(sbLogFolder.ToString());
						Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbLogFolder.ToString());
					}
					catch (Exception err)
					{
						Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.MoveDataToNewDirectory() exception creating folder: {0}.", 5, err.Message);
						// If the CSID folder cannot be created, the fax goes under OtherFaxes.
						sbLogFolder = new StringBuilder(originalLogFolder.Substring(0, lastIndex));
						sbLogFolder.Append(Path.DirectorySeparatorChar).Append("OtherFaxes");
						if (!Directory.Exists(sbLogFolder.ToString()))
						{
							Directory.CreateDirectory(sbLogFolder.ToString());
							Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbLogFolder.ToString());
						}
					}
				}
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append(faxTimeDate);
			}
			else
			{
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append("OtherFaxes");
				if (!Directory.Exists(sbLogFolder.ToString()))
				{
					Directory.CreateDirectory(sbLogFolder.ToString());
					Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbLogFolder.ToString());
				}
				sbLogFolder.Append(Path.DirectorySeparatorChar).Append(faxTimeDate);
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.MoveDataToNewDirectory() faxCSID is NOT present: {0}", 5, sbLogFolder.ToString());
			}

			try
			{
				// A failed move leaves the data where it was and returns the old reference.
				Directory.Move(originalLogFolder, sbLogFolder.ToString());
				Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbLogFolder.ToString());
				return sbLogFolder.ToString();
			}
			catch (Exception err)
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor.MoveDataToNewDirectory() exception: {0}, using {1} folder instead.", 5, err.Message,
					logEntry.FileReference);
				return logEntry.FileReference;
			}
		}

		/// <summary>
		/// Check whether fax is enabled
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public bool IsFaxEnabled(DeviceAPI.ClientDevice device)
		{
			Com.HP.HPXML.XmlObjectManager xom =
				(Com.HP.HPXML.XmlObjectManager)device["XmlObjectManager"];

			if( xom.IsDeviceConnected )
			{
				try
				{
					Mapper.FaxLogElementMapper logMapper =
						(Mapper.FaxLogElementMapper)xom.GetUiElementMapper("FaxLogElementMapper");

					return logMapper.IsFaxEnabled;
				}
				catch( Exception e )
				{
					Com.HP.App.HPTools.HPDebug.DebugOutput
						.WriteLine("FaxLogProcessor: IsFaxEnabled({0}), mapper exception: {1}", 3, device.PortName, e.Message);
				}
			}

			Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine("FaxLogProcessor: IsFaxEnabled(), could not communicate with device", 3);
			return false;
		}

		/// <summary>
		/// Poll the device for updated fax log information
		/// </summary>
		/// <param name="device"></param>
		/// <param name="update"></param>
		/// <returns></returns>
		protected Hashtable GetDeviceFaxLog( DeviceAPI.ClientDevice device, FaxLogSettings fls, bool update )
		{
			// The cached log is returned unless update is set or nothing is cached. LastError is
			// cleared on every call.
			Hashtable faxLog = fls.DeviceFaxLog;
			fls.LastError = null;

			if( update || faxLog == null )
			{
				try
				{
					Com.HP.HPXML.XmlObjectManager xom =
						(Com.HP.HPXML.XmlObjectManager)device["XmlObjectManager"];

					if( xom.IsDeviceConnected )
					{
						faxLog = Hashtable.Synchronized(new Hashtable());
						Mapper.FaxLogElementMapper logMapper =
							(Mapper.FaxLogElementMapper)xom.GetUiElementMapper("FaxLogElementMapper");

						if ( logMapper.IsFaxSupported && logMapper.IsFaxEnabled)
						{
							foreach(Mapper.FaxLogEntry logEntry in logMapper.LogEntries)
							{
								FaxLogEntry faxLogEntry = new FaxLogEntry(logEntry.EntryID.ToString(),
									null, null, logEntry.SessionType, logEntry.TimeDate,
									logEntry.NumPages, logEntry.FaxNumber, logEntry.ResultCode, false,
									null, logEntry.SWFaxLogEntryIDSupported,
									logEntry.SWFaxLogEntryID.ToString(), null, null,
									device.PortName);

								// Entries with the same time-date get distinct keys through
								// NextTimeDate.
								if( faxLog.Contains(faxLogEntry.TimeDate))
								{
									faxLog[NextTimeDate(faxLog, faxLogEntry.TimeDate)] = faxLogEntry;
								}
								else
								{
									faxLog[faxLogEntry.TimeDate] = faxLogEntry;
								}
								_displayJobNumber = logEntry.DisplayJobNumber;
							}
						}
						else // bc FAXLOG Off or not supported on device, stop polling
						{  // turn off alert
							// With fax off or unsupported, the log comes back empty and polling is
							// switched off.
							SetFaxLogPollingState(device, false);
						}
					}
					else
					{
						Com.HP.App.HPTools.HPDebug.DebugOutput
							.WriteLine("FaxLogProcessor: GetDeviceFaxLog(), could not obtain device fax log: {0}", 1, xom.CurrentResponseCode);
						// When disconnected, the cached log is kept and LastError holds the
						// response code.
						fls.LastError = xom.CurrentResponseCode;
					}
				}
				catch( Exception e )
				{
					// Any exception yields an empty log with LastError "904".
					faxLog = Hashtable.Synchronized(new Hashtable());
					fls.LastError = "904";
					Com.HP.App.HPTools.HPDebug.DebugOutput
						.WriteLine("FaxLogProcessor: GetDeviceFaxLog(), Exception: {0}", 1, e.Message);
				}
			}
			return faxLog;
		}

		private string NextTimeDate(Hashtable deviceFaxLog, string timeDate)
		{
			// Widens the key to make room: "100" becomes "100000", then "100001" and so on until a
			// key is free. A 14-digit time-date becomes 17 digits, within the range of long. A
			// non-numeric key throws.
			long nextMS = long.Parse(timeDate);
			nextMS *= 1000;
			while (deviceFaxLog.Contains(nextMS.ToString()))
			{
				nextMS += 1;
			}
			return nextMS.ToString();
		}

		/// <summary>
		/// This routine is called when a polling action is taken against the printer
		/// The purpose of this method is to process polling results and cache data.
		/// </summary>
		/// <param name="device">The printer.</param>
		protected void SynchronizeLocalDeviceFaxLogs(DeviceAPI.ClientDevice device, FaxLogSettings fls)
		{
			// Passing false just returns the DeviceFaxLog that GetFaxLog stored a moment ago, and
			// clears LastError again.
			Hashtable deviceFaxLog = GetDeviceFaxLog(device, fls, false);

			if (IsLocalFaxLogEmpty(fls))
			{
				// An empty local log takes the device log object itself.
				fls.LocalFaxLog = deviceFaxLog;
			}
			else
			{
				// The local log is reloaded from its file before merging; if the file cannot be
				// read, the cached one is used.
				fls.LocalFaxLog = GetLocalFaxLog(device.DeviceIdentifier, fls, true);
				HandlePendingEntries(fls);

				// merge the entries, see if any were sent or received since last time
				if (deviceFaxLog != null && deviceFaxLog.Count > 0 &&
					fls.LocalFaxLog != null && fls.LocalFaxLog.Count > 0)
				{
					// New keys are added. Existing ones get their device fields refreshed and keep
					// their local fields.
					foreach (string timeDateFaxLogKey in deviceFaxLog.Keys)
					{
						if (!fls.LocalFaxLog.Contains(timeDateFaxLogKey))
						{
							fls.LocalFaxLog[timeDateFaxLogKey] = deviceFaxLog[timeDateFaxLogKey];
						}
						else // update device LED field info
						{
							SynchronizeFaxLogEntryFields((FaxLogEntry)deviceFaxLog[timeDateFaxLogKey],
								(FaxLogEntry)fls.LocalFaxLog[timeDateFaxLogKey]);
						}
					}
				}
			}

			StoreFaxLogLocally(device.DeviceIdentifier, fls.LocalFaxLog);
		}

		protected void HandlePendingEntries(FaxLogSettings fls)
		{
			// Entries marked "pending" that the device log no longer holds are dropped. With no
			// device log, nothing is dropped.
			if (fls.LocalFaxLog != null && fls.LocalFaxLog.Count > 0)
            {
				// Clone the LocalFaxLog to work with on the enumerator so we can modify the real copy
				Hashtable localFaxLog = (Hashtable)fls.LocalFaxLog.Clone();
				// The clone is enumerated so that removing from the real log is allowed.
				System.Collections.IEnumerator localFaxLogKeyEnum = localFaxLog.Keys.GetEnumerator();

				while (localFaxLogKeyEnum.MoveNext())
				{
					if (localFaxLogKeyEnum.Current != null)
					{
						string key = (string)localFaxLogKeyEnum.Current;
						FaxLogEntry localLogEntry = localFaxLog[key] as FaxLogEntry;
						if (localLogEntry != null && localLogEntry.ResultCode != null &&
							key != null && localLogEntry.ResultCode.Equals("pending") &&
							fls.DeviceFaxLog != null && !fls.DeviceFaxLog.ContainsKey(key))
						{
							fls.LocalFaxLog.Remove(key);
						}
					}
				}
			}
		}

		/// <summary>
		/// Check if the local fax log is empty
		/// </summary>
		/// <param name="fls"></param>
		/// <returns></returns>
		protected bool IsLocalFaxLogEmpty(FaxLogSettings fls)
		{
			// LocalFaxLog must not be null here.
			if (fls.LocalFaxLog.Count == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Make sure local copy of LED fax log is in sync with physical fax log stored on device.
		/// </summary>
		/// <param name="devEntry"></param>
		/// <param name="localEntry"></param>
		private void SynchronizeFaxLogEntryFields(FaxLogEntry devEntry, FaxLogEntry localEntry)
		{
			// Only device-owned fields are copied. File reference, read flag and master host stay.
			localEntry.DeviceFaxLogID		= devEntry.DeviceFaxLogID;
			localEntry.DeviceAddress		= devEntry.DeviceAddress;
			localEntry.SentFaxFlag			= devEntry.SentFaxFlag;
			localEntry.TimeDate				= devEntry.TimeDate;
			localEntry.NumberOfPages		= devEntry.NumberOfPages;
			localEntry.FaxNumber			= devEntry.FaxNumber;
			localEntry.ResultCode			= devEntry.ResultCode;
			localEntry.SWFaxLogID			= devEntry.SWFaxLogID;
		}

		/// <summary>
		/// Serialize the fax log and store locally.
		/// </summary>
		/// <param name="devRef">Device identifier</param>
		protected void StoreFaxLogLocally( string devRef, Hashtable localFaxLog )
		{
			// Store the cached values locally for future restore in the event printer based Fax Log is not accessible.
			IFormatter serializer = new SoapFormatter();
			Stream serializerStream = null;

			try
			{
				StringBuilder sbPersistenceFile = GetPersistenceDirectory();
				sbPersistenceFile.Append( "\\" + devRef.Replace('.', '_') + "_FaxLog.bin" );
				Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessFileSecurity(sbPersistenceFile.ToString());
				// FileMode.Create truncates, so the whole log is rewritten each time. Failures are
				// only logged.
				serializerStream = new FileStream( sbPersistenceFile.ToString(),
					FileMode.Create, FileAccess.Write, FileShare.None);
				// A plain copy is written rather than a synchronized wrapper, so the file holds
				// only the types FaxLogBinder lets back in.
				serializer.Serialize(serializerStream, new Hashtable(localFaxLog));
			}
			catch( SerializationException serE )
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput
					.WriteLine("FaxLogProcessor: StoreFaxLogLocally() - SerializationException: {0}", 1, serE.Message);
			}
			catch( Exception e )
			{
				Com.HP.App.HPTools.HPDebug.DebugOutput
					.WriteLine("FaxLogProcessor: StoreFaxLogLocally(), {0}", 1, e.Message);
			}
			finally
			{
				if( serializerStream != null )
				{
					serializerStream.Close();
				}
			}
		}

		private static StringBuilder GetPersistenceDirectory()
		{
			// The result is <common application data>\<company folder>\<AppName>\Settings. With
			// AppName unset, that segment is empty.
			StringBuilder sbPersisteneceDir = new StringBuilder(Environment.GetFolderPath(
				Environment.SpecialFolder.CommonApplicationData));
			string applicationName = (string)Preferences.GetValue("AppName");
			if( applicationName == null )
			{
				applicationName = string.Empty;
			}
			string applicationCompany = "\\MellaDor";

			sbPersisteneceDir.Append(applicationCompany);

			// If the company folder is missing, only the deepest folder is passed to
			// SetEveryoneFullAccessDirectorySecurity; otherwise each missing level is passed in
			// turn.
			if (!System.IO.Directory.Exists(sbPersisteneceDir.ToString()))
			{
				sbPersisteneceDir.Append("\\").Append(applicationName).Append("\\").Append("Settings");
				Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbPersisteneceDir.ToString());
			}
			else
			{
				sbPersisteneceDir.Append("\\").Append(applicationName);
				if (!System.IO.Directory.Exists(sbPersisteneceDir.ToString()))
				{
					Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbPersisteneceDir.ToString());
				}

				sbPersisteneceDir.Append("\\").Append("Settings");
				if (!System.IO.Directory.Exists(sbPersisteneceDir.ToString()))
				{
					Com.HP.App.HPTools.OSUtils.SetEveryoneFullAccessDirectorySecurity(sbPersisteneceDir.ToString());
				}
			}

			return sbPersisteneceDir;
		}

		/// <summary>
		/// Set scrubber limits and start timer.
		/// </summary>
		/// <param name="devRef">DeviceReference</param>
		/// <param name="numDays">Maximum number of days allowed for retention.</param>
		/// <param name="numBytes">Maximum number of bytes to hold on to in the Fax data folder.</param>
		public void SetScrubberLimits(string devRef, int numDays, int numBytes)
		{
			FaxLogSettings fls = GetSettings(devRef);
			ScrubberLimits scrubLimits = new ScrubberLimits(numDays, numBytes);

		    // We keep the scrubber going even if no device is online.
			if (fls.ScrubberStarted)
			{
				if (scrubLimits._numBytes == 0 && scrubLimits._numDays == 0)
				{
					StopLogDataScrubber(fls);
				}
				else
				{
					StopLogDataScrubber(fls);
					CreateFaxLogDataScrubber(devRef, fls, scrubLimits);
				}
			}
			else
			{
				CreateFaxLogDataScrubber(devRef, fls, scrubLimits);
			}

			Com.HP.App.HPTools.PersistenceManager.SetObject(
				devRef, FaxConstants.FaxLogScrubber, scrubLimits);
		}

		/// <summary>
		/// Get last scrubber limits.
		/// </summary>
		/// <param name="devRef">DeviceReference</param>
		/// <returns>Last values passed into the SetScrubberLimits routine.</returns>
		public ScrubberLimits ScrubberLimits(string devRef)
		{
			// Null if no limits were ever set or created for the device.
			return (ScrubberLimits)Com.HP.App.HPTools.PersistenceManager.GetObject(
				devRef, FaxConstants.FaxLogScrubber);
		}

		/// <summary>
		/// Create a scrubber to validate and enforce the scrubber limits.
		/// </summary>
		/// <param name="devRef">The reference of the device.</param>
		/// <param name="fls">FaxLogSettings associated w/ device.</param>
		/// <param name="scrubLimits">The limits to enforce.</param>
		protected void CreateFaxLogDataScrubber(string devRef, FaxLogSettings fls, ScrubberLimits scrubLimits )
		{
			fls.ScrubberStarted = false;

			if (scrubLimits != null)
			{
				// Limits of 0 and 0 mean no scrubber.
				if (scrubLimits._numBytes != 0 || scrubLimits._numDays != 0)
				{
					fls.FaxLogDataScrubber = new LogDataScrubber(
						devRef, scrubLimits._numDays, scrubLimits._numBytes, fls.FaxDataFolder, fls.Filter);
					StartLogDataScrubber(fls);
				}
			}
			else
			{
				scrubLimits = (ScrubberLimits)Com.HP.App.HPTools.PersistenceManager.GetObject(devRef, FaxConstants.FaxLogScrubber);
				if (scrubLimits != null)
				{
					if (scrubLimits._numBytes != 0 || scrubLimits._numDays != 0)
					{
						fls.FaxLogDataScrubber = new LogDataScrubber(
							devRef, scrubLimits._numDays, scrubLimits._numBytes, fls.FaxDataFolder, fls.Filter);
						StartLogDataScrubber(fls);
					}
				}
				else
				{
					// The first run on a device persists 0 and 0, so later reads find a limits
					// object.
					scrubLimits = new ScrubberLimits(0, 0);
					Com.HP.App.HPTools.PersistenceManager.SetObject(devRef, FaxConstants.FaxLogScrubber, scrubLimits);
				}
			}
		}

		/// <summary>
		/// Start the scrubber.
		/// </summary>
		/// <param name="fls"></param>
		protected void StartLogDataScrubber(FaxLogSettings fls)
		{
			if( false == fls.ScrubberStarted )
			{
				TimerCallback timerDelegate = new TimerCallback(CheckLogData);
				// The first check runs at once, then repeats with fls.NumMinutes as the timer
				// period. Callbacks run on thread pool threads, not the UI thread.
				fls.ScrubberTimer = new System.Threading.Timer(
					timerDelegate, fls.FaxLogDataScrubber, 0, fls.NumMinutes );
				fls.ScrubberStarted = true;
			}
		}

		/// <summary>
		/// Check the log data call into the scrubber to validate the stored data okay.
		/// </summary>
		/// <param name="logDataScrubber">The log data scrubber we're using.</param>
		protected void CheckLogData( object logDataScrubber )
		{
			LogDataScrubber scrubber = (LogDataScrubber)logDataScrubber;
			// The device must still be in the list under its port name.
			DeviceAPI.ClientDevice dev = _deviceList[scrubber.DeviceReference];
			// Passing false makes the scrubber work from the cached logs without polling the
			// printer.
			scrubber.DeleteOldFaxLogData( GetFaxLog(dev, false) );
		}

		/// <summary>
		/// Stops the timer and clears it out for a later restart if desired.
		/// </summary>
		protected void StopLogDataScrubber(FaxLogSettings fls)
		{
			if( true == fls.ScrubberStarted )
			{
				// Clearing both the timer and the started flag lets StartLogDataScrubber start the
				// scrubber again.
				fls.ScrubberTimer.Dispose();
				fls.ScrubberTimer = null;
				fls.ScrubberStarted = false;
				fls.FaxLogDataScrubber = null;
			}
		}

		/// <summary>
		/// Get last printer based error.  If null, no error.
		/// </summary>
		/// <param name="devRef"></param>
		/// <returns></returns>
		public string LastError(string devRef)
		{
			FaxLogSettings fls = GetSettings(devRef);
			return fls.LastError;
		}

		#endregion // End Protected methods region
		///////////////////////////////////////////////////////
		#region Event Handlers 
		///////////////////////////////////////////////////////
		private void OnFaxLogChangedEvent(string devicePort)
		{
			// The state device reports by port; the log is then polled and merged.
			DeviceAPI.ClientDevice dev = _deviceList[devicePort];
			GetFaxLog(dev, true /* = update */);
		}
		#endregion // End Event Handlers region
		///////////////////////////////////////////////////////

		public bool DisplayJobNumber()
		{
			return _displayJobNumber;
		}
	}
}
