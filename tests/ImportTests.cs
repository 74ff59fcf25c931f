/*
 * Tests the phone-book importers by writing sample exports to a temporary file and checking the
 * entries each importer produces. The Import helper writes the rows, requires ParsePhoneBook to
 * succeed and turns each entry into a Name=number or Name=speed dial:members string, so a whole
 * result compares as one array. The Outlook helper builds 43-column quoted rows in which only the
 * name, street and fax columns vary. The failure theory writes its file itself and expects a
 * NoEntrySet format error.
 */
using System;
using System.IO;
using System.Linq;
using Com.HP.App.HPFaxUtilities;
using Xunit;

namespace HPFaxUtilities.Tests
{
	/// <summary>Importing phone books, as ToolboxFX's import page does.</summary>
	public class ImportTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own temporary file,
		/// which Dispose deletes afterwards.
		/// </summary>
		private readonly string _file = Path.GetTempFileName();

		public void Dispose()
		{
			File.Delete(_file);
		}

		private string[] Import(IPhoneBookImport importer, params string[] records)
		{
			// Each record is followed by CRLF, so the last row ends like the others; line breaks
			// inside a record must sit within quotes.
			File.WriteAllText(_file, string.Join("\r\n", records) + "\r\n");
			// When parsing fails, the importer's LastException message becomes the assertion text;
			// the message is null if no exception was recorded.
			Assert.True(importer.ParsePhoneBook(_file), importer.LastException == null ? null : importer.LastException.Message);
			// A group renders as Name=speed dial:member list, such as Team=3:1,2, and any other
			// entry as Name=fax number.
			return importer.PhoneBookEntries.Select(e => e.Name + "=" + (e.IsGroup ? e.SpeedDialNumber + ":" + e.GroupEntries : e.FaxNumber)).ToArray();
		}

		/// <summary>An Outlook export row: first, middle and last name, business, home and other fax, a street.</summary>
		private static string Outlook(string first, string middle, string last, string business, string home, string other, string street = "")
		{
			// Indexes 1 to 3 hold the name parts, 8 the street, and 30, 36 and 41 the business,
			// home and other fax; the other columns of the 43 stay empty, and every field is
			// wrapped in quotes.
			string[] fields = Enumerable.Repeat("", 43).ToArray();
			fields[1] = first; fields[2] = middle; fields[3] = last; fields[8] = street;
			fields[30] = business; fields[36] = home; fields[41] = other;
			return string.Join(",", fields.Select(f => "\"" + f + "\""));
		}

		/// <summary>
		/// The header is built with the same helper, so each column name lands at the index its
		/// data uses.
		/// </summary>
		private static readonly string OutlookHeader = Outlook("First Name", "Middle Name", "Last Name", "Business Fax", "Home Fax", "Other Fax", "Business Street");

		[Fact]
		public void OutlookExportGivesEveryFaxNumberOfEachContact()
		{
			string[] entries = Import(new ImportOutlookPhoneBook(), OutlookHeader,
				Outlook("John", "Q", "Public", "555-123-4567", "555-987-6543", ""),
				Outlook("Mary", "", "Smith", "", "", ""));

			// John yields his home fax before his business fax, and Mary has no fax at all, so she
			// yields no entry; the name joins first, middle and last with spaces.
			Assert.Equal(new[] { "John Q Public=5559876543", "John Q Public=5551234567" }, entries);
		}

		[Fact]
		public void OutlookExpressExportFindsItsColumnsFromTheHeader()
		{
			// Columns are found by header name, so Home Fax and Business Fax may appear in any
			// order, and the spaces in 555 987 6543 are dropped.
			string[] entries = Import(new ImportOutlookExpressPhoneBook(), "E-mail Address,Home Fax,Name,Business Fax,Notes",
				"john@example.com,,John Public,555-123-4567,",
				"mary@example.com,555 987 6543,Mary Smith,,");

			Assert.Equal(new[] { "John Public=5551234567", "Mary Smith=5559876543" }, entries);
		}

		[Fact]
		public void LotusNotesCsvExport()
		{
			// The Details field holds one label:number line per fax, with a line break inside the
			// quotes; each fax line becomes its own entry.
			string[] entries = Import(new ImportLotusNotesPhoneBook(), "\"Name\",\"Details\"",
				"\"John Public\",\"Home Fax:555-111-2222\nOffice Fax:555-333-4444\"",
				"\"Mary Smith\",\"Other Fax:555-555-6666\"");

			Assert.Equal(new[] { "John Public=5551112222", "John Public=5553334444", "Mary Smith=5555556666" }, entries);
		}

		[Fact]
		public void LotusNotesStructuredTextExportIsReadWhenTheFileIsNoCsv()
		{
			// Each record is a set of Key: value lines ended by a form feed line; the name comes
			// from FullName, or from FirstName, MiddleInitial and LastName joined with spaces, and
			// the parentheses are stripped from the number.
			string[] entries = Import(new ImportLotusNotesPhoneBook(),
				"FullName: John Public", "HomeFAXPhoneNumber: 555-111-2222", "\f",
				"FirstName: Mary", "MiddleInitial: K", "LastName: Smith", "OfficeFAXPhoneNumber: (555) 333-4444", "\f");

			Assert.Equal(new[] { "John Public=5551112222", "Mary K Smith=5553334444" }, entries);
		}

		[Fact]
		public void PrinterExportGivesIndividualsAndGroupsAndOverwritesTheBook()
		{
			ImportDeviceExportedPhoneBook importer = new ImportDeviceExportedPhoneBook();
			string[] entries = Import(importer, "Speed Dial,Name,Number,Group",
				"1,\"Public, John\",555-123-4567,false",
				"3,Team,\"1,2\",true");

			// The quoted name keeps its comma, and the group row keeps speed dial 3 with members
			// 1,2.
			Assert.Equal(new[] { "Public, John=5551234567", "Team=3:1,2" }, entries);
			// Importing this format replaces the existing book instead of adding to it.
			Assert.True(importer.OverwriteEntries);
		}

		[Fact]
		public void QuotedFieldsHoldCommasAndLineBreaks()
		{
			// The street's comma and CRLF sit inside quotes, so they must not end the row or shift
			// the business fax column.
			Assert.Equal(new[] { "Ann Lee=5552223333" }, Import(new ImportOutlookPhoneBook(), OutlookHeader,
				Outlook("Ann", "", "Lee", "555-222-3333", "", "", "1 Main St,\r\nSuite 2")));
			Assert.Equal(new[] { "Smith, Mary=5559876543" }, Import(new ImportOutlookExpressPhoneBook(),
				"Name,Home Fax,Notes", "\"Smith, Mary\",555 987 6543,\"a, b\r\nc\""));
		}

		[Fact]
		public void NumbersKeepOnlyTheirDialableCharacters()
		{
			// +1 (555) 222-3333 ext becomes 15552223333, while the digits, comma, star and hash in
			// 9,*70#12 all remain; n/a leaves nothing to dial, so Bob gets no entry.
			Assert.Equal(new[] { "Ann Lee=15552223333", "Ann Lee=9,*70#12" }, Import(new ImportOutlookPhoneBook(), OutlookHeader,
				Outlook("Ann", "", "Lee", "+1 (555) 222-3333 ext", "", "9,*70#12"),
				Outlook("Bob", "", "Ray", "n/a", "", "")));
		}

		[Theory]
		[InlineData("outlook")]
		[InlineData("express")]
		[InlineData("express-no-fax-column")]
		[InlineData("express-no-name-column")]
		[InlineData("lotus")]
		public void AFileWithNoUsableEntryFails(string format)
		{
			// In every case the rows parse but no entry results: a contact with no fax value, a
			// details field with no fax line, a Phone column that is not a fax column, or no Name
			// column.
			IPhoneBookImport importer = format == "outlook" ? new ImportOutlookPhoneBook()
				: format == "lotus" ? (IPhoneBookImport)new ImportLotusNotesPhoneBook() : new ImportOutlookExpressPhoneBook();
			string[] records = format == "outlook" ? new[] { OutlookHeader, Outlook("Mary", "", "Smith", "", "", "") }
				: format == "lotus" ? new[] { "\"Name\",\"Details\"", "\"Mary Smith\",\"Email:mary@example.com\"" }
				: format == "express" ? new[] { "Name,Home Fax,Notes", "Mary Smith,,x" }
				: format == "express-no-fax-column" ? new[] { "Name,Phone,Notes", "Mary Smith,555 987 6543,x" }
				: new[] { "Company,Home Fax,Notes", "Acme,555 987 6543,x" };
			// The file is written here instead of through Import, because Import asserts that
			// parsing succeeds.
			File.WriteAllText(_file, string.Join("\r\n", records) + "\r\n");

			Assert.False(importer.ParsePhoneBook(_file));
			Assert.IsType<ImportPhoneBookFormatException>(importer.LastException);
			Assert.Equal("NoEntrySet", importer.LastException.Message);
		}
	}
}
