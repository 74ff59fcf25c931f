// Stand-in for ToolboxFX's device toolkit Com.HP.App.HPToolkit: the device a printer file describes,
// the device list, and the English texts of the string ids HPFaxUtilities asks for.
using System;
using System.Collections;
using System.Globalization;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.DISService.Model;
using Com.HP.HPXML;
using Com.HP.HPXML.DD.LEDMObjects;

namespace Com.HP.App.HPToolkit.DISService.Model
{
	/// <summary>A device: the named objects and product values ToolboxFX keeps for it.</summary>
	public class Device : Hashtable
	{
	}
}

namespace Com.HP.App.HPToolkit.HPDevice
{
	/// <summary>An object that ToolboxFX keeps in a device and cleans up when the device goes.</summary>
	public interface IDeviceObject
	{
		void CleanUp();
	}

	/// <summary>The printer described by a printer file, with its connection and product values.</summary>
	public class ClientDevice : Device
	{
		private StandInPrinter _printer;

		public ClientDevice(string printerFile)
		{
			_printer = StandInPrinter.Load(printerFile);
			this["XmlObjectManager"] = _printer.Ledm ? new LedmXmlObjectManager(this) : new XmlObjectManager(this);
			this["ViewProcessor"] = new ViewProcessor();
			this["model"] = _printer.Model;
			this["NumMinutes"] = _printer.NumMinutes;
			string[] names = { "FaxLogFolderPrefix", "ImageFilter", "ProductPath", "ScanAppName" };
			string[] values = { _printer.FaxLogFolderPrefix, _printer.ImageFilter, _printer.ProductPath, _printer.ScanAppName };
			for (int i = 0; i < names.Length; i++)
			{
				if (values[i] != null)
				{
					this[names[i]] = values[i];
				}
			}
		}

		public StandInPrinter Printer
		{
			get { return _printer; }
		}

		public string PortName
		{
			get { return _printer.PortName; }
		}

		public string DeviceIdentifier
		{
			get { return _printer.Identifier; }
		}

		public string ModelName
		{
			get { return _printer.Model; }
		}

		public string FriendlyName
		{
			get { return _printer.FriendlyName; }
		}
	}

	public class DevEnumEventArgs : EventArgs
	{
		private string _portName;

		public DevEnumEventArgs(string portName)
		{
			_portName = portName;
		}

		public string PortName
		{
			get { return _portName; }
		}
	}

	public delegate void DeviceEnumAddEventHandler(object sender, DevEnumEventArgs e);
	public delegate void DeviceEnumRemoveEventHandler(object sender, DevEnumEventArgs e);

	/// <summary>The printers ToolboxFX has found, by port name.</summary>
	public class EnumerateClientDeviceList
	{
		private Hashtable _devices = Hashtable.Synchronized(new Hashtable());

		public event DeviceEnumAddEventHandler ClientEnumerationAdditionEvent;
		public event DeviceEnumRemoveEventHandler ClientEnumerationRemoveEvent;

		public Hashtable DeviceList
		{
			get { return _devices; }
		}

		public ClientDevice this[string portName]
		{
			get { return (ClientDevice)_devices[portName]; }
		}

		public void Add(ClientDevice device)
		{
			_devices[device.PortName] = device;
			if (ClientEnumerationAdditionEvent != null)
			{
				ClientEnumerationAdditionEvent(this, new DevEnumEventArgs(device.PortName));
			}
		}

		public void Remove(string portName)
		{
			_devices.Remove(portName);
			if (ClientEnumerationRemoveEvent != null)
			{
				ClientEnumerationRemoveEvent(this, new DevEnumEventArgs(portName));
			}
		}
	}
}

namespace Com.HP.App.HPToolkit
{
	/// <summary>The English texts of the string ids; an unknown id answers itself.</summary>
	public class StringFactory
	{
		private static readonly Hashtable _texts = new Hashtable();

		static StringFactory()
		{
			string[] pairs = {
				"res_HP_ToolboxFX", "HP ToolboxFX",
				"res_HPToolboxFX", "HP ToolboxFX",
				"res_pc_recv_fax_not_saved", "The received fax could not be saved on this computer. Receiving faxes to this computer has been turned off.",
				"res_invalid_pw_entry", "The password is not valid.",
				"res_FaxPrinted", "Fax printed",
				"res_FaxPrintedAtDevice", "A fax has been printed at the device.",
				"res_FaxReceived", "Fax received",
				"res_FaxHasBeenReceivedToThisComputer", "A fax has been received to this computer.",
				"res_num_pages_col", "Pages:",
				"res_From", "From:",
				"res_Date_colon", "Date:",
				"res_ViewFax", "View fax",
			};
			for (int i = 0; i < pairs.Length; i += 2)
			{
				_texts[pairs[i]] = pairs[i + 1];
			}
		}

		public string GetString(string id)
		{
			return (string)_texts[id] ?? id;
		}

		public CultureInfo CurrentCulture
		{
			get { return CultureInfo.CurrentCulture; }
		}
	}
}
