using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPFaxUtilities.Tests
{
	/// <summary>Plays ToolboxFX's part, as the example host does, on a printer file of the test's own.</summary>
	public class Host : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "hpfax-" + Guid.NewGuid().ToString("N"));
		public readonly string AppName = "HPFaxTests" + Guid.NewGuid().ToString("N");
		public readonly string PrinterFile;
		public ClientDevice Device;
		public StateDevice State;
		public FaxLogProcessor FaxLog;
		public FaxReceiveSettingsModule Settings;
		public IncomingFaxFactory FaxReceive;

		public Host(StandInPrinter printer)
		{
			Directory.CreateDirectory(Folder);
			PrinterFile = Path.Combine(Folder, "printer.xml");
			printer.FileName = PrinterFile;
			printer.Save();
			Preferences.SetValue("AppName", AppName);
			Preferences.SetValue("PhoneBookConnectionTimeout", 30);
			Preferences.SetValue("ScanAppName", "HP Scan");
		}

		public static StandInPrinter Printer(bool ledm = false)
		{
			StandInPrinter printer = new StandInPrinter();
			printer.PortName = "USB00" + (ledm ? "2" : "1");
			printer.Model = "HP LaserJet M1522nf MFP";
			printer.FriendlyName = "HP LaserJet M1522nf";
			printer.Identifier = "CN" + Guid.NewGuid().ToString("N").Substring(0, 8);
			printer.Ledm = ledm;
			printer.FaxLogFolderPrefix = "fax";
			printer.ImageFilter = "pdf,jpg";
			return printer;
		}

		public static Com.HP.HPXML.Mapper.FaxLogEntry Entry(int id, string type, string timeDate, string number)
		{
			Com.HP.HPXML.Mapper.FaxLogEntry entry = new Com.HP.HPXML.Mapper.FaxLogEntry();
			entry.EntryID = id;
			entry.SWFaxLogEntryID = 100 + id;
			entry.SessionType = type;
			entry.TimeDate = timeDate;
			entry.NumPages = 1;
			entry.FaxNumber = number;
			entry.ResultCode = "res_ok";
			return entry;
		}

		/// <summary>A fax waiting on the printer, with TIFF pages.</summary>
		public WaitingFax Waiting(int faxLogID, int pages)
		{
			WaitingFax fax = new WaitingFax();
			fax.FaxLogID = faxLogID;
			for (int i = 1; i <= pages; i++)
			{
				string page = faxLogID + "-" + i + ".tif";
				using (Bitmap bitmap = new Bitmap(40, 20))
				{
					bitmap.Save(Path.Combine(Folder, page), ImageFormat.Tiff);
				}
				fax.Pages.Add(page);
			}
			return fax;
		}

		/// <summary>Starts the modules as ToolboxFX does (a restart when called again).</summary>
		public Host Start()
		{
			Device = new ClientDevice(PrinterFile);
			EnumerateClientDeviceList deviceList = new EnumerateClientDeviceList();
			deviceList.Add(Device);
			InitAlerts alerts = new InitAlerts();
			State = new StateDevice(Device.PortName, Device.Printer.Ledm);
			alerts.GetMasterManager.AddStateDevice(State);
			FaxReceive = new IncomingFaxFactory(Device);
			Device["FaxReceive"] = FaxReceive;
			FaxLog = new FaxLogProcessor();
			Settings = new FaxReceiveSettingsModule();
			Hashtable modules = new Hashtable();
			modules["Enumeration"] = deviceList;
			modules["Alerts"] = alerts;
			modules["FaxLogProcessor"] = FaxLog;
			FaxLog.InitializeModule(modules);
			Settings.InitializeModule(modules);
			return this;
		}

		public StandInPrinter Saved
		{
			get { return StandInPrinter.Load(PrinterFile); }
		}

		public void Pump(Func<bool> done, double seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>Changes the settings as ToolboxFX's dialog does.</summary>
		public string Change(bool forward, string number, bool toPC, bool notify)
		{
			FaxReceiveSettings changed = new FaxReceiveSettings(Device);
			changed.FaxForward = forward;
			changed.FaxForwardNumber = number;
			changed.ReceiveToPC = toPC;
			changed.MasterHostID = toPC ? AppUtilities.ComputerName + "_" + Device.PortName : null;
			changed.DisplayMsgWhenFaxPrinted = changed.DisplayMsgWhenFaxReceived = notify;
			changed.DisplayMsgWhenFaxActivity = changed.DisplayMsgWhenFaxUploaded = notify;
			string error;
			Settings.ChangeFaxSettings(Device, changed, null, out error);
			return error;
		}

		public void Dispose()
		{
			if (FaxReceive != null)
			{
				FaxReceive.CleanUp();
			}
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				form.Close();
			}
			Directory.Delete(Folder, true);
			string settings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\" + AppName + "\\Settings";
			if (Directory.Exists(settings))
			{
				Directory.Delete(settings, true);
			}
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(settings), Path.GetFileName(settings) + "*"))
			{
				File.Delete(file);
			}
		}
	}
}
