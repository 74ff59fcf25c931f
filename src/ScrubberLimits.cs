using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPAppTools;

/// <summary>
/// The client entry point of the Fax Log Processor shared library.
/// </summary>
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Holds the number of days and bytes of fax log data to keep.
	/// </summary>
	[Serializable]
	public class ScrubberLimits : IObjectPersistence, ISerializable
	{
		#region Members.

		public int _numDays;
		public int _numBytes;

		#endregion Members.

		/// <summary>
		/// Restores the limits from serialized data.
		/// </summary>
		protected ScrubberLimits (SerializationInfo info, StreamingContext context) 
		{
			// Check the version.
			Version serializedVersion = (Version) info.GetValue( "Version", Version.GetType());
			string majorVersion = serializedVersion.ToString(2);
			switch (majorVersion)
			{
				case "1.0":
					_numDays		= info.GetInt32     ("days"          );
					_numBytes       = info.GetInt32     ("bytes"         );
					break;
				default:
					string msg = string.Format("PersistedString: Version {0} is not supported.", serializedVersion.ToString(2));
					throw new SerializationException( msg );
			}
		}

		public ScrubberLimits(int numDays, int numBytes)
		{
			_numDays = numDays;
			_numBytes = numBytes;
		}

 
		#region PROPERTIES

		public Version Version
		{
			get { return _version; }
		}

		#endregion PROPERTIES

		#region Serializable

		/// <summary>
		/// Satisfies the serialization model.
		/// </summary>
		/// <param name="info">The serialization information object containing the object to serialize.</param>
		/// <param name="context">The context associated with the serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The version is written so the deserializing constructor can choose the field layout.
			info.AddValue(		"Version",     Version);

			info.AddValue(		"days",        _numDays        );
			info.AddValue(		"bytes",       _numBytes       );
		}

		#region VERSION

		/// <summary>
		/// If the major or minor version changes, the deserializing constructor needs a matching
		/// case, or newly saved limits will fail to load.
		/// </summary>
		protected Version _version = new Version("1.0.0.0");

		#endregion VERSION

		#endregion Serializable
	}
}
