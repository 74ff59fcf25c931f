// The example host: plays HP ToolboxFX's part for HPFaxUtilities. It sets the preferences, loads the
// printer file, builds the device list and the status monitor, starts the fax modules, runs one
// command, lets the Windows Forms message loop run a few seconds and shuts down.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;
using Com.HP.HPXML;

namespace FaxUtilitiesHost
{
	/// <summary>
	/// Two paths leave Main: import needs no printer file and returns at once, while every other
	/// command builds a ToolboxFXHost, runs the command, pumps messages, reports and shuts down.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The command word is always args[1] after the printer file, except for import, which
		/// takes the place of the printer file.
		/// </summary>
		const string Usage =
			"FaxUtilitiesHost.exe import outlook|express|lotus|device <file>\n" +
			"FaxUtilitiesHost.exe <printer.xml> phonebook\n" +
			"FaxUtilitiesHost.exe <printer.xml> phonebook-set <phonebook.xml>\n" +
			"FaxUtilitiesHost.exe <printer.xml> wizard-set <wizard.xml>\n" +
			"FaxUtilitiesHost.exe <printer.xml> faxlog [read <key>] [polling on|off]\n" +
			"FaxUtilitiesHost.exe <printer.xml> scrub <days> <megabytes>\n" +
			"FaxUtilitiesHost.exe <printer.xml> settings [print | forward <number> | pc] [notify]\n" +
			"FaxUtilitiesHost.exe <printer.xml> event received|printed|forward-enabled|polling-off|log-changed|connected|disconnected|master-host <id>";

		/// <summary>
		/// Windows Forms windows such as the popups need the main thread to be a single-threaded
		/// apartment.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			// Exit codes: 2 means the arguments were wrong, 1 means a command failed, and 0 means
			// success.
			if (args.Length < 2)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			Preferences.SetValue("AppName", "FaxUtilitiesHost");
			Preferences.SetValue("PhoneBookConnectionTimeout", 30);
			Preferences.SetValue("ScanAppName", "HP Scan");
			if (args[0] == "import")
			{
				// import takes exactly a format and a file, as in import lotus names.csv. Any
				// other argument count returns 2 without printing the usage.
				return args.Length == 3 ? Import(args[1], args[2]) : 2;
			}

			ToolboxFXHost host = new ToolboxFXHost(args[0]);

			// Run does its work at once but hands back its report as a delegate. Output that
			// depends on events and timers is therefore printed only after RunMessageLoop has let
			// them fire.
			Func<int> report = Run(args, host);
			RunMessageLoop(host);
			int result = report();

			foreach (Form form in Application.OpenForms)
			{
				if (form is PopupNotification)
				{
					Console.WriteLine("popup: " + form.Text);
				}
			}
			// Shutdown comes after the report, so the modules are still running while the report
			// reads them.
			host.ShutDown();
			return result;
		}

		/// <summary>
		/// Commands whose outcome is already known wrap it with Result; the others return a
		/// delegate that reads the printer's state after the loop.
		/// </summary>
		static Func<int> Run(string[] args, ToolboxFXHost host)
		{
			ClientDevice device = host.Device;
			StateDevice stateDevice = host.State;
			FaxLogProcessor faxLog = host.FaxLog;
			FaxReceiveSettingsModule faxSettings = host.Settings;
			string error = null;
			switch (args[1])
			{
				case "phonebook":
					string book = new FaxPhoneBookRetriever().GetApplicationData(device, out error);
					Console.WriteLine(error == null ? book : "error " + error);
					return Result(error);
				case "phonebook-set":
				case "wizard-set":
					// Both setters share ISetXmlElements, so one call posts either file's XML;
					// args[2] is the file to read.
					ISetXmlElements setter = args[1] == "phonebook-set" ? (ISetXmlElements)new FaxPhoneBookSetter() : new FaxSetupWizardSetter();
					error = setter.SetElements(device, File.ReadAllText(args[2]));
					Console.WriteLine(error == null ? "done" : "error " + error);
					return Result(error);
				case "faxlog":
					// Options come in pairs: faxlog read 12 polling off handles i=2 (read 12),
					// then i=4 (polling off), then stops at i=6. A trailing word without its value
					// is skipped, and unknown words are ignored.
					for (int i = 2; i + 1 < args.Length; i += 2)
					{
						if (args[i] == "read")
						{
							faxLog.SetFaxLogEntryAsRead(device, args[i + 1]);
						}
						else if (args[i] == "polling")
						{
							// Any value other than on switches polling off.
							faxLog.SetFaxLogPollingState(device, args[i + 1] == "on");
						}
					}
					// The log is printed right away, and the command reports 0 even when LastError
					// gives an error.
					PrintFaxLog(faxLog.GetFaxLog(device, true), faxLog.LastError(device.PortName));
					return Result(null);
				case "scrub":
					// A missing or non-numeric argument throws here, before the message loop and
					// ShutDown are reached.
					faxLog.SetScrubberLimits(device.PortName, int.Parse(args[2]), int.Parse(args[3]));
					return delegate
					{
						ScrubberLimits limits = faxLog.ScrubberLimits(device.PortName);
						Console.WriteLine("scrubber limits: {0} days, {1} MB", limits._numDays, limits._numBytes);
						PrintFaxLog(faxLog.GetFaxLog(device, false), null);
						return 0;
					};
				case "settings":
					// settings alone, or settings notify, only prints the settings. print, forward
					// and pc rewrite every setting: settings forward 123 notify turns forwarding
					// to 123 on, receiving to the PC off, and all four messages on. print turns
					// both forwarding and receiving to the PC off.
					if (args.Length > 2 && args[2] != "notify")
					{
						// notify is read from the last argument, so it may follow the number or
						// stand alone after print or pc.
						error = host.ChangeSettings(args[2] == "forward", args[2] == "forward" ? args[3] : null,
							args[2] == "pc", args[args.Length - 1] == "notify");
						Console.WriteLine(error == null ? "changed" : "error " + error);
					}
					// The exit code comes from reading the settings after the loop, not from the
					// change's error.
					return delegate { return PrintSettings(device, faxSettings); };
				case "event":
					// connected and disconnected switch the device's XmlObjectManager. The
					// AppUtilities writers check it before touching the printer and return its
					// response code when it is not connected.
					XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];
					switch (args[2])
					{
						case "received": stateDevice.ReportFaxReceivedToPc(); break;
						case "printed": stateDevice.ReportFaxPrinted(); break;
						case "forward-enabled": stateDevice.ReportFaxForwardEnabled(); break;
						case "polling-off": stateDevice.ReportPollingSwitchedOff(); break;
						case "log-changed": stateDevice.ReportFaxLogChanged(); break;
						case "master-host": stateDevice.ReportMasterHostChanged(args[3]); break;
						case "connected": xom.SetConnected(true); break;
						case "disconnected": xom.SetConnected(false); break;
						// An unknown event name prints the usage and exits with 1 through Result,
						// whereas too few arguments exits with 2.
						default: Console.Error.WriteLine(Usage); return Result("usage");
					}
					return delegate
					{
						PrintSettings(device, faxSettings);
						PrintFaxLog(faxLog.GetFaxLog(device, false), null);
						return 0;
					};
				default:
					Console.Error.WriteLine(Usage);
					return Result("usage");
			}
		}

		/// <summary>
		/// Wraps an outcome that is already known: a null error gives 0, any message gives 1.
		/// </summary>
		static Func<int> Result(string error)
		{
			return delegate { return error == null ? 0 : 1; };
		}

		/// <summary>Lets timers and popups run: a few seconds, longer while an LEDM printer still holds faxes for this PC.</summary>
		static void RunMessageLoop(ToolboxFXHost host)
		{
			// The loop always runs at least 3 seconds. It runs up to 30 seconds while an LEDM
			// printer with upload enabled still has waiting faxes and names this PC (compared
			// without case) as its master host.
			DateTime start = DateTime.Now;
			StandInPrinter printer = host.Device.Printer;
			while (DateTime.Now - start < TimeSpan.FromSeconds(3) ||
				(DateTime.Now - start < TimeSpan.FromSeconds(30) && printer.Ledm && printer.UploadEnabled && printer.WaitingFaxes.Count > 0 &&
				 string.Equals(printer.MasterHost, host.ThisPC, StringComparison.OrdinalIgnoreCase)))
			{
				// DoEvents runs pending timers and popup messages on this thread; the 50 ms sleep
				// keeps the loop from spinning.
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}

		static int PrintSettings(ClientDevice device, FaxReceiveSettingsModule faxSettings)
		{
			string error;
			FaxReceiveSettings settings = faxSettings.GetFaxSettings(device, out error);
			// The settings line is printed before any error line.
			Console.WriteLine("fax enabled = {0}; {1}", settings.FaxEnabled, settings);
			if (error != null)
			{
				Console.WriteLine("error " + error);
			}
			return error == null ? 0 : 1;
		}

		static void PrintFaxLog(Hashtable log, string error)
		{
			if (error != null)
			{
				Console.WriteLine("error " + error);
			}
			if (log == null)
			{
				return;
			}
			// SortedList orders the entries by key, so the output does not follow the Hashtable's
			// order. This requires the keys to be comparable with one another.
			foreach (DictionaryEntry item in new SortedList(log))
			{
				FaxLogEntry entry = (FaxLogEntry)item.Value;
				Console.WriteLine("{0}  {1}  pages {2}  number {3}  result {4}  read {5}  file {6}", item.Key,
					entry.SentFaxFlag ? "sent" : "received", entry.NumberOfPages, entry.FaxNumber, entry.ResultCode,
					entry.FaxReadFlag, entry.FileReference);
			}
		}

		static int Import(string format, string file)
		{
			IPhoneBookImport importer;
			switch (format)
			{
				case "outlook": importer = new ImportOutlookPhoneBook(); break;
				case "express": importer = new ImportOutlookExpressPhoneBook(); break;
				case "lotus": importer = new ImportLotusNotesPhoneBook(); break;
				case "device": importer = new ImportDeviceExportedPhoneBook(); break;
				default: Console.Error.WriteLine(Usage); return 2;
			}
			if (!importer.ParsePhoneBook(file))
			{
				Console.WriteLine("import failed: " + importer.LastException.Message);
				return 1;
			}
			Console.WriteLine("overwrite entries: " + importer.OverwriteEntries);
			foreach (ImportPhoneBookEntry entry in importer.PhoneBookEntries)
			{
				// Only the device's own export carries speed dials and groups. For a group, its
				// group entries are printed in place of the fax number.
				if (format == "device")
				{
					Console.WriteLine("{0}  {1}  {2}  group {3}", entry.SpeedDialNumber, entry.Name,
						entry.IsGroup ? entry.GroupEntries : entry.FaxNumber, entry.IsGroup);
				}
				else
				{
					Console.WriteLine("{0}  {1}", entry.Name, entry.FaxNumber);
				}
			}
			return 0;
		}
	}
}
