/*
 * Holds one fax log record: which device log entry and software log ID it belongs to, where its
 * image files and URL are, its type, time, page count, number, result and read state. Three
 * constructors cover a filler placeholder, a fax being sent that is not yet logged by the device,
 * and a complete record reported by the device. GetFaxType turns the device type code into the
 * sent/received flag.
 */
using System;

/// <summary>
/// The client entry point of the Fax Log Processor shared library.
/// </summary>
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	// Summary description for FaxLogEntry.
	/// </summary>
	[Serializable]
	public class FaxLogEntry
	{
		#region Protected Variables

		protected string _deviceFaxLogID;
		protected string _fileRef;
		protected string _fileName;
		protected string _urlRef;
		protected bool _sentFax;
		/// <summary>
		/// Empty for outgoing entries built by the second constructor; otherwise the device type
		/// code that GetFaxType reads.
		/// </summary>
		protected String _typeCode;
		protected string _timeDate;
		protected int _numPages;
		protected string _faxNumber;
		protected string _resultCode;
		protected bool _faxRead;
		protected string _recipient;
		protected bool _swFaxLogIDSupported;
		protected string _swFaxLogID;
		protected string _masterHostID;
		protected string _devAddress;

		#endregion Protected Variables

		/// <summary>
		/// Marks the entry as a filler entry.
		/// </summary>
		public bool _filler;

		/// <summary>
		/// Sets only _filler; every other field keeps its default (null strings, zero pages, false
		/// flags).
		/// </summary>
		public FaxLogEntry(bool filler)
		{
			// Used to create filler entries.
			_filler = filler;
		}

		/// <summary>
		/// Builds an outgoing entry: the device log ID, time, number and type code start empty, the
		/// result is pending and _sentFax is true. _faxRead stays false and _devAddress stays null.
		/// </summary>
		public FaxLogEntry( string fileRef,
							string fileName,
							bool swFaxLogIDSupported,
							string swFaxLogID,
							string hostID,
							int pages,
							string urlRef,
							string recipient )
		{			
			_fileRef = fileRef;
			_fileName = fileName;
			_urlRef = urlRef;
			_swFaxLogIDSupported = swFaxLogIDSupported;
			_swFaxLogID = swFaxLogID;
			_masterHostID = hostID;
			_recipient = recipient;

			_deviceFaxLogID = String.Empty;
			_timeDate = String.Empty;
			_numPages = pages;
			_resultCode = "JM_FAX_CTRL_RESULT_FAX_PENDING";
			_faxNumber = String.Empty;
			_typeCode = String.Empty;		//type code for a job in FAXLOG
			_sentFax = true;
		}

		/// <summary>
		/// Builds a complete record from device log data; typeCode must not be null, because
		/// GetFaxType calls Equals on it.
		/// </summary>
		public FaxLogEntry( string	deviceFaxLogID,
							string	fileRef,
							string	fileName,
							string	typeCode,
							string	timeDate,
							int		numPages,
							string	faxNumber,
							string	resultCode,
							bool	faxRead,
							string	recipient,
							bool	swFaxLogIDSupported,
							string	swFaxLogID,
							string	masterHostID,
							string	urlRef,
			                string  devAddress)
		{
			_deviceFaxLogID = deviceFaxLogID;
			_fileName = fileName;
			_fileRef = fileRef;
			_urlRef = urlRef;
			_typeCode = typeCode;													//type code for a job in FAXLOG
            _sentFax = GetFaxType(typeCode);
			_timeDate = timeDate;
			_numPages = numPages;
			_faxNumber = faxNumber;
			_resultCode = resultCode;
			_faxRead = faxRead;
			_recipient = recipient;
			_swFaxLogID = swFaxLogID;
			_swFaxLogIDSupported = swFaxLogIDSupported;
			_masterHostID = masterHostID;
            _devAddress = devAddress;
		}

        /// <summary>
        /// Returns false only for an exact, case-sensitive match of one of the four receive codes.
        /// Any other code, including an empty string, counts as sent; for example
        /// "res_type_pollReceive" gives false and "RES_TYPE_RECEIVE" gives true.
        /// </summary>
        protected bool GetFaxType(string typeCode)
        {
            if ( (typeCode.Equals("res_type_receive") ||
                typeCode.Equals("res_type_pollReceive")) ||
                 (typeCode.Equals("res_type_receiveOrPoll") ||
                typeCode.Equals("res_type_receiveMonitor")) )
            {
                return false;
            }
            return true;
        }

		#region Public Accessors

		public string DeviceFaxLogID
		{
			get { return _deviceFaxLogID; }
			set { _deviceFaxLogID = value; }
		}

		public string FileReference
		{
			get { return _fileRef; }
			set { _fileRef = value; }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		public string URLReference
		{
			get { return _urlRef; }
			set { _urlRef = value; }
		}

		public bool SentFaxFlag
		{
			get { return _sentFax; }
			set { _sentFax = value; }
		}

		public string TimeDate
		{
			get { return _timeDate; }
			set { _timeDate = value; }
		}

		public int  NumberOfPages
		{
			get { return _numPages; }
			set { _numPages = value; }
		}

		public string FaxNumber
		{
			get { return _faxNumber; }
			set { _faxNumber = value; }
		}

		public string ResultCode
		{
			get { return _resultCode; }
			set { _resultCode = value; }
		}

		public bool FaxReadFlag
		{
			get { return _faxRead; }
			set { _faxRead = value; }
		}

		public string Recipient
		{
			get { return _recipient; }
			set { _recipient = value; }
		}

		/// <summary>
		/// Read-only; only the constructors set it.
		/// </summary>
		public bool SWFaxLogIDSupported
		{
			get { return _swFaxLogIDSupported; }
		}

		public string SWFaxLogID
		{
			get { return _swFaxLogID; }
			set { _swFaxLogID = value; }
		}

		public string MasterHostID
		{
			get { return _masterHostID; }
			set { _masterHostID = value; }
		}

        public string DeviceAddress
        {
            get { return _devAddress; }
            set { _devAddress = value;	}
        }

		#endregion Public Accessors
	}
}
