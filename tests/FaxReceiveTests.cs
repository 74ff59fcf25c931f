using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;
using Xunit;
using FaxLogEntry = Com.HP.App.HPFaxUtilities.FaxLogEntry;

namespace HPFaxUtilities.Tests
{
	/// <summary>The fax receive settings and receiving faxes to this PC.</summary>
	public class FaxReceiveTests
	{
		/// <summary>A printer with two received faxes waiting, one with a sender number, one without.</summary>
		private static Host PrinterWithFaxes(bool ledm, bool uploadToThisPC, int pages = 2)
		{
			StandInPrinter printer = Host.Printer(ledm);
			printer.FaxLog.Add(Host.Entry(2, "res_type_receive", "20261201103000", "555-1234"));
			printer.FaxLog.Add(Host.Entry(3, "res_type_receive", "20261202080000", ""));
			Host host = new Host(printer);
			// The page TIFFs are written to the Host folder, beside the printer file, because
			// PagePath resolves page names against that file's folder.
			printer.WaitingFaxes.Add(host.Waiting(2, pages));
			printer.WaitingFaxes.Add(host.Waiting(3, 1));
			printer.UploadEnabled = uploadToThisPC;
			// When uploading to this PC, MasterHost is the computer name and the port joined by an
			// underscore; otherwise it is null and upload is off.
			printer.MasterHost = uploadToThisPC ? AppUtilities.ComputerName + "_" + printer.PortName : null;
			// Saved again because the Host constructor already wrote the printer file before the
			// faxes were added.
			printer.Save();
			return host;
		}

		[Fact]
		public void SettingsChangedToReceiveToThisPCAreKept()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				// Change returns null when there is no error; here forwarding is off and receiving
				// to the PC is on with notifications.
				Assert.Null(host.Change(false, null, true, true));
				Assert.True(host.Saved.UploadEnabled);
				Assert.Equal(host.App.ThisPC, host.Saved.MasterHost);

				host.Start();
				string error;
				FaxReceiveSettings settings = host.Settings.GetFaxSettings(host.Device, out error);

				Assert.Null(error);
				// Notification on sets both display flags, and the test expects both to survive
				// the restart.
				Assert.True(settings.ReceiveToPC && settings.DisplayMsgWhenFaxPrinted && settings.DisplayMsgWhenFaxUploaded);
				Assert.Equal(host.App.ThisPC, settings.MasterHostID);
			}
		}

		[Fact]
		public void FaxesAreReceivedToThisPCFromAPmlPrinter()
		{
			using (Host host = PrinterWithFaxes(false, false).Start())
			{
				host.Change(false, null, true, true);
				StringWriter scanAppTasks = new StringWriter();
				TextWriter standardError = Console.Error;
				// The stub DebugOutput writes to standard error, so capturing it lets the test
				// match the scan-application task. The finally block restores the stream even if
				// the report throws.
				Console.SetError(scanAppTasks);
				try
				{
					host.State.ReportFaxReceivedToPc();
				}
				finally
				{
					Console.SetError(standardError);
				}

				// Accepts either order of the two outputs: JPEG at 120 with PDF, or PDF with JPEG
				// at 120.
				Assert.Matches(@"/MfpDtf 1 /OutType (JPEG /OutX 120 /OutType2 PDF|PDF /OutType2 JPEG /OutX2 120)", scanAppTasks.ToString());
				// In the stub, ConfirmPageReceived removes each page and then the emptied fax, so
				// an empty list means every page was confirmed.
				Assert.Empty(host.Saved.WaitingFaxes);
				FaxLogEntry withNumber = host.FaxLog.GetFaxLogEntry(host.Device.PortName, "20261201103000");
				FaxLogEntry without = host.FaxLog.GetFaxLogEntry(host.Device.PortName, "20261202080000");
				Assert.EndsWith(Path.Combine("Received", "555-1234", "20261201103000"), withNumber.FileReference);
				// A fax with no sender number is expected under OtherFaxes instead of a number
				// folder.
				Assert.EndsWith(Path.Combine("Received", "OtherFaxes", "20261202080000"), without.FileReference);
				Assert.Equal(new[] { "faxpage1", "faxpage2" }, Directory.GetFiles(withNumber.FileReference).Select(Path.GetFileName).OrderBy(f => f));
				Assert.True(File.Exists(Path.Combine(without.FileReference, "faxpage1")));
				// One popup is expected for each of the two faxes.
				Assert.Equal(2, Application.OpenForms.OfType<PopupNotification>().Count());
			}
		}

		[Fact]
		public void AnLedmPrintersFaxesBecomeOnePdfEach()
		{
			using (Host host = PrinterWithFaxes(true, true, 3).Start())
			{
				// No event is posted: upload to this PC is already set in the printer file. The
				// check reads the in-memory printer that ConfirmPageReceived changes, waiting up
				// to 20 seconds.
				host.Pump(() => host.Device.Printer.WaitingFaxes.Count == 0, 20);

				FaxLogEntry fax = host.FaxLog.GetFaxLogEntry(host.Device.PortName, "20261201103000");
				string pdf = File.ReadAllText(Path.Combine(fax.FileReference, "faxpage.pdf"));
				// The \b after Page keeps "/Type /Pages" from being counted, so 3 means one page
				// object for each TIFF.
				Assert.Equal(3, Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
			}
		}

		[Fact]
		public void APageIsNotTakenWithoutThePrintersPassword()
		{
			using (Host host = PrinterWithFaxes(false, false).Start())
			{
				host.Device.Printer.Password = "secret";
				FaxUploadElementMapper mapper = (FaxUploadElementMapper)((XmlObjectManager)host.Device["XmlObjectManager"]).GetUiElementMapper("FaxUploadElementMapper");

				// With a password set and none given, the stub's ConfirmPageReceived answers
				// "401", and the test expects the manager's constructor to throw. The saved file
				// must still show both pages of the first fax.
				Assert.Throws<DevicePasswordException>(() => new FaxJobUploadManager(mapper.FaxDocuments[0], host.FaxLog, host.App.ThisPC, host.Device));
				Assert.Equal(2, host.Saved.WaitingFaxes[0].Pages.Count);

				host.Change(false, null, true, false);
				using (Timer user = new Timer())
				{
					// The timer's ticks run while the modal PasswordForm pumps messages. Every 100
					// ms it answers any open password form with the printer's password and OK.
					user.Interval = 100;
					user.Tick += delegate
					{
						foreach (PasswordForm asked in Application.OpenForms.OfType<PasswordForm>().ToArray())
						{
							asked.Password = "secret";
							asked.DialogResult = DialogResult.OK;
						}
					};
					user.Start();
					host.State.ReportFaxReceivedToPc();
				}
				Assert.Empty(host.Saved.WaitingFaxes);
			}
		}

		[Fact]
		public void ForwardingWithNoNumberOrTurnedOffAtThePrinterIsOff()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				host.Change(true, "5551234", false, false);
				Assert.True(host.Saved.ForwardEnabled);

				// An empty number with forwarding asked for is expected to leave forwarding off in
				// the printer file.
				host.Change(true, "", false, false);
				Assert.False(host.Saved.ForwardEnabled);

				host.Change(true, "5551234", false, false);
				string error;
				Assert.True(host.Settings.GetFaxSettings(host.Device, out error).FaxForward);
				// Changed only in memory; the stub mapper reads ForwardEnabled from the printer
				// object, so the next GetFaxSettings sees it.
				host.Device.Printer.ForwardEnabled = false;
				Assert.False(host.Settings.GetFaxSettings(host.Device, out error).FaxForward);
			}
		}

		[Fact]
		public void TheFaxPrintedEventShowsThePopup()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				host.Change(false, null, false, true);

				host.State.ReportFaxPrinted();

				// Only notification is on; the popup title is expected to end with "Fax printed".
				Assert.Contains(Application.OpenForms.OfType<PopupNotification>(), f => f.Text.EndsWith("Fax printed"));
			}
		}

		[Fact]
		public void APrinterAddedAfterTheStartIsFollowed()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				StandInPrinter later = Host.Printer();
				later.PortName = "USB003";
				ClientDevice device = host.AddPrinter(later);
				FaxReceiveSettings notify = new FaxReceiveSettings(device);
				notify.DisplayMsgWhenFaxPrinted = true;
				string error;
				host.Settings.ChangeFaxSettings(device, notify, null, out error);
				StateDevice state = new StateDevice(later.PortName, false);
				// The status monitor comes after the settings change, as for a printer added
				// later.
				host.App.Alerts.GetMasterManager.AddStateDevice(state);

				// Keeps raising the event until a popup opens, for up to 10 seconds.
				host.Pump(() => { state.ReportFaxPrinted(); return Application.OpenForms.OfType<PopupNotification>().Any(); });
				Assert.Contains(Application.OpenForms.OfType<PopupNotification>(), f => f.Text.EndsWith("Fax printed"));

				// Forwarding turned on at the printer while it was away is seen when it comes back.
				XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];
				// The stub's SetConnected saves Connected and raises DeviceDisconnected or
				// DeviceConnected.
				xom.SetConnected(false);
				device.Printer.ForwardEnabled = true;
				device.Printer.ForwardNumber = "5551234";
				xom.SetConnected(true);
				Assert.True(((FaxReceiveSettings)host.Settings[later.PortName]).FaxForward);
			}
		}

		[Fact]
		public void APrinterWithFaxOffDisconnectsQuietly()
		{
			StandInPrinter printer = Host.Printer();
			printer.FaxEnabled = false;
			using (Host host = new Host(printer).Start())
			{
				((XmlObjectManager)host.Device["XmlObjectManager"]).SetConnected(false);

				// The stub saves Connected before raising the event, so this checks the call came
				// back without error.
				Assert.False(host.Saved.Connected);
			}
		}

		[Theory]
		[InlineData("master-host")]
		[InlineData("forward-enabled")]
		[InlineData("polling-off")]
		[InlineData("disconnected")]
		public void EventsThatEndReceivingToThisPC(string reported)
		{
			using (Host host = PrinterWithFaxes(false, false).Start())
			{
				host.Change(false, null, true, true);
				switch (reported)
				{
					// master-host and polling-off are expected to clear MasterHost in the file.
					// Every case except disconnected is expected to turn the upload message off.
					// All four end ReceiveToPC.
					case "master-host": host.State.ReportMasterHostChanged("someone_else"); break;
					case "forward-enabled": host.State.ReportFaxForwardEnabled(); break;
					case "polling-off": host.State.ReportPollingSwitchedOff(); break;
					case "disconnected": ((XmlObjectManager)host.Device["XmlObjectManager"]).SetConnected(false); break;
				}
				FaxReceiveSettings settings = (FaxReceiveSettings)host.Settings[host.Device.PortName];
				Assert.False(settings.ReceiveToPC);
				Assert.Equal(reported != "disconnected", !settings.DisplayMsgWhenFaxUploaded);
				Assert.Equal(reported == "master-host" || reported == "polling-off", host.Saved.MasterHost == null);

				// After receiving to this PC has ended, the report must leave both faxes waiting.
				host.State.ReportFaxReceivedToPc();
				Assert.Equal(2, host.Saved.WaitingFaxes.Count);
			}
		}
	}
}
