/*
 * Tests the fax utilities against a printer object from Host.Printer(). The tests cover reading
 * its speed-dial book into a saved string, writing a saved XML book back, posting fax set-up
 * wizard values, and converting group membership to and from the device's 100-character form. Each
 * test starts a Host around the printer and reads host.Saved to see what was written. A
 * disconnected printer must give error 901 and keep its three entries.
 */
using System;
using System.Linq;
using Com.HP.App.HPFaxUtilities;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML.PLSXML;
using Xunit;

namespace HPFaxUtilities.Tests
{
	/// <summary>Saving the printer's phone book, restoring it, restoring the fax set-up wizard settings.</summary>
	public class PhoneBookTests
	{
		/// <summary>
		/// This is the device form of a group with members 1, 2 and 9, 100 characters long, as
		/// GroupsKeepTheDevicesBitLayout asserts.
		/// </summary>
		private static readonly string Group129 = "C08" + new string('0', 97);

		private static SpeedDialEntryType Entry(int id, string name, string number, string group = null)
		{
			SpeedDialEntryType entry = new SpeedDialEntryType();
			entry.EntryID = id;
			entry.Name = name;
			entry.FaxNumber = number;
			entry.Group = group != null;
			// Group is set exactly when a member string is given; callers pass a null number for
			// groups.
			entry.GroupEntries = group;
			return entry;
		}

		private static Host PrinterWithBook(bool connected = true)
		{
			StandInPrinter printer = Host.Printer();
			printer.Connected = connected;
			// The book holds two individuals and group 9, whose members are 1, 2 and 9.
			printer.PhoneBook.SpeedDials = new[] { Entry(1, "Alice", "5551111"), Entry(2, "Bob", "5552222"), Entry(9, "Team", null, Group129) };
			return new Host(printer);
		}

		[Fact]
		public void ThePrintersPhoneBookIsReadForSaving()
		{
			using (Host host = PrinterWithBook().Start())
			{
				string error;
				string book = new FaxPhoneBookRetriever().GetApplicationData(host.Device, out error);

				Assert.Null(error);
				// Each entry is written as {id~name~group flag~number or member list}, with the
				// group's device string turned back into 1,2,9, and the whole string ends with a
				// double quote.
				Assert.Equal("{1~Alice~0~5551111}{2~Bob~0~5552222}{9~Team~1~1,2,9}\"", book);
			}
		}

		[Fact]
		public void ASavedPhoneBookIsRestoredIndividualsFirst()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				// The group is listed before the members it refers to, so the test can check that
				// the setter writes individuals first.
				string xml = "<FaxPhoneBook xmlns=\"" + FaxPhoneBook.Namespace + "\"><SpeedDials>" +
					"<SpeedDialEntry><EntryID>9</EntryID><Name>Team</Name><Group>1</Group><GroupEntries>" + Group129 + "</GroupEntries></SpeedDialEntry>" +
					"<SpeedDialEntry><EntryID>1</EntryID><Name>Alice</Name><Group>0</Group><FaxNumber>5551111</FaxNumber></SpeedDialEntry>" +
					"<SpeedDialEntry><EntryID>2</EntryID><Name>Bob</Name><Group>0</Group><FaxNumber>5552222</FaxNumber></SpeedDialEntry>" +
					"</SpeedDials></FaxPhoneBook>";

				Assert.Null(new FaxPhoneBookSetter().SetElements(host.Device, xml));
				// The entries come back ordered 1, 2, 9, with the group's device string unchanged.
				Assert.Equal(new[] { "1 Alice 5551111", "2 Bob 5552222", "9 Team " + Group129 },
					host.Saved.PhoneBook.SpeedDials.Select(e => e.EntryID + " " + e.Name + " " + (e.Group ? e.GroupEntries : e.FaxNumber)));
			}
		}

		[Fact]
		public void SavedWizardSettingsArePostedToThePrinter()
		{
			using (Host host = new Host(Host.Printer()).Start())
			{
				// Only some settings are given, and Year and DateFormat are passed through as
				// text.
				string xml = "<FaxSetupWizard xmlns=\"" + FaxPhoneBook.Namespace + "\">" +
					"<UserInformation><FaxCompanyName>Example Ltd</FaxCompanyName></UserInformation>" +
					"<FaxLine><DedicatedFaxLineUsed>true</DedicatedFaxLineUsed></FaxLine>" +
					"<FaxOptions><RingsToAnswer>5</RingsToAnswer><Redial><OnBusy>1</OnBusy></Redial><LineMonitorVolume>2</LineMonitorVolume></FaxOptions>" +
					"<Date><DateFormat>2</DateFormat><Year>2026</Year></Date></FaxSetupWizard>";

				Assert.Null(new FaxSetupWizardSetter().SetElements(host.Device, xml));
				var values = host.Saved.Configuration.ToDictionary(v => v.Name, v => v.Value);
				Assert.Equal("Example Ltd", values["FaxCompanyName"]);
				// The boolean true is posted as 1.
				Assert.Equal("1", values["DedicatedFaxLineUsed"]);
				// AnsweringServiceUsed is absent from the XML but is still posted, as 0.
				Assert.Equal("0", values["AnsweringServiceUsed"]);
				// OnBusy, nested under Redial, is posted under the flattened name RedialOnBusy.
				Assert.Equal("1", values["RedialOnBusy"]);
				Assert.Equal("5", values["RingsToAnswer"]);
				Assert.Equal("2", values["LineMonitorVolume"]);
				Assert.Equal("2", values["DateFormat"]);
				Assert.Equal("2026", values["Year"]);
			}
		}

		[Fact]
		public void GroupsKeepTheDevicesBitLayout()
		{
			// Members 1, 2 and 9 encode to the 100-character form and decode back to the comma
			// list.
			Assert.Equal(Group129, new FaxPhoneBookGroup(new[] { 1, 2, 9 }).ToString());
			Assert.Equal("1,2,9", new FaxPhoneBookGroup(Group129).GetGroupEntriesString());
			// A lone 1 in the last of the 100 characters maps to entry 400.
			Assert.Equal("400", new FaxPhoneBookGroup(new string('0', 99) + "1").GetGroupEntriesString());
			// A string far shorter than 100 characters is rejected with a plain Exception.
			Assert.Throws<Exception>(() => new FaxPhoneBookGroup("C08"));
		}

		[Fact]
		public void AnUnreachablePrinterGivesAnErrorNotABook()
		{
			using (Host host = PrinterWithBook(false).Start())
			{
				string error;
				// Retrieving from the unreachable printer gives null and error code 901.
				Assert.Null(new FaxPhoneBookRetriever().GetApplicationData(host.Device, out error));
				Assert.Equal("901", error);

				string xml = "<FaxPhoneBook xmlns=\"" + FaxPhoneBook.Namespace + "\"><SpeedDials>" +
					"<SpeedDialEntry><EntryID>5</EntryID><Name>Eve</Name><Group>0</Group><FaxNumber>5555555</FaxNumber></SpeedDialEntry>" +
					"</SpeedDials></FaxPhoneBook>";
				// Writing fails with the same code, and the book keeps its original three entries.
				Assert.Equal("901", new FaxPhoneBookSetter().SetElements(host.Device, xml));
				Assert.Equal(3, host.Saved.PhoneBook.SpeedDials.Length);
			}
		}
	}
}
