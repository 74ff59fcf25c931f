/*
 * Gives each test its own temp folder with a printer file and a unique AppName in the static
 * Preferences. It starts ToolboxFXHost on that file, exposes its modules, and on Dispose cleans up
 * uploads, forms and folders. Preferences and Application.OpenForms are shared by all tests, so
 * parallel runs are turned off.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;
using FaxUtilitiesHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPFaxUtilities.Tests
{
	/// <summary>Starts the example host's ToolboxFX part on a printer file of the test's own.</summary>
	public class Host : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "hpfax-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// A new name for each Host, so persisted files stay apart: the stub PersistenceManager
		/// keeps them under AppName.
		/// </summary>
		public readonly string AppName = "HPFaxTests" + Guid.NewGuid().ToString("N");
		public readonly string PrinterFile;
		public ToolboxFXHost App;
		public ClientDevice Device;
		public StateDevice State;
		public FaxLogProcessor FaxLog;
		public FaxReceiveSettingsModule Settings;
		public IncomingFaxFactory FaxReceive;

		public Host(StandInPrinter printer)
		{
			Directory.CreateDirectory(Folder);
			PrinterFile = Path.Combine(Folder, "printer.xml");
			// Set before Save, because Save writes to FileName, which XmlSerializer ignores.
			printer.FileName = PrinterFile;
			printer.Save();
			// Preferences is static, so these values replace those of any earlier Host.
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
			// id plus 100, so id 2 gives 102.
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
				// Named "<id>-<n>.tif", for example 2-1.tif, and saved in Folder, where PagePath
				// resolves it.
				string page = faxLogID + "-" + i + ".tif";
				using (Bitmap bitmap = new Bitmap(40, 20))
				{
					bitmap.Save(Path.Combine(Folder, page), ImageFormat.Tiff);
				}
				fax.Pages.Add(page);
			}
			return fax;
		}

		/// <summary>A printer found after the start, as ToolboxFX adds it; its status monitor comes later.</summary>
		public ClientDevice AddPrinter(StandInPrinter printer)
		{
			// A file per port, such as USB003.xml, beside the main printer file, so its pages
			// resolve in the same folder.
			printer.FileName = Path.Combine(Folder, printer.PortName + ".xml");
			printer.Save();
			ClientDevice device = new ClientDevice(printer.FileName);
			device["FaxReceive"] = new IncomingFaxFactory(device);
			App.DeviceList.Add(device);
			return device;
		}

		/// <summary>Starts the modules as ToolboxFX does (a restart when called again).</summary>
		public Host Start()
		{
			// A restart when called again: a new host on the same PrinterFile and AppName replaces
			// every module field, so kept data is read back.
			App = new ToolboxFXHost(PrinterFile);
			Device = App.Device;
			State = App.State;
			FaxReceive = App.FaxReceive;
			FaxLog = App.FaxLog;
			Settings = App.Settings;
			return this;
		}

		public StandInPrinter Saved
		{
			// Loads the file on each call, so tests see what was written, not the in-memory
			// printer.
			get { return StandInPrinter.Load(PrinterFile); }
		}

		/// <summary>
		/// Runs the message loop so timers and events fire. It returns at the time limit even if
		/// done never becomes true, so callers assert afterwards; 5 seconds gives about 250 rounds
		/// of 20 ms.
		/// </summary>
		public void Pump(Func<bool> done, double seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public string Change(bool forward, string number, bool toPC, bool notify)
		{
			return App.ChangeSettings(forward, number, toPC, notify);
		}

		public void Dispose()
		{
			if (FaxReceive != null)
			{
				FaxReceive.CleanUp();
			}
			// A copy of OpenForms, since closing a form changes the collection.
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
			// Also deletes files beside the settings folder whose names start with its name.
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(settings), Path.GetFileName(settings) + "*"))
			{
				File.Delete(file);
			}
		}
	}
}
