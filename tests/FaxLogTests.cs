using System;
using System.Collections;
using System.IO;
using System.Linq;
using Com.HP.App.Alerts;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Xunit;

namespace HPFaxUtilities.Tests
{
	/// <summary>The fax log and the clean-up of old received fax data.</summary>
	public class FaxLogTests
	{
		/// <summary>
		/// Today's date at eight o'clock, in the same yyyyMMddHHmmss form as the printer's times,
		/// so data dated by it stays inside a 30-day limit.
		/// </summary>
		private static readonly string Today = DateTime.Now.ToString("yyyyMMdd") + "080000";

		/// <summary>
		/// Writes numMinutes into the printer file as NumMinutes. The default is 60000; the
		/// zero-limit test passes 50.
		/// </summary>
		private static Host PrinterWithLog(int numMinutes = 60000)
		{
			StandInPrinter printer = Host.Printer();
			printer.NumMinutes = numMinutes;
			printer.FaxLog.Add(Host.Entry(1, "res_type_send", "20260301091500", "5551000"));
			printer.FaxLog.Add(Host.Entry(2, "res_type_receive", "20260415103000", "5551234"));
			return new Host(printer);
		}

		private static string Describe(Hashtable log)
		{
			// SortedList orders the keys, so the string does not depend on Hashtable order. A
			// received entry marked read gives "key:received:read".
			return string.Join(" ", new SortedList(log).Cast<DictionaryEntry>().Select(e =>
				e.Key + (((FaxLogEntry)e.Value).SentFaxFlag ? ":sent" : ":received") + (((FaxLogEntry)e.Value).FaxReadFlag ? ":read" : "")));
		}

		[Fact]
		public void TheLogIsMergedKeptAndMarkedRead()
		{
			using (Host host = PrinterWithLog().Start())
			{
				Assert.Equal("20260301091500:sent 20260415103000:received", Describe(host.FaxLog.GetFaxLog(host.Device, true)));
				host.FaxLog.SetFaxLogEntryAsRead(host.Device, "20260415103000");

				// A second ToolboxFXHost on the same printer file and AppName, so the read mark
				// below must come from kept data, not from the first host's memory.
				host.Start();

				Assert.Equal("20260301091500:sent 20260415103000:received:read", Describe(host.FaxLog.GetFaxLog(host.Device, true)));
			}
		}

		/// <summary>A received fax's data folder, as the upload leaves it, in the fax log.</summary>
		private static string ReceivedData(Host host, int id, string timeDate, int kilobytes = 1)
		{
			// The folder is named id_timeDate under the log folder's Received folder, as the
			// scrubber test folders must be.
			string folder = Path.Combine(host.FaxLog.FaxLogFolder(host.Device.PortName), "Received", id + "_" + timeDate);
			Directory.CreateDirectory(folder);
			// Zero bytes, kilobytes times 1024 of them: the size test's two folders hold 700 KB
			// each.
			File.WriteAllBytes(Path.Combine(folder, "faxpage1"), new byte[kilobytes * 1024]);
			FaxLogEntry entry = new FaxLogEntry(id.ToString(), folder, "faxpage.pdf", "res_type_receive", timeDate, 1, "5551234",
				"res_ok", false, null, false, null, null, null, host.Device.PortName);
			// Adding the entry makes the folder part of the log, which is what the scrubber looks
			// at.
			host.FaxLog.AddFaxLogEntry(host.Device, entry);
			return folder;
		}

		[Fact]
		public void DataOlderThanTheDayLimitIsDeleted()
		{
			using (Host host = PrinterWithLog().Start())
			{
				host.Device.Printer.FaxLog.Add(Host.Entry(3, "res_type_receive", Today, "5551234"));
				string old = ReceivedData(host, 2, "20260415103000");
				string recent = ReceivedData(host, 3, Today);

				// 30 days and no size limit; the test expects only the older folder to go and
				// today's folder to stay.
				host.FaxLog.SetScrubberLimits(host.Device.PortName, 30, 0);
				// The scrubber runs in the background, so Pump waits up to 5 seconds and returns
				// as soon as the old folder is gone.
				host.Pump(() => !Directory.Exists(old), 5);

				Assert.False(Directory.Exists(old));
				Assert.True(Directory.Exists(recent));
				Assert.Equal(30, host.FaxLog.ScrubberLimits(host.Device.PortName)._numDays);
			}
		}

		[Fact]
		public void TheByteLimitDeletesTheOldestDataFirst()
		{
			using (Host host = PrinterWithLog().Start())
			{
				string older = ReceivedData(host, 1, "20260301091500", 700);
				string newer = ReceivedData(host, 2, "20260415103000", 700);

				// No day limit, only the size limit of 1; the test expects the older folder
				// deleted first and the newer one kept.
				host.FaxLog.SetScrubberLimits(host.Device.PortName, 0, 1);
				host.Pump(() => !Directory.Exists(older), 5);

				Assert.False(Directory.Exists(older));
				Assert.True(Directory.Exists(newer));
			}
		}

		[Fact]
		public void LimitsOfZeroStopTheScrubber()
		{
			using (Host host = PrinterWithLog(50).Start())
			{
				// Each Pump lets the scrubber run under the lowered NumMinutes before the limits
				// change again.
				host.FaxLog.SetScrubberLimits(host.Device.PortName, 30, 0);
				host.Pump(() => false, 0.3);
				host.FaxLog.SetScrubberLimits(host.Device.PortName, 0, 0);
				host.Pump(() => false, 0.3);
				// The data is made only after both limits were set to zero, so it survives only if
				// zero limits stop further scrubbing.
				string old = ReceivedData(host, 2, "20260415103000");
				host.Pump(() => false, 0.5);

				Assert.True(Directory.Exists(old));
			}
		}

		[Fact]
		public void PrinterEntriesOfTheSameTimeKeepBoth()
		{
			StandInPrinter printer = Host.Printer();
			printer.FaxLog.Add(Host.Entry(1, "res_type_send", "20260301091500", "5551000"));
			printer.FaxLog.Add(Host.Entry(2, "res_type_send", "20260301091500", "5552000"));
			using (Host host = new Host(printer).Start())
			{
				Hashtable log = host.FaxLog.GetFaxLog(host.Device, true);

				// Two printer entries share one time; the test expects the second to be keyed with
				// three zeros appended, while the first keeps the plain time.
				Assert.Equal("5552000", ((FaxLogEntry)log["20260301091500000"]).FaxNumber);
				Assert.Equal("5551000", ((FaxLogEntry)log["20260301091500"]).FaxNumber);
			}
		}

		[Fact]
		public void APendingEntryThePrinterNoLongerHasIsDropped()
		{
			using (Host host = PrinterWithLog().Start())
			{
				FaxLogEntry pending = new FaxLogEntry("7", null, null, "res_type_send", null, 1, "5557777", "pending", false,
					null, false, null, null, null, host.Device.PortName);
				// AddFaxLogEntry returns the key under which the pending entry is kept.
				string key = host.FaxLog.AddFaxLogEntry(host.Device, pending);
				Assert.NotNull(host.FaxLog.GetFaxLogEntry(host.Device.PortName, key));

				// The printer's log cannot be read while it holds an entry with no time: the entry is kept.
				Com.HP.HPXML.Mapper.FaxLogEntry undated = Host.Entry(8, "res_type_send", null, "5558888");
				host.Device.Printer.FaxLog.Add(undated);
				Assert.True(host.FaxLog.GetFaxLog(host.Device, true).ContainsKey(key));
				// LastError gives the last error code recorded for the port.
				Assert.Equal("904", host.FaxLog.LastError(host.Device.PortName));

				host.Device.Printer.FaxLog.Remove(undated);
				// Once the printer's log reads again, it lacks the pending entry, so the test
				// expects that entry to be dropped.
				Assert.False(host.FaxLog.GetFaxLog(host.Device, true).ContainsKey(key));
			}
		}

		[Fact]
		public void WithPollingOnTheLogChangedEventReadsTheNewEntry()
		{
			using (Host host = PrinterWithLog().Start())
			{
				host.FaxLog.SetFaxLogPollingState(host.Device, true);
				host.Device.Printer.FaxLog.Add(Host.Entry(3, "res_type_send", "20261201120000", "5553000"));

				// The test expects this event alone to bring the new printer entry into the log.
				host.State.ReportFaxLogChanged();

				Assert.True(host.FaxLog.GetFaxLog(host.Device, false).ContainsKey("20261201120000"));
				Assert.True(host.FaxLog.IsFaxLogPollingTurnedOn(host.Device.DeviceIdentifier));
			}
		}

		[Fact]
		public void PollingWaitsForTheStatusMonitorOfAPrinterAddedLater()
		{
			using (Host host = PrinterWithLog().Start())
			{
				StandInPrinter later = Host.Printer();
				later.PortName = "USB003";
				// The first pass adds the printer after the start, and the second pass after a
				// restart. The time differs by the pass number, so the second pass cannot succeed
				// on the first pass's entry.
				for (int start = 1; start <= 2; start++)
				{
					if (start == 2)
					{
						host.Start();	// its polling and settings are now read from what was kept
					}
					ClientDevice device = host.AddPrinter(later);
					host.FaxLog.SetFaxLogPollingState(device, true);
					StateDevice state = new StateDevice(later.PortName, false);
					host.App.Alerts.GetMasterManager.AddStateDevice(state);
					string timeDate = "2026120" + start + "120000";
					device.Printer.FaxLog.Add(Host.Entry(start, "res_type_send", timeDate, "5553000"));

					// The status monitor is added after polling is turned on, so Pump raises the
					// event again each round until the entry appears, waiting up to 10 seconds.
					host.Pump(() => { state.ReportFaxLogChanged(); return host.FaxLog.GetFaxLog(device, false).ContainsKey(timeDate); });

					Assert.True(host.FaxLog.GetFaxLog(device, false).ContainsKey(timeDate));
				}
			}
		}

		[Fact]
		public void ARemovedPrinterLeavesNoScrubberNorLogHandler()
		{
			using (Host host = PrinterWithLog().Start())
			{
				host.FaxLog.SetFaxLogPollingState(host.Device, true);
				host.FaxLog.SetScrubberLimits(host.Device.PortName, 30, 0);
				FaxLogSettings settings = (FaxLogSettings)host.FaxLog[host.Device.PortName];

				host.App.DeviceList.Remove(host.Device.PortName);

				Assert.Null(settings.ScrubberTimer);
				// Raising the event after the removal must not throw.
				host.State.ReportFaxLogChanged();
			}
		}
	}
}
