/*
 * Keeps one FaxReceiveSettings per device port name inside this Hashtable, built from the device's
 * live fax state merged with persisted display options. It also attaches per-device event handlers
 * that keep fax upload polling and notifications in step with those settings. InitializeModule
 * takes the enumeration list, the fax log processor and the alerts module from the shared module
 * table, subscribes to device add and remove events, then walks every known device. ProcessDevice
 * is reached from startup, device addition and device reconnection; it reads settings through
 * GetFaxSettings, sets upload polling and attaches state-device handlers. Registered* flags on
 * each settings object guard those handlers against being attached twice. ChangeFaxSettings
 * applies user edits, persists them and writes them to the device, while TurnOffDevicePolling
 * resets a port's entry to all-off, detaches handlers and persists the cleared state.
 */
namespace Com.HP.App.HPFaxUtilities
{
    using Com.HP.App.Alerts;
    using Com.HP.App.HPAppTools;
    using Com.HP.App.HPTools;
    using HPDebug = Com.HP.App.HPTools.HPDebug;
    using Com.HP.App.HPToolkit;
    using Com.HP.App.HPToolkit.HPDevice;
    using Com.HP.HPXML;
    using Com.HP.HPXML.Mapper;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// The module is itself the store: keys are device port names and values are FaxReceiveSettings
    /// objects. As an IStartupModule it is driven by the app controller through InitializeModule
    /// and ShutDown.
    /// </summary>
    public class FaxReceiveSettingsModule : Hashtable, IStartupModule
    {
        #region Private data members
        /// <summary>
        /// Source of ClientDevice objects, indexed by port name and enumerated through DeviceList,
        /// and the raiser of the add and remove events handled below. It is set in
        /// InitializeModule, and every other method assumes it is non-null.
        /// </summary>
        private EnumerateClientDeviceList _deviceList;

        /// <summary>
        /// Starts false in the constructor and is only reported through ModuleDisposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Handed to the incoming-fax factory when upload starts, and told to stop fax log polling
        /// in TurnOffDevicePolling. It may be null; only that stop call checks for it.
        /// </summary>
        private FaxLogProcessor _flp;

        /// <summary>
        /// Supplies the master StateManager, from which per-device StateDevice objects are looked
        /// up so handlers can be attached to their events.
        /// </summary>
        private Com.HP.App.Alerts.InitAlerts _alertsModule;

        #endregion

        #region Public members 
        public FaxReceiveSettingsModule() : base()
        {
            _disposed = false;
        }

        public bool ModuleDisposed
        {
            get { return _disposed; }
        }

        #region IStartupModule Members

        /// <summary>
        /// This method is called by AppController to initialize this module.
        /// </summary>
        /// <param name="modules"></param>
        public void InitializeModule(Hashtable modules)
        {
            // The module table must already hold entries under "Enumeration", "FaxLogProcessor"
            // and "Alerts". A cast throws if an entry has another type, and a missing entry leaves
            // the field null.
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsAttribute: entering constructor...", 3);

            _deviceList = (EnumerateClientDeviceList)modules["Enumeration"];
            _flp = (FaxLogProcessor)modules["FaxLogProcessor"];
            _alertsModule = (InitAlerts)modules["Alerts"];
            
            // Subscribing before the initial enumeration means devices that appear later are
            // handled by OnAddDevice, while devices already listed are handled by
            // EnumerateSettings.
            RegisterForEnumerationChanges();
            
            EnumerateSettings();

            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsAttribute: ...exiting constructor", 3);
        }

        public void ShutDown()
        {
        }

        #endregion
        #endregion

        #region Protected members

		#region Enumeration change support
        /// <summary>
        /// Attaches handlers for devices appearing in and disappearing from the enumeration list.
        /// </summary>
        private void RegisterForEnumerationChanges()
        {
            _deviceList.ClientEnumerationAdditionEvent += new DeviceEnumAddEventHandler(OnAddDevice);

            _deviceList.ClientEnumerationRemoveEvent += new DeviceEnumRemoveEventHandler(OnRemoveDevice);
        }

        /// <summary>
        /// Removal with fresh delegate instances works because delegate equality compares target
        /// and method, so these detach the handlers added above.
        /// </summary>
        private void UnregisterForEnumChanges()
        {
            _deviceList.ClientEnumerationAdditionEvent -= new DeviceEnumAddEventHandler(OnAddDevice);

            _deviceList.ClientEnumerationRemoveEvent -= new DeviceEnumRemoveEventHandler(OnRemoveDevice);
        }

        #region Eventhandlers

        /// <summary>
        /// Looks up the device that was just added, subscribes to its connect and disconnect events
        /// and processes it. Any settings already held under its port name are passed along as the
        /// saved settings. Exceptions are logged and swallowed so they do not propagate back to the
        /// enumeration list that raised the event.
        /// </summary>
        private void OnAddDevice(Object sender, DevEnumEventArgs e)
        {
            try
            {
                ClientDevice device = _deviceList[e.PortName];
                // A full snapshot is built just to read one entry. For a port never seen before
                // the lookup yields null, which sends ProcessDevice down its first-registration
                // path.
                Hashtable allSettings = GetAllDeviceSettings();
                FaxReceiveSettings frs = (FaxReceiveSettings)allSettings[device.PortName];
                RegisterForDeviceCommunicationChanges(device);
                ProcessDevice(device, frs);
            }
            catch(Exception ex)
            {
                HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.OnAddDevice() Exception occurred: {0}", 1, ex.Message);
            }            
        }

        /// <summary>
        /// Drops only the cached settings for the port; handlers on the device and its state device
        /// are not touched here. Removing a key that is absent is a no-op for Hashtable.
        /// </summary>
        private void OnRemoveDevice(Object sender, DevEnumEventArgs e)
        {
            try
            {
                Remove(e.PortName);
            }
            catch (Exception ex)
            {
                HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.OnRemoveDevice() Exception occurred: {0}", 1, ex.Message);
            }
        }

        /// <summary>
        /// Subscribes to the device's XmlObjectManager so that a reconnect reprocesses the device
        /// and a disconnect stops upload. It is called once per device, from EnumerateSettings and
        /// from OnAddDevice; a second call for the same device would attach both handlers again.
        /// </summary>
        private void RegisterForDeviceCommunicationChanges(ClientDevice device)
        {
            // Use 'XmlObjectManager' to determine when the device has connected/disconnected.
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.RegisterForDeviceCommunicationChanges({0}): registering for device connected and device disconnected events", 3, device.PortName);
            XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];

            // Register for printer communication change events.
            xom.DeviceConnected += new XmlObjectManager.DeviceConnectedEventHandler(DeviceConnected);

            xom.DeviceDisconnected += new XmlObjectManager.DeviceDisconnectedEventHandler(DeviceDisconnected);
        }
        #endregion
		#endregion
        
        /// <summary>
        /// The entries are snapshotted before Clear, so saved Registered* flags survive the rebuild
        /// and ProcessDevice can tell devices it has already registered from new ones. A device
        /// that is disconnected, or whose fax is unsupported or disabled, is not re-added after the
        /// clear.
        /// </summary>
        protected void EnumerateSettings()
        {
            Hashtable allSettings = GetAllDeviceSettings();
            Clear();

            Hashtable devList = _deviceList.DeviceList;
            FaxReceiveSettings frs;

            // Iterates the enumeration list's values, so every known device gets connect and
            // disconnect handlers even if it is offline right now.
            foreach(ClientDevice device in devList.Values)
            {
                frs = (FaxReceiveSettings)allSettings[device.PortName];
                RegisterForDeviceCommunicationChanges(device);
                ProcessDevice(device, frs);
            }
        }

        /// <summary>
        /// Refreshes one device's entry, and does nothing unless the device is connected and
        /// reports fax both supported and enabled. savedSettings is the entry held before this
        /// call, or null for a port never processed, and it decides whether first-time
        /// registrations run.
        /// </summary>
        public void ProcessDevice(ClientDevice device, FaxReceiveSettings savedSettings)
        {
            XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];

            if (xom.IsDeviceConnected)
            {
                try
                {
                    // The cast throws if the mapper returned is of another type. The catch below
                    // logs it and leaves the port's entry as it was.
                    FaxUploadElementMapper feMapper = (FaxUploadElementMapper)xom.GetUiElementMapper("FaxUploadElementMapper");

                    if (feMapper.IsFaxSupported && feMapper.IsFaxEnabled)
                    {
                        string error;
                        // GetFaxSettings returns the object already held for this port if there is
                        // one. After DeviceConnected frs is therefore the same instance as
                        // savedSettings; after EnumerateSettings has cleared the table it is a
                        // fresh object. The error code is not used here.
                        FaxReceiveSettings frs = GetFaxSettings(device, out error);

                        // Registration work runs only when at least one receive or notification
                        // option is on. Otherwise the settings are still stored, but no handlers
                        // are attached.
                        if (frs.ReceiveToPC || frs.DisplayMsgWhenFaxPrinted || frs.DisplayMsgWhenFaxUploaded || frs.DisplayMsgWhenFaxActivity)
                        {
                            // If received the settings from hashtable we need to retain
                            // the state to avoid duplicate registration.
                            SetFaxUploadPollingState(device, frs);
                            RegisterForMsgDisplayWhenFaxPrinted(device.PortName, frs);
                            
                            // When saved settings exist, the polling shut-off and master-host
                            // handlers were attached on an earlier pass, so only their flags are
                            // carried over and no handlers are attached again.
                            if (savedSettings != null)
                            {
                                // pick settings from hashtable & update latest info
                                frs.RegisteredToShutOffPolling = savedSettings.RegisteredToShutOffPolling;
                                frs.RegisteredForFaxMasterHostChange = savedSettings.RegisteredForFaxMasterHostChange;
                                frs.RegisteredToDisplayMsgWhenFaxPrinted = savedSettings.RegisteredToDisplayMsgWhenFaxPrinted;

                                //Allowing to register of pollingShutOff for first time only
                                //because pollingShutoff should not be registered again 
                                //from fax activity logging dialog.
                            }
                            else
                            {
                                // First pass for this port. The polling shut-off handler is
                                // attached, and the master-host-change handler is attached only
                                // when this computer is the configured upload host.
                                RegisterForPollingShutOff(device.PortName, frs);
                            
                                if (IsMasterHost(device.PortName, frs))
                                {
                                    RegisterForFaxMasterHostChanged(device.PortName, frs);
                                }
                            }

                            // Runs on both paths. Its own RegisteredForFaxForwardEnabled flag
                            // keeps it from attaching twice to the same settings object.
                            RegisterForFaxForwardEnabled(device.PortName, frs);
                        }

                        // Stores frs even when no option is enabled, replacing any earlier object
                        // for the port.
                        AddSettings(device.PortName, frs);
                    }
                }
                catch(Exception ex)
                {
                    HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.ProcessDevice(), exception: {0}", 3, ex.Message);
                }
            }
        }

        /// <summary>
        /// Attaches OnFaxPrintedEvent only when the option is on and no handler is attached yet. If
        /// the alerts manager has no StateDevice for the port, this module and the manager are
        /// handed to frs.CreateStateDeviceTimer instead, and the flag stays false so a later call
        /// can still attach.
        /// </summary>
        private void RegisterForMsgDisplayWhenFaxPrinted(string devRef, FaxReceiveSettings frs)
        {
            if (frs.DisplayMsgWhenFaxPrinted && !frs.RegisteredToDisplayMsgWhenFaxPrinted)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devRef);

                if (sDevice == null)
                {
                    frs.CreateStateDeviceTimer(this, master);
                }
                else
                {
                    sDevice.FaxPrintedEvent += new StateDevice.FaxPrintedEventHandler(OnFaxPrintedEvent);
                    frs.RegisteredToDisplayMsgWhenFaxPrinted = true;
                }
            }
        }

        /// <summary>
        /// Mirror of the registration above: it detaches only when the option has been turned off
        /// while a handler is still attached. TurnOffDevicePolling clears DisplayMsgWhenFaxPrinted
        /// first so that this condition can hold.
        /// </summary>
        private void UnRegisterForMsgDisplayWhenFaxPrinted(string devRef, FaxReceiveSettings frs)
        {
            if (!frs.DisplayMsgWhenFaxPrinted && frs.RegisteredToDisplayMsgWhenFaxPrinted)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devRef);
                sDevice.FaxPrintedEvent -= new StateDevice.FaxPrintedEventHandler(OnFaxPrintedEvent);
                frs.RegisteredToDisplayMsgWhenFaxPrinted = false;
            }
        }

        /// <summary>
        /// The sender is the device's XmlObjectManager. Its Device is reprocessed with the
        /// currently held entry as the saved settings, so flags set on earlier passes keep handlers
        /// from being attached again.
        /// </summary>
        private void DeviceConnected(object sender, EventArgs e)
        {
            XmlObjectManager xom = (XmlObjectManager)sender;
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.DeviceConnected({0}): device connected.", 3, xom.Device.PortName);

            Hashtable allSettings = GetAllDeviceSettings();
            FaxReceiveSettings frs = (FaxReceiveSettings)allSettings[xom.Device.PortName];            
            ProcessDevice(xom.Device, frs);
        }

        /// <summary>
        /// Stops upload for a device that goes offline without touching the persisted settings.
        /// Clearing ReceiveToPC makes IsMasterHost false, so SetFaxUploadPollingState takes the
        /// TurnOffFaxUpload branch. A port with no entry is ignored.
        /// </summary>
        private void DeviceDisconnected(object sender, EventArgs e)
        {
            XmlObjectManager xom = (XmlObjectManager)sender;
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule.DeviceDisconnected({0}): device disconnected.", 3, xom.Device.PortName);

            Hashtable allSettings = GetAllDeviceSettings();
            FaxReceiveSettings frs = (FaxReceiveSettings)allSettings[xom.Device.PortName];
            if (frs == null)
            {
                return;
            }
            frs.ReceiveToPC = false;
            frs.MasterHostID = null;
            SetFaxUploadPollingState(xom.Device, frs);
        }

        /// <summary>
        /// Returns a new Hashtable with the same keys and the same settings objects (references,
        /// not copies). Callers can therefore Clear this table and still read the old entries, and
        /// any change made through a returned object also changes the stored one.
        /// </summary>
        protected Hashtable GetAllDeviceSettings()
        {
            Hashtable allSettings = new Hashtable();

            foreach (string key in this.Keys)
            {
                allSettings[key] = GetSettings(key);
            }

            return allSettings;
        }

        /// <summary>
        /// Overwrites any existing entry for the address.
        /// </summary>
        protected void AddSettings(string deviceAddress, FaxReceiveSettings faxRecSettings)
        {
            this[deviceAddress] = faxRecSettings;
        }

        /// <summary>
        /// Returns null for an address with no entry.
        /// </summary>
        protected FaxReceiveSettings GetSettings(string deviceAddress)
        {
            return (FaxReceiveSettings)this[deviceAddress];
        }

        /// <summary>
        /// Writes one receive mode to the device, chosen in priority order: forwarding wins over
        /// upload, and with neither set the device is put back to printing. For example, FaxForward
        /// true and ReceiveToPC true calls only SetFaxForwardEnabled. error ends as the manager's
        /// CurrentResponseCode, or as "904" when a mapper call throws. A disconnected device gets
        /// no writes but still returns CurrentResponseCode.
        /// </summary>
        protected void SetDeviceSettings(ClientDevice theDevice, FaxReceiveSettings frs, string password, out string error)
        {
            error = null;
            XmlObjectManager xom = (XmlObjectManager)theDevice["XmlObjectManager"];

            if (xom.IsDeviceConnected)
            {
                try
                {
                    FaxReceiveElementMapper mapper = (FaxReceiveElementMapper)xom.GetUiElementMapper("FaxReceiveElementMapper");

                    if (mapper.IsFaxSupported && mapper.IsFaxEnabled)
                    {
                        // The password is set on the manager before any write.
                        // TurnOffDevicePolling passes null here.
                        xom.Password = password;

                        if (frs.FaxForward) // Fax Forward Enabled
                        {
                            mapper.SetFaxForwardEnabled(frs.FaxForwardNumber);
                        }
                        else if (frs.ReceiveToPC) // Fax Upload Enabled
                        {
                            mapper.SetFaxUploadEnabled(frs.MasterHostID);

                            // In upload mode the forward number is still pushed to the device,
                            // even though forwarding itself is off.
                            mapper.FaxForwardNumber = frs.FaxForwardNumber;
                        }
                        else	// Fax to Print default state.
                        {
                            mapper.SetFaxToPrint();
                        }
                    }
                }
                catch(Exception ex)
                {
                    HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule: SetDeviceSettings({0}), mapper exception: {1}", 3, theDevice.PortName, ex.Message);
                    error = "904";
                    return;
                }                
            }
            error = xom.CurrentResponseCode;
        }

        /// <summary>
        /// Copies the edited values into the held entry, so an entry for the port must already
        /// exist. It then either re-registers handlers, sets polling state and persists, or, when
        /// every option is off, resets the device through TurnOffDevicePolling. The final device
        /// write uses changedFrs rather than the held entry.
        /// </summary>
        public void ChangeFaxSettings(ClientDevice device, FaxReceiveSettings changedFrs, string password, out string error)
        {
            error = null;
            FaxReceiveSettings frs = GetSettings(device.PortName);
            SynchronizeFaxReceiveSettings(frs, changedFrs);
            
            // ReceiveToPC alone counts only when a master host is named. For example, ReceiveToPC
            // true, MasterHostID null and all display flags false matches neither branch. In that
            // case nothing is registered, persisted or turned off, and only the device write below
            // runs.
            if ((frs.ReceiveToPC && (frs.MasterHostID != null)) || frs.DisplayMsgWhenFaxPrinted
                || frs.DisplayMsgWhenFaxUploaded || frs.DisplayMsgWhenFaxActivity)
            {
                RegisterForMsgDisplayWhenFaxPrinted(device.PortName, frs);
                
                if (IsMasterHost(device.PortName, frs))
                {
                    RegisterForFaxMasterHostChanged(device.PortName, frs);
                }
                
                SetFaxUploadPollingState(device, frs);
                RegisterForPollingShutOff(device.PortName, frs);
                RegisterForFaxForwardEnabled(device.PortName, frs);
                // Persistence happens only on this branch; TurnOffDevicePolling persists its own
                // cleared state.
                PersistenceManager.SetObject(device.PortName, "FaxReceiveSettings", frs);
            }
            else if ((!frs.ReceiveToPC)  && (!frs.DisplayMsgWhenFaxPrinted) 
                && (!frs.DisplayMsgWhenFaxUploaded) && (!frs.DisplayMsgWhenFaxActivity))
            {
                // Passing false twice keeps fax log polling running and lets TurnOffDevicePolling
                // write print mode to the device. The write below then applies changedFrs, and
                // that is what the device ends up with.
                TurnOffDevicePolling(device.PortName, false, false);
            }
            
            SetDeviceSettings(device, changedFrs, password, out error);
        }

        /// <summary>
        /// Copies every user-editable field. The Registered* flags, FaxEnabled and
        /// ReceiveToPCSupported on the local object keep their values, so the existing handler
        /// bookkeeping stays valid.
        /// </summary>
        protected void SynchronizeFaxReceiveSettings(FaxReceiveSettings localFrs, FaxReceiveSettings changedFrs)
        {
            localFrs.ReceiveToPC = changedFrs.ReceiveToPC;
            localFrs.FaxForward = changedFrs.FaxForward;
            localFrs.FaxForwardNumber = changedFrs.FaxForwardNumber;
            localFrs.MasterHostID = changedFrs.MasterHostID;
            localFrs.DisplayMsgWhenFaxActivity = changedFrs.DisplayMsgWhenFaxActivity;
            localFrs.DisplayMsgWhenFaxPrinted = changedFrs.DisplayMsgWhenFaxPrinted;
            localFrs.DisplayMsgWhenFaxUploaded = changedFrs.DisplayMsgWhenFaxUploaded;
            localFrs.DisplayMsgWhenFaxReceived = changedFrs.DisplayMsgWhenFaxReceived;
            localFrs.Initialized = changedFrs.Initialized;
        }

        /// <summary>
        /// Returns the held entry for the port, creating and storing one on first use with display
        /// options taken from persistence. The device's current receive mode is then read over it,
        /// and error comes from GetDeviceSettings.
        /// </summary>
        public FaxReceiveSettings GetFaxSettings(ClientDevice theDevice, out string error)
        {
            FaxReceiveSettings frs = GetSettings(theDevice.PortName);		// First check local memory (this hashtable).
            
            if (frs == null)    // If not in memory (a new devices were added in local memory)
            {
                frs = new FaxReceiveSettings(theDevice);
                AddSettings(theDevice.PortName, frs);                       // simply add the fax receive settings into local memory (this hashtable).
                GetLocalStoredSettings(theDevice, frs, false);              // display settings, not device settings, hence pass false.
            }
            
            GetDeviceSettings(theDevice, frs, out error);      

            return frs;
        }

        /// <summary>
        /// Overwrites frs with what the device reports. When the device is offline, or a mapper
        /// call throws, the receive-mode fields fall back to the persisted copy instead. If fax is
        /// unsupported nothing changes. If fax upload is unsupported, ReceiveToPCSupported and
        /// ReceiveToPC keep their previous values.
        /// </summary>
        protected void GetDeviceSettings(ClientDevice theDevice, FaxReceiveSettings frs, out string error)
        {
            error = null;
            XmlObjectManager xom = (XmlObjectManager)theDevice["XmlObjectManager"];

            if (xom.IsDeviceConnected)
            {
                try
                {
                    FaxReceiveElementMapper mapper = (FaxReceiveElementMapper)xom.GetUiElementMapper("FaxReceiveElementMapper");

                    if (mapper.IsFaxSupported)
                    {
                        if (mapper.IsFaxEnabled)
                        {
                            frs.FaxEnabled = true;
                            
                            if (mapper.IsFaxForwardEnabled)
                            {
                                frs.FaxForward = true;
                                frs.FaxForwardNumber = mapper.FaxForwardNumber;
                            }
                            else
                            {
                                frs.FaxForward = false;
                                frs.FaxForwardNumber = null;
                            }
                            
                            if (mapper.IsFaxUploadSupported)
                            {
                                frs.ReceiveToPCSupported = true;

                                if (mapper.IsFaxUploadEnabled)
                                {
                                    frs.ReceiveToPC = true;
                                    frs.MasterHostID = mapper.FaxMasterHostname;
                                }
                                else
                                {
                                    // With upload off on the device, the host is cleared so
                                    // IsMasterHost is false, and SetFaxUploadPollingState then
                                    // stops any local upload.
                                    frs.ReceiveToPC = false;
                                    frs.MasterHostID = null;
                                    SetFaxUploadPollingState(theDevice, frs);
                                }
                            }
                        }
                        else
                            frs.FaxEnabled = false;
                    }
                }
                catch(Exception ex)
                {
                    HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule: GetDeviceSettings({0}), mapper exception: {1}", 3, theDevice.PortName, ex.Message);
                    error = "904";
                    // error is set before the fallback, so the caller still sees the failure even
                    // though frs now holds the persisted values.
                    GetLocalStoredSettings(theDevice, frs, true);
                }                
            }
            else
            {
                error = xom.CurrentResponseCode;
                GetLocalStoredSettings(theDevice, frs, true);
            }            
        }

        /// <summary>
        /// Display options always come from persistence, or are all cleared when nothing is stored.
        /// Receive-mode fields are copied only when usePersistedDeviceSettings is true. Initialized
        /// is set to true at the end in every case, overriding any stored value copied above.
        /// </summary>
        protected void GetLocalStoredSettings(ClientDevice theDevice, FaxReceiveSettings frs, bool usePersistedDeviceSettings)
        {            
            FaxReceiveSettings storedFRS = (FaxReceiveSettings)PersistenceManager.GetObject(theDevice.PortName, "FaxReceiveSettings");
            
            if (storedFRS != null)
            {
                frs.DisplayMsgWhenFaxPrinted = storedFRS.DisplayMsgWhenFaxPrinted;
                frs.DisplayMsgWhenFaxUploaded = storedFRS.DisplayMsgWhenFaxUploaded;
                frs.DisplayMsgWhenFaxActivity = storedFRS.DisplayMsgWhenFaxActivity;
                frs.DisplayMsgWhenFaxReceived = storedFRS.DisplayMsgWhenFaxReceived;

                if (usePersistedDeviceSettings)
                {
                    frs.FaxForward = storedFRS.FaxForward;
                    frs.FaxForwardNumber = storedFRS.FaxForwardNumber;
                    frs.ReceiveToPC = storedFRS.ReceiveToPC;
                    frs.MasterHostID = storedFRS.MasterHostID;
                    frs.Initialized = storedFRS.Initialized;
                }
            }
            else
            {
                frs.DisplayMsgWhenFaxPrinted = false;
                frs.DisplayMsgWhenFaxUploaded = false;
                frs.DisplayMsgWhenFaxActivity = false;
                frs.DisplayMsgWhenFaxReceived = false;
            }

            frs.Initialized = true;
        }

        /// <summary>
        /// Rejects two combinations: upload together with forwarding, and upload without a
        /// non-empty master host. For example, ReceiveToPC true, FaxForward false and MasterHostID
        /// "" returns false. ReceiveToPC false returns true whatever the other fields hold.
        /// </summary>
        protected bool IsLegalFaxReceiveState(FaxReceiveSettings frs)
        {
            if ((frs.ReceiveToPC && frs.FaxForward)
                || (frs.ReceiveToPC && ((frs.MasterHostID == null) || (frs.MasterHostID.Equals(string.Empty)))))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when upload is on and the master host ID equals this computer's name joined to the
        /// port by an underscore, compared case-insensitively. For example, computer BOX and port
        /// USB1 give the candidate "BOX_USB1", which matches a stored "box_usb1".
        /// </summary>
        private bool IsMasterHost(string devAddress, FaxReceiveSettings frs)
        {
            if (frs.ReceiveToPC && (frs.MasterHostID != null))
            {
                string cmptrName = AppUtilities.ComputerName + "_" + devAddress;

                if (String.Compare(cmptrName, frs.MasterHostID, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Drives the device's incoming-fax factory. When this computer is the master host, upload
        /// is started with the host ID, the state manager, the fax log processor and the
        /// upload-message option; otherwise upload is turned off. Callers stop upload by clearing
        /// ReceiveToPC or MasterHostID before calling this.
        /// </summary>
        private void SetFaxUploadPollingState(ClientDevice theDevice, FaxReceiveSettings frs)
        {
            IncomingFaxFactory iFactory = (IncomingFaxFactory)theDevice["FaxReceive"];// incoming fax logger        
            
            StateManager master = _alertsModule.GetMasterManager;
            
            if (IsMasterHost(theDevice.PortName, frs))
            {
                iFactory.InitializeFaxUpload(frs.MasterHostID, master, _flp, frs.DisplayMsgWhenFaxUploaded);
            }
            else
            {
                iFactory.TurnOffFaxUpload(master);
            }

        }

        /// <summary>
        /// Uses the same guard-and-defer pattern as the fax-printed registration, but does not
        /// depend on any option: OnFaxForwardEnabledEvent is attached once per settings object.
        /// </summary>
        private void RegisterForFaxForwardEnabled(string devName, FaxReceiveSettings frs)
        {
            if(!frs.RegisteredForFaxForwardEnabled)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devName);
                
                if(sDevice == null)
                {
                    frs.CreateStateDeviceTimer(this, master);
                }
                else
                {
                    sDevice.FaxForwardEnabledEvent += new StateDevice.FaxForwardEnabledEventHandler(OnFaxForwardEnabledEvent);
                    frs.RegisteredForFaxForwardEnabled = true;
                }
            }
        }

        /// <summary>
        /// The state device for devName is expected to exist whenever the flag is true.
        /// </summary>
        private void UnRegisterForFaxForwardEnabled(string devName, FaxReceiveSettings frs)
        {
            if(frs.RegisteredForFaxForwardEnabled)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devName);
                
                sDevice.FaxForwardEnabledEvent -= new StateDevice.FaxForwardEnabledEventHandler(OnFaxForwardEnabledEvent);
                frs.RegisteredForFaxForwardEnabled = false;
            }
        }

        /// <summary>
        /// Attaches OnFaxMasterHostChanged once, deferring through CreateStateDeviceTimer while the
        /// state device is absent. Both callers invoke it only after IsMasterHost has returned
        /// true.
        /// </summary>
        private void RegisterForFaxMasterHostChanged(string devName, FaxReceiveSettings frs)
        {
            if(!frs.RegisteredForFaxMasterHostChange)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devName);
                
                if(sDevice == null)
                {
                    frs.CreateStateDeviceTimer(this, master);
                }
                else
                {
                    sDevice.FaxMasterHostChangedEvent += new StateDevice.FaxMasterHostChangedHandler(OnFaxMasterHostChanged);
                    frs.RegisteredForFaxMasterHostChange = true;
                }
            }
        }

        private void UnRegisterForFaxMasterHostChanged(string devName, FaxReceiveSettings frs)
        {
            if(frs.RegisteredForFaxMasterHostChange)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(devName);
                
                sDevice.FaxMasterHostChangedEvent -= new StateDevice.FaxMasterHostChangedHandler(OnFaxMasterHostChanged);
                frs.RegisteredForFaxMasterHostChange = false;
            }
        }
        
        /// <summary>
        /// Attaches OnPollingSwitchEvent once per settings object. When raised, that event clears
        /// the device's settings and stops fax log polling.
        /// </summary>
        private void RegisterForPollingShutOff(string deviceRef, FaxReceiveSettings frs)
        {
            if(!frs.RegisteredToShutOffPolling)
            {
                StateManager master = _alertsModule.GetMasterManager;
                
                StateDevice sDevice = master.GetStateDevice(deviceRef);

                if(sDevice == null)
                {
                    frs.CreateStateDeviceTimer(this, master);
                }
                else
                {
                    sDevice.PollingSwitchEvent += new StateDevice.PollingSwitchHandler(OnPollingSwitchEvent);
                    frs.RegisteredToShutOffPolling = true;
                }
            }
        }

        /// <summary>
        /// Called only from TurnOffDevicePolling, when fax log polling is being stopped.
        /// </summary>
        private void UnRegisterForPollingShutOff(string deviceRef, FaxReceiveSettings frs)
        {
            if(frs.RegisteredToShutOffPolling)
            {
                StateManager master = _alertsModule.GetMasterManager;
                StateDevice sDevice = master.GetStateDevice(deviceRef);
                sDevice.PollingSwitchEvent -= new StateDevice.PollingSwitchHandler(OnPollingSwitchEvent);
                frs.RegisteredToShutOffPolling = false;
            }
        }

        /// <summary>
        /// The only caller that passes true for turnOffFaxLogPolling. This path therefore also
        /// detaches this handler and stops log polling, besides writing print mode back to the
        /// device.
        /// </summary>
        private void OnPollingSwitchEvent(string devicePort)
        {
            TurnOffDevicePolling(devicePort, true, false);
        }
        
        /// <summary>
        /// Stores the new host and recomputes whether this computer uploads. For example, with
        /// "A_P" held and "B_P" arriving, masterHostChanged is true, so after the polling state is
        /// recomputed TurnOffDevicePolling clears and persists the entry. A repeat of "A_P" only
        /// recomputes the polling state. String.Equals also treats two nulls as equal.
        /// </summary>
        private void ProcessMasterHostIDChange(string deviceAddress, string newMasterHostID)
        {
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsAttribute ProcessMasterHostIDChange() called: masterHostID = " + newMasterHostID, 3);
            FaxReceiveSettings frs = GetSettings(deviceAddress);

            bool masterHostChanged = false;
            if(!String.Equals(frs.MasterHostID, newMasterHostID))
                masterHostChanged = true;

            frs.MasterHostID = newMasterHostID;
            SetFaxUploadPollingState(_deviceList[deviceAddress], frs);

            //Need to reset Polling Timer from papercut to update the count for os-pc communication
            if(masterHostChanged)
                TurnOffDevicePolling(deviceAddress, false, false);
        }

        /// <summary>
        /// Resets a held entry to all-off defaults and persists it; ports with no entry are
        /// ignored. The fields must be cleared before the fax-printed unregister, whose guard needs
        /// that option off, and before SetFaxUploadPollingState, which needs ReceiveToPC off to
        /// stop upload. turnOffFaxLogPolling additionally detaches the shut-off handler and stops
        /// log polling.
        /// </summary>
        protected void TurnOffDevicePolling(string deviceAddress, bool turnOffFaxLogPolling, bool faxForwardEnabled)
        {
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsAttribute TurnOffDevicePolling() called: ", 3);
            if (Contains(deviceAddress))
            {
                FaxReceiveSettings frs = GetSettings(deviceAddress);

                frs.ReceiveToPC = false;
                frs.FaxForward = false;
                frs.FaxForwardNumber = string.Empty;
                frs.MasterHostID = string.Empty;
                frs.DisplayMsgWhenFaxActivity = false;
                frs.DisplayMsgWhenFaxPrinted = false;
                frs.DisplayMsgWhenFaxUploaded = false;
                frs.DisplayMsgWhenFaxReceived = false;
                // Initialized is left false here, unlike GetLocalStoredSettings, which always sets
                // it to true.
                frs.Initialized = false;
                
                UnRegisterForMsgDisplayWhenFaxPrinted(deviceAddress, frs);
                UnRegisterForFaxMasterHostChanged(deviceAddress, frs);
                SetFaxUploadPollingState(_deviceList[deviceAddress], frs);

                //only if not called by eventhandler we should try setting back to device
                // as we are getting this event when device have fax forward set.
                if(!faxForwardEnabled)
                {
                    string error;
                    SetDeviceSettings(_deviceList[deviceAddress], frs, null, out error);
                }

                if(turnOffFaxLogPolling)
                {
                    // This is specifically disabling the fax log polling.  The request was to
                    // have the polling stop when all the
                    // options>>fax receive settings>>display message/upload are unchecked.
                    UnRegisterForPollingShutOff(deviceAddress, frs);
                
                    if (_flp != null)
                    {
                        _flp.SetFaxLogPollingState(_deviceList[deviceAddress], false);
                    }
                }
                
                UnRegisterForFaxForwardEnabled(deviceAddress, frs);
                // The reset is persisted, so later GetLocalStoredSettings calls read every display
                // option as off.
                PersistenceManager.SetObject(deviceAddress, "FaxReceiveSettings", frs);
            }
        }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            return this.GetType().FullName;
        }
        #endregion

        #region Event handlers
        
        /// <summary>
        /// Raised by the state device with the port and the new host ID; all the work is in
        /// ProcessMasterHostIDChange.
        /// </summary>
        private void OnFaxMasterHostChanged(string devicePort, string hostID)
        {
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule: OnFaxMasterHostChanged() Called. NewValue hostID = " + hostID, 3);

            ProcessMasterHostIDChange(devicePort, hostID);            
        }
        
        /// <summary>
        /// Handles the device switching to forwarding on its own. The entry is reset and persisted,
        /// and true for faxForwardEnabled keeps print mode from being written back over the
        /// device's setting.
        /// </summary>
        private void OnFaxForwardEnabledEvent(string devicePort)
        {
            HPDebug.DebugOutput.WriteLine("FaxReceiveSettingsModule: OnFaxForwardEnabled() Called", 3);

            // Passing false for 'turnOffFaxLogPolling' will stop the Fax Log polling shut down reference count
            // but will leave the fax log polling running.
            TurnOffDevicePolling(devicePort, false, true);
        }
        
        /// <summary>
        /// Builds a notification-severity alert from the device's localized strings and shows it as
        /// a popup with the device picture and a message icon. TopMost is on for the Show call and
        /// cleared right after, so the popup appears above other windows without staying pinned
        /// there.
        /// </summary>
        private void OnFaxPrintedEvent(string devicePort)
        {
            // Create the alert
            ClientDevice TheDevice = _deviceList[devicePort];
            ViewProcessor viewProcessor = (ViewProcessor)TheDevice["ViewProcessor"];
            StringFactory stringFactory = viewProcessor.StringFactory;
            AlertInfo alert = new AlertInfo();
            
            alert.LongDescription = stringFactory.GetString("res_FaxPrintedAtDevice");
            alert.ShortDescription = stringFactory.GetString("res_FaxPrinted");
            alert.FriendlyName = TheDevice.FriendlyName;
            alert.Severity = "Notification";
            
            // GetDeviceImage may return null when the picture cannot be read, and the value is
            // passed to the popup as is.
            PopupNotification pnNotific = new PopupNotification(alert, GetDeviceImage(TheDevice), GetBMP("Alerts.resources.images.msgnotific.bmp"),TheDevice);
            pnNotific.TopMost = true;
            pnNotific.Show();
            pnNotific.TopMost = false;
        }

        // Get the bitmap stream
        private Image GetBMP(string BMPName)
        {
            // Load bitmap from embedded resource 
            Bitmap bm;
            // The resource is looked up in the assembly that defines AlertInfo, so BMPName must be
            // the manifest name of an image embedded there. The new instance is used only to reach
            // that assembly.
            AlertInfo alert = new AlertInfo();
            System.IO.Stream myStream;

            myStream = alert.GetType().Assembly.GetManifestResourceStream(BMPName);
            byte[] myBytes = new byte[myStream.Length];
            // The whole stream is read in a single call. Convert.ToInt32 throws for a length above
            // Int32.MaxValue.
            myStream.Read(myBytes, 0, Convert.ToInt32(myStream.Length));
            ImageConverter icon = new ImageConverter();
            icon.CanConvertFrom(myBytes.GetType());
            bm = (Bitmap)icon.ConvertFrom(myBytes);
            
            //Set the transparent color as pixel value at (1,1) 
            // there after make transparent all pixels of that color
            Color imgColour = bm.GetPixel(1, 1);
            bm.MakeTransparent(imgColour);
            //Close the Stream
            myStream.Close();

            return bm;
        }

        // Get the device image from the device 
        private Image GetDeviceImage(ClientDevice TheDevice)
        {
            // The picture is looked for as ProductPath\resources\images\model.bmp, falling back to
            // the .gif name when the .bmp file is missing. For example, ProductPath C:\P and model
            // M try C:\P\resources\images\M.bmp, then C:\P\resources\images\M.gif.
            string devicePath = (string)TheDevice["ProductPath"];
            string model = (string)TheDevice["model"];
            string image = devicePath + @"\resources\images\" + model + ".bmp";

            if (!File.Exists(image))
            {
                image = devicePath + @"\resources\images\" + model + ".gif";
            }
            Bitmap bm = null;
            // Any failure, including a missing .gif, is logged and swallowed. If it happens before
            // bm is assigned the result is null; if GetPixel or MakeTransparent throws, the bitmap
            // is returned without transparency.
            try
            {
                FileStream fileStream = new FileStream(image, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                byte[] myBytes = new byte[fileStream.Length];
                fileStream.Read(myBytes, 0, Convert.ToInt32(fileStream.Length));
                fileStream.Close();
                ImageConverter icon = new ImageConverter();
                bm = (Bitmap)icon.ConvertFrom(myBytes);

                //Set the transparent colour as pixel value at (1,1) 
                // there after make transparent all pixels of that colour
                Color imgColour = bm.GetPixel(1, 1);
                bm.MakeTransparent(imgColour);
            }
            catch (Exception ex)
            {
				HPDebug.DebugOutput.WriteLine("IncomingFaxFactory.GetDeviceImage() exception: {0}", 5, ex.Message);
			}        
            return bm;
        }
        #endregion
    }    
}
