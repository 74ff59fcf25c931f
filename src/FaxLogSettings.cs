/*
 * Holds one device's fax log settings and runtime fax log state. Only the initialized flag, the
 * minutes, the folder suffix and the filter are persisted, with a version check on load; the
 * scrubber, timers, fax log tables and last error are runtime-only. CreateStateDeviceTimer polls
 * once a second until the StateManager knows the device's port, then asks the FaxLogProcessor to
 * register for fax log notifications and drops the timer.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using Com.HP.App.Alerts;
using Com.HP.App.HPTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPAppTools;
using System.Threading;

/// <summary>
/// The client entry point of the Fax Log Processor shared library.
/// </summary>
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// This class helps control each device's FaxLogSettings.
	/// </summary>
	[Serializable]
	public class FaxLogSettings : IObjectPersistence, ISerializable
	{
		#region Private Memebers

		private int _numMinutes;
		private string _faxLogFolderAppend;
		private string _filter;
		private string _faxDataFolder;
		/// <summary>
		/// This field and all fields below it are not written by GetObjectData, so a deserialized
		/// instance starts with them null or false and they must be set again.
		/// </summary>
		private bool _scrubberStarted;
		private LogDataScrubber _logDataScrubber;
		private System.Threading.Timer _scrubberTimer;
		private bool _objectInitialized;
		private Hashtable _localFaxLog;
		private Hashtable _deviceFaxLog;
		private string _lastError;
		private bool _registeredForFaxLogNotifications;
        private System.Windows.Forms.Timer _stateDevTimer;		// StateDevice retry timer.
        private ClientDevice _device;
        private FaxLogProcessor _flp;
        private StateManager _sm;

		#endregion Private Memebers

		/// <summary>
		/// The FaxLogSettings class's ultimate purpose is to be a class that
		/// deals with all aspects of Fax relating to advanced setting preference storage.
		/// </summary>
		public FaxLogSettings (int numMinutes, string faxLogFolderAppend, string filter, ClientDevice device)
		{
            _device = device;
			_numMinutes = numMinutes;
			_faxLogFolderAppend = faxLogFolderAppend;
			_filter = filter;
			// A new instance starts uninitialized; callers set Initialized when setup is complete.
			_objectInitialized = false;
		}

		protected FaxLogSettings (SerializationInfo info, StreamingContext context) 
		{
			// Check the version.
			Version serializedVersion = (Version) info.GetValue( "Version", Version.GetType());

			string majorVersion = serializedVersion.ToString(2);
			switch (majorVersion)
			{
				case "1.0":
					_objectInitialized = info.GetBoolean("Initialized");

					_numMinutes = info.GetInt32("NumMinutes");
					_faxLogFolderAppend = info.GetString("FaxLogFolderAppend");
					_filter = info.GetString("Filter");
					break;
				default:
					string msg = string.Format("FaxLogSettings: Version {0} is not supported.", serializedVersion.ToString(2));
					throw new SerializationException( msg );
			}
		}

		#region Accessors

		public bool Initialized
		{
			get { return _objectInitialized; }
			set { _objectInitialized = value; }
		}

		public int NumMinutes
		{
			get { return _numMinutes; }
		}

		public string FaxLogFolderAppend
		{
			get { return _faxLogFolderAppend; }
		}

		public string Filter
		{
			get { return _filter; }
		}

		public string FaxDataFolder
		{
			get { return _faxDataFolder; }
			set { _faxDataFolder = value; }
		}

		public bool ScrubberStarted
		{
			get { return _scrubberStarted; }
			set { _scrubberStarted = value; }
		}

		public LogDataScrubber FaxLogDataScrubber
		{
			get { return _logDataScrubber; }
			set { _logDataScrubber = value; }
		}

		public System.Threading.Timer ScrubberTimer
		{
			get { return _scrubberTimer; }
			set { _scrubberTimer = value; }
		}

		public Hashtable LocalFaxLog{
			get { return _localFaxLog; }
			set { _localFaxLog = value; }
		}

		public Hashtable DeviceFaxLog{
			get { return _deviceFaxLog; }
			set { _deviceFaxLog = value; }
		}

		public string LastError{
			get { return _lastError; }
			set { _lastError = value; }
		}

		public bool RegisteredForFaxLogNotifications{
			get { return _registeredForFaxLogNotifications; }
			set { _registeredForFaxLogNotifications = value; }
		}

		public System.Windows.Forms.Timer StateDeviceTimer
		{
			get { return _stateDevTimer; }
			set { _stateDevTimer = value; }
		}

		#endregion Accessors

        /// <summary>
        /// Does nothing while a timer already exists, so repeated calls, including their new
        /// processor, manager and device arguments, are ignored until the pending timer finishes. A
        /// Windows Forms timer ticks through the creating thread's message loop.
        /// </summary>
        public void CreateStateDeviceTimer(FaxLogProcessor flp, StateManager sm, ClientDevice device)
        {
            if (_stateDevTimer == null)
            {
                _device = device;
                _flp = flp;
                _sm = sm;

                DebugOutput.WriteLine("FaxLogSettings.CreateStateDeviceTimer()", 4);
                _stateDevTimer = new System.Windows.Forms.Timer();
                _stateDevTimer.Tick += new EventHandler(OnStateDeviceTimerTick);
                _stateDevTimer.Interval = 1000;
                _stateDevTimer.Start();
            }
        }

        /// <summary>
        /// When no state device is found yet, the timer keeps ticking every second with no limit.
        /// Once it is found, the timer is stopped, disposed and nulled before registering, so
        /// registration happens once per timer and a later CreateStateDeviceTimer call can start a
        /// new one.
        /// </summary>
        private void OnStateDeviceTimerTick(Object sender, EventArgs e) 
        {
            StateDevice stateDevice = _sm.GetStateDevice(_device.PortName);
            if (stateDevice != null)
            {
                _stateDevTimer.Stop();
                _stateDevTimer.Dispose();
                _stateDevTimer = null;

                _flp.RegisterForFaxLogNotifications(_device);
            }
        }

		/// <summary>
		/// The overloaded ToString method implementation for the Fax Log Settings.
		/// </summary>
		/// <returns>The string representing the Fax Log Settings.</returns>
		public override String ToString()
		{
			// Includes only the three configured settings, not the runtime state.
			StringBuilder sb = new StringBuilder()
				.Append(   "FaxLogSettings => " )
				.Append(   "numMinutes = "		).Append( _numMinutes			).Append( "; " )
				.Append(   "faxLogFolderAppend = "		).Append( _faxLogFolderAppend		).Append( "; " )
				.Append(   "filter = "	).Append( _filter				);			

			return sb.ToString();
		}

		/// <summary>
		/// This value is written with the settings; if the setter stores a major.minor other than
		/// 1.0, data saved afterwards cannot be loaded by the deserialization constructor.
		/// </summary>
		protected Version _version = new Version("1.0.0.0");
		public Version Version
		{
			get	{ return _version; }
			set	{ _version = value;	}
		}

		/// <summary>
		/// Satisfies the serialization model.
		/// </summary>
		/// <param name="info">The serialization information object containing the object to serialize.</param>
		/// <param name="context">The context associated with the serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key names here must match those read back in the deserialization constructor.
			info.AddValue(    "Version", Version									);
			info.AddValue(    "Initialized", _objectInitialized						);

			info.AddValue(    "NumMinutes", _numMinutes								);
			info.AddValue(    "FaxLogFolderAppend", _faxLogFolderAppend				);
			info.AddValue(    "Filter", _filter										);
		}
	}
}
