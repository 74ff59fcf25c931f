using System;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.Alerts;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Per-device fax receive and notification settings. Only the values written in GetObjectData
	/// persist. FaxEnabled, the Registered flags, the device and the timer start at their defaults
	/// after deserialization.
	/// </summary>
	[Serializable()]
	public class FaxReceiveSettings : IObjectPersistence, ISerializable
	{
		// Background settings
		private bool _faxEnabled;
		private bool _receiveToPCSupported;
		private bool _receiveToPC;
		private bool _faxForward;
		private string _faxForwardNumber;
		private string _masterHostID;
		// Notify Settings
		private bool _displayMsgWhenFaxPrinted;
		private bool _displayMsgWhenFaxReceived;
		private bool _displayMsgWhenFaxActivity;
		private bool _displayMsgWhenFaxUploaded;

		/// <summary>
		/// Contains a flag determining whether or not this object has been initialized
		///  populated.
		/// </summary>
		private bool _objectInitialized;

		private bool _registeredToDisplayMsgWhenFaxPrinted;
		private bool _registeredToShutOffPolling;
		private bool _registeredForFaxForwardEnabled;
		private bool _registeredForFaxMasterHostChange;

		/// <summary>
		/// Timer used to wait until the StateDevice is available.  This timer is
		/// used to get everything in sync when the application starts up AND when it
		/// shuts down to get the fax master host persistance correct.
		/// </summary>
		private Timer _stateDevTimer;

		/// <summary>
		/// The device that is associated with this fax persistence class.
		/// </summary>
		private ClientDevice _device;

		/// <summary>
		/// A reference to the module that holds this object.  This object is needed for
		/// the timer callback.
		/// </summary>
		private FaxReceiveSettingsModule _frsm;

		/// <summary>
		/// A reference to the StateManager object so the StateDevice can be obtained.
		/// </summary>
		private StateManager _sm;

		/// <summary>
		/// GetObjectData writes this as "Version". Its major.minor must stay 1.0 for the
		/// deserialization constructor to accept it.
		/// </summary>
		protected Version _version = new Version("1.0.0.0");

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">The device these settings belong to.</param>
		public FaxReceiveSettings(ClientDevice device)
		{
			// Everything starts off or null. The Registered flags track notification registrations
			// and are never persisted.
			_device = device;

			_faxEnabled = false;
			_receiveToPCSupported = false;
			_receiveToPC = false;
			_faxForward = false;
			_faxForwardNumber = null;
			_masterHostID = null;
			_displayMsgWhenFaxPrinted = false;
			_displayMsgWhenFaxReceived = false;
			_displayMsgWhenFaxActivity = false;
			_displayMsgWhenFaxUploaded = false;
			_objectInitialized = false;
			_registeredToShutOffPolling = false;
			_registeredForFaxMasterHostChange = false;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">The serialization context.</param>
		protected FaxReceiveSettings(SerializationInfo info, StreamingContext context)
		{
			// Only major.minor "1.0" is accepted, since ToString(2) drops build and revision.
			// Anything else throws SerializationException.
			Version version = (Version)info.GetValue("Version", Version.GetType());
			string majorMinor = version.ToString(2);
			switch(majorMinor)
			{
				case "1.0":
				
				// Key names must match GetObjectData. FaxEnabled and _device are not restored, so
				// they are false and null after loading.
				_objectInitialized = info.GetBoolean("Initialized");
				_receiveToPCSupported = info.GetBoolean("ReceiveToPCSupported");
				_receiveToPC = info.GetBoolean("ReceiveToPC");
				_faxForward = info.GetBoolean("FaxForward");
				_displayMsgWhenFaxPrinted = info.GetBoolean("DisplayMsgWhenFaxPrinted");
				_displayMsgWhenFaxReceived = info.GetBoolean("DisplayMsgWhenFaxReceived");
				_displayMsgWhenFaxActivity = info.GetBoolean("DisplayMsgWhenFaxActivity");
				_displayMsgWhenFaxUploaded = info.GetBoolean("DisplayMsgWhenFaxUploaded");
				_faxForwardNumber = info.GetString("FaxForwardNumber");
				_masterHostID = info.GetString("MasterHostID");
				break;

				default:
				string msg = string.Format("PersistedBoolean: Version {0} is not supported.", version.ToString(2));
				throw new SerializationException(msg);
			}
		}

		/// <summary>
		/// Flag telling whether or not this object has been initialized.
		/// </summary>
		public bool Initialized
		{
			set { _objectInitialized = value; }
			get { return _objectInitialized; }
		}

		public bool RegisteredToShutOffPolling
		{
			set { _registeredToShutOffPolling = value; }
			get { return _registeredToShutOffPolling; }
		}

		public bool RegisteredForFaxMasterHostChange
		{
			set { _registeredForFaxMasterHostChange = value; }
			get	{ return _registeredForFaxMasterHostChange; }
		}

		public bool RegisteredToDisplayMsgWhenFaxPrinted
		{
			set { _registeredToDisplayMsgWhenFaxPrinted = value; }
			get { return _registeredToDisplayMsgWhenFaxPrinted; }
		}

		public bool RegisteredForFaxForwardEnabled
		{
			set { _registeredForFaxForwardEnabled = value; }
			get { return _registeredForFaxForwardEnabled; }
		}

		public bool FaxEnabled
		{
			set { _faxEnabled = value; }
			get { return _faxEnabled; }
		}

		public bool ReceiveToPCSupported
		{
			set { _receiveToPCSupported = value; }
			get { return _receiveToPCSupported; }
		}

		/// <summary>
		/// Returns a flag telling whether or not Receive to PC is enabled.
		/// </summary>
		public bool ReceiveToPC
		{
			get { return _receiveToPC; }
			set { _receiveToPC = value; }
		}

		public bool FaxForward
		{
			get { return _faxForward; }
			set { _faxForward = value; }
		}

		public string FaxForwardNumber
		{
			get { return _faxForwardNumber; }
			// Order matters: set FaxForward before the number. With forwarding off, any value
			// clears the number to null. With forwarding on, a null or empty value turns
			// forwarding off and leaves the old number in place.
			set
			{
				if (FaxForward)
				{
					if (value != null && !value.Equals(String.Empty))
						_faxForwardNumber = value;
					else
						FaxForward = false;
				}
				else
					_faxForwardNumber = null;
			}
		}

		public string MasterHostID
		{
			get { return _masterHostID; }
			set { _masterHostID = value; }
		}

		public bool DisplayMsgWhenFaxPrinted
		{
			get { return _displayMsgWhenFaxPrinted; }
			set { _displayMsgWhenFaxPrinted = value; }
		}

		public bool DisplayMsgWhenFaxReceived
		{
			get { return _displayMsgWhenFaxReceived; }
			set { _displayMsgWhenFaxReceived = value; }
		}

		public bool DisplayMsgWhenFaxActivity
		{
			get { return _displayMsgWhenFaxActivity; }
			set { _displayMsgWhenFaxActivity = value; }
		}

		public bool DisplayMsgWhenFaxUploaded
		{
			get { return _displayMsgWhenFaxUploaded; }
			set { _displayMsgWhenFaxUploaded = value; }
		}

		/// <summary>
		/// True only when the device's XmlObjectManager entry is an LedmXmlObjectManager. Returns
		/// false when there is no device.
		/// </summary>
		public bool IsLedmDevice
		{
			get
			{
				if (_device != null)
				{
					HPXML.XmlObjectManager xom = (HPXML.XmlObjectManager)_device["XmlObjectManager"];
					if (xom is HPXML.DD.LEDMObjects.LedmXmlObjectManager)
						return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Create a timer for waiting until the state device is available.
		/// </summary>
		/// <param name="frsm">The module that holds this object.</param>
		/// <param name="sm">The StateManager used to obtain the StateDevice.</param>
		public void CreateStateDeviceTimer(FaxReceiveSettingsModule frsm, StateManager sm)
		{
			if (_stateDevTimer == null)
			{
				_sm = sm;
				_frsm = frsm;

				DebugOutput.WriteLine("FaxReceiveSettings.CreateStateDeviceTimer(), creating timer waiting for StateDevice to become available", 4);

				_stateDevTimer = new Timer();
				_stateDevTimer.Tick += new EventHandler(this.OnStateDeviceTimerTick);
				// Checks once a second; ticks before the state device exists only write a debug
				// line.
				_stateDevTimer.Interval = 1000;	// Interval in milli-seconds
				_stateDevTimer.Start();
			}
		}

		/// <summary>
		/// Waits for the StateDevice to become available, then stops and disposes
		/// the timer and lets the module process the device.
		/// </summary>
		private void OnStateDeviceTimerTick(object sender, EventArgs e)
		{
			if (_sm.GetStateDevice(_device.PortName) != null)
			{
				DebugOutput.WriteLine("FaxReceiveSettings.OnStateDeviceTimerTick(), StateDevice is available", 4);

				// The timer is stopped, disposed and cleared before ProcessDevice. A tick during
				// processing therefore cannot start it again, and a later CreateStateDeviceTimer
				// can begin a new wait.
				_stateDevTimer.Stop();
				_stateDevTimer.Dispose();
				_stateDevTimer = null;

				// Process the fax calls here so this persistence class can be accountable for it's own state.
				_frsm.ProcessDevice(_device, this);
			}
			else
			{
				DebugOutput.WriteLine("FaxReceiveSettings.OnStateDeviceTimerTick(), StateDevice not available yet", 4);
			}
		}

		public override string ToString()
		{
			return new StringBuilder().Append("FaxReceiveSettings => ")
										.Append("receiveToPCSupported = ").Append(_receiveToPCSupported)
										.Append("receiveToPC = ").Append(_receiveToPC)
										.Append("; faxForward = ").Append(_faxForward)
										.Append("; faxForwardNumber = ").Append(_faxForwardNumber)
										.Append("; masterHostID = ").Append(_masterHostID)
										.Append("; displayMsgWhenFaxPrinted = ").Append(_displayMsgWhenFaxPrinted)
										.Append("; displayMsgWhenFaxReceived = ").Append(_displayMsgWhenFaxReceived)
										.Append("; displayMsgWhenFaxActivity = ").Append(_displayMsgWhenFaxActivity)
										.Append("; displayMsgWhenFaxUploaded = ").Append(_displayMsgWhenFaxUploaded)
										.ToString();
		}

		public Version Version
		{ 
			get {return _version;}
			set {_version = value;}
		}

		/// <summary>
		/// Writes exactly the keys the deserialization constructor reads, and leaves out
		/// FaxEnabled, the Registered flags and the device.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", this.Version);
			info.AddValue("Initialized", _objectInitialized);
			info.AddValue("ReceiveToPCSupported", _receiveToPCSupported);
			info.AddValue("ReceiveToPC", _receiveToPC);
			info.AddValue("FaxForward", _faxForward);
			info.AddValue("DisplayMsgWhenFaxPrinted", _displayMsgWhenFaxPrinted);
			info.AddValue("DisplayMsgWhenFaxReceived", _displayMsgWhenFaxReceived);
			info.AddValue("DisplayMsgWhenFaxActivity", _displayMsgWhenFaxActivity);
			info.AddValue("DisplayMsgWhenFaxUploaded", _displayMsgWhenFaxUploaded);
			info.AddValue("FaxForwardNumber", _faxForwardNumber);
			info.AddValue("MasterHostID", _masterHostID);
		}
	}
}
