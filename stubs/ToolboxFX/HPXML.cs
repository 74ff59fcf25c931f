// Stand-in for ToolboxFX's printer communication library Com.HP.HPXML: the connection to the printer
// of a printer file and the element mappers that read and change it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML.Collections;
using Com.HP.HPXML.Mapper;

namespace Com.HP.HPXML
{
	/// <summary>The connection to a PML printer.</summary>
	public class XmlObjectManager
	{
		/// <summary>The response code while the printer can't be reached.</summary>
		public const string NotConnectedResponse = "901";

		public delegate void DeviceConnectedEventHandler(object sender, EventArgs e);
		public delegate void DeviceDisconnectedEventHandler(object sender, EventArgs e);

		public event DeviceConnectedEventHandler DeviceConnected;
		public event DeviceDisconnectedEventHandler DeviceDisconnected;

		private ClientDevice _device;
		private string _responseCode;
		private string _password;
		private Hashtable _mappers = new Hashtable();

		public XmlObjectManager(ClientDevice device)
		{
			_device = device;
		}

		public ClientDevice Device
		{
			get { return _device; }
		}

		public bool IsDeviceConnected
		{
			get { return _device.Printer.Connected; }
		}

		public string CurrentResponseCode
		{
			get { return IsDeviceConnected ? _responseCode : NotConnectedResponse; }
			set { _responseCode = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public object GetUiElementMapper(string name)
		{
			lock (_mappers)
			{
				if (!_mappers.Contains(name))
				{
					switch (name)
					{
						case "FaxLogElementMapper": _mappers[name] = new FaxLogElementMapper(this); break;
						case "FaxReceiveElementMapper": _mappers[name] = new FaxReceiveElementMapper(this); break;
						case "FaxUploadElementMapper": _mappers[name] = CreateFaxUploadElementMapper(); break;
						default: throw new ArgumentException("No element mapper " + name);
					}
				}
				return _mappers[name];
			}
		}

		protected virtual FaxUploadElementMapper CreateFaxUploadElementMapper()
		{
			return new FaxUploadElementMapper(this);
		}

		/// <summary>The printer's connection comes or goes: saved to the printer file, the event raised.</summary>
		public void SetConnected(bool connected)
		{
			_device.Printer.Connected = connected;
			_device.Printer.Save();
			if (connected && DeviceConnected != null)
			{
				DeviceConnected(this, EventArgs.Empty);
			}
			else if (!connected && DeviceDisconnected != null)
			{
				DeviceDisconnected(this, EventArgs.Empty);
			}
		}
	}
}

namespace Com.HP.HPXML.DD.LEDMObjects
{
	/// <summary>The connection to an LEDM printer.</summary>
	public class LedmXmlObjectManager : XmlObjectManager
	{
		public LedmXmlObjectManager(ClientDevice device) : base(device)
		{
		}

		protected override FaxUploadElementMapper CreateFaxUploadElementMapper()
		{
			return new LedmFaxUploadElementMapper(this);
		}
	}
}

namespace Com.HP.HPXML.Collections
{
	public class FaxPageCollection : List<FaxPage>
	{
	}
}

namespace Com.HP.HPXML.Mapper
{
	/// <summary>An entry of the printer's fax log.</summary>
	public class FaxLogEntry
	{
		public int EntryID;
		public string SessionType;
		public string TimeDate;
		public int NumPages;
		public string FaxNumber;
		public string ResultCode;
		public bool SWFaxLogEntryIDSupported;
		public int SWFaxLogEntryID;
		public bool DisplayJobNumber;
	}

	public class ElementMapper
	{
		protected XmlObjectManager _xom;

		public ElementMapper(XmlObjectManager xom)
		{
			_xom = xom;
		}

		protected StandInPrinter Printer
		{
			get { return _xom.Device.Printer; }
		}

		public bool IsFaxSupported
		{
			get { return Printer.FaxSupported; }
		}

		public bool IsFaxEnabled
		{
			get { return Printer.FaxEnabled; }
		}
	}

	public class FaxLogElementMapper : ElementMapper
	{
		public FaxLogElementMapper(XmlObjectManager xom) : base(xom)
		{
		}

		public FaxLogEntry[] LogEntries
		{
			get { lock (Printer) { return Printer.FaxLog.ToArray(); } }
		}
	}

	public class FaxReceiveElementMapper : ElementMapper
	{
		public FaxReceiveElementMapper(XmlObjectManager xom) : base(xom)
		{
		}

		public bool IsFaxForwardEnabled
		{
			get { return Printer.ForwardEnabled; }
		}

		public string FaxForwardNumber
		{
			get { return Printer.ForwardNumber; }
			set { Printer.ForwardNumber = value; Printer.Save(); }
		}

		public bool IsFaxUploadSupported
		{
			get { return Printer.UploadSupported; }
		}

		public bool IsFaxUploadEnabled
		{
			get { return Printer.UploadEnabled; }
		}

		public string FaxMasterHostname
		{
			get { return Printer.MasterHost; }
		}

		public void SetFaxForwardEnabled(string number)
		{
			Set(true, number, false, null);
		}

		public void SetFaxUploadEnabled(string hostID)
		{
			Set(false, null, true, hostID);
		}

		public void SetFaxToPrint()
		{
			Set(false, null, false, null);
		}

		private void Set(bool forward, string number, bool upload, string host)
		{
			Printer.ForwardEnabled = forward;
			Printer.ForwardNumber = number;
			Printer.UploadEnabled = upload;
			Printer.MasterHost = host;
			Printer.Save();
		}
	}

	/// <summary>The faxes a PML printer holds for the PC.</summary>
	public class FaxUploadElementMapper : ElementMapper
	{
		public FaxUploadElementMapper(XmlObjectManager xom) : base(xom)
		{
		}

		public FaxDocument[] FaxDocuments
		{
			get
			{
				lock (Printer)
				{
					return Printer.WaitingFaxes.ConvertAll(fax => new FaxDocument(_xom, fax)).ToArray();
				}
			}
		}
	}

	/// <summary>The faxes an LEDM printer holds for its fax master host.</summary>
	public class LedmFaxUploadElementMapper : FaxUploadElementMapper
	{
		public LedmFaxUploadElementMapper(XmlObjectManager xom) : base(xom)
		{
		}

		public string FaxMasterHostname
		{
			get { return Printer.MasterHost; }
		}

		public bool FaxUploadJobAvailable
		{
			get { return Printer.UploadEnabled && Printer.WaitingFaxes.Count > 0; }
		}
	}

	public class FaxDocument
	{
		private WaitingFax _fax;
		private FaxPageCollection _pages = new FaxPageCollection();

		public FaxDocument(XmlObjectManager xom, WaitingFax fax)
		{
			_fax = fax;
			for (int i = 0; i < fax.Pages.Count; i++)
			{
				_pages.Add(new FaxPage(xom, fax, fax.Pages[i], (i + 1).ToString()));
			}
		}

		public int FaxLogID
		{
			get { return _fax.FaxLogID; }
		}

		public bool IsFaxDocumentComplete
		{
			get { return true; }
		}

		public FaxPageCollection FaxPages
		{
			get { return _pages; }
		}
	}

	public class FaxPage
	{
		private XmlObjectManager _xom;
		private WaitingFax _fax;
		private string _page;
		private string _pageNumber;

		public FaxPage(XmlObjectManager xom, WaitingFax fax, string page, string pageNumber)
		{
			_xom = xom;
			_fax = fax;
			_page = page;
			_pageNumber = pageNumber;
		}

		public string PageNumber
		{
			get { return _pageNumber; }
		}

		public byte[] PageData
		{
			get
			{
				string path = _xom.Device.Printer.PagePath(_page);
				return File.Exists(path) ? File.ReadAllBytes(path) : null;
			}
		}

		/// <summary>
		/// "401" while the printer has a password that the connection's is not; else the page leaves the
		/// printer's queue, and the fax with its last page.
		/// </summary>
		public string ConfirmPageReceived()
		{
			StandInPrinter printer = _xom.Device.Printer;
			if (!string.IsNullOrEmpty(printer.Password) && printer.Password != _xom.Password)
			{
				_xom.CurrentResponseCode = "401";
				return "401";
			}
			_xom.CurrentResponseCode = null;
			lock (printer)
			{
				_fax.Pages.Remove(_page);
				if (_fax.Pages.Count == 0)
				{
					printer.WaitingFaxes.Remove(_fax);
				}
			}
			printer.Save();
			return null;
		}
	}
}
