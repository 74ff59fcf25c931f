// The part of ToolboxFX that the example host (and the tests) play: it builds the device list and the
// status monitor for one printer file, starts the fax modules, changes the fax receive settings as
// ToolboxFX's dialog does, and shuts the modules down.
using System.Collections;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;

namespace FaxUtilitiesHost
{
	/// <summary>
	/// Builds the device list, state device and fax modules for one printer file. Call ShutDown
	/// once when done.
	/// </summary>
	public class ToolboxFXHost
	{
		public readonly ClientDevice Device;
		public readonly EnumerateClientDeviceList DeviceList = new EnumerateClientDeviceList();
		public readonly InitAlerts Alerts = new InitAlerts();
		public readonly StateDevice State;
		public readonly IncomingFaxFactory FaxReceive;
		public readonly FaxLogProcessor FaxLog = new FaxLogProcessor();
		public readonly FaxReceiveSettingsModule Settings = new FaxReceiveSettingsModule();

		public ToolboxFXHost(string printerFile)
		{
			Device = new ClientDevice(printerFile);
			DeviceList.Add(Device);
			State = new StateDevice(Device.PortName, Device.Printer.Ledm);
			// The state device is registered before the modules start. Fax log polling can then
			// hook its event directly instead of falling back to a timer.
			Alerts.GetMasterManager.AddStateDevice(State);
			FaxReceive = new IncomingFaxFactory(Device);
			// This is stored on the device before the modules start, because a failed page save
			// looks it up there to turn fax upload off.
			Device["FaxReceive"] = FaxReceive;
			Hashtable modules = new Hashtable();
			modules["Enumeration"] = DeviceList;
			modules["Alerts"] = Alerts;
			modules["FaxLogProcessor"] = FaxLog;
			foreach (IStartupModule module in Modules)
			{
				module.InitializeModule(modules);
			}
		}

		/// <summary>
		/// A new array is built on each call, in the same order for InitializeModule and ShutDown.
		/// </summary>
		private IStartupModule[] Modules
		{
			get { return new IStartupModule[] { FaxLog, Settings }; }
		}

		/// <summary>This PC as the printer's fax master host.</summary>
		public string ThisPC
		{
			// A computer "PC1" on port "USB001" gives "PC1_USB001". The message loop compares the
			// printer's master host with this value.
			get { return AppUtilities.ComputerName + "_" + Device.PortName; }
		}

		/// <summary>Changes the fax receive settings as ToolboxFX's dialog does; answers the error.</summary>
		public string ChangeSettings(bool forward, string number, bool toPC, bool notify)
		{
			FaxReceiveSettings changed = new FaxReceiveSettings(Device);
			changed.FaxForward = forward;
			changed.FaxForwardNumber = number;
			changed.ReceiveToPC = toPC;
			// Only a PC that receives faxes claims the master host; otherwise the ID is cleared.
			changed.MasterHostID = toPC ? ThisPC : null;
			changed.DisplayMsgWhenFaxPrinted = notify;
			changed.DisplayMsgWhenFaxReceived = notify;
			changed.DisplayMsgWhenFaxActivity = notify;
			changed.DisplayMsgWhenFaxUploaded = notify;
			string error;
			Settings.ChangeFaxSettings(Device, changed, null, out error);
			return error;
		}

		public void ShutDown()
		{
			foreach (IStartupModule module in Modules)
			{
				module.ShutDown();
			}
			((IDeviceObject)FaxReceive).CleanUp();
		}
	}
}
