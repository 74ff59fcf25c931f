using System;
using System.IO;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;
using System.Text;

namespace Com.HP.App.HPFaxUtilities
{
    /// <summary>
    /// Summary description for ImportOutlookExpressPhoneBook.
    /// </summary>
    public class ImportOutlookExpressPhoneBook : ImportPhoneBookBase
    {
		// If  OutlookExpress export file contains only Fax Numbers or only Names, then Phone Book won't be set.
		// If  OutlookExpress export file contains both Fax Numbers and Names, then Phone Book will be set.
		protected int _faxNumDelimitersPerLine;
		protected bool _faxFieldIsPresent;
		protected bool _homeFaxFieldIsPresent;
		protected bool _businessFaxFieldIsPresent;
		protected bool _otherFaxFieldIsPresent;
		protected bool _nameFieldIsPresent;
		protected bool _firstNameFieldIsPresent;
		protected bool _middleNameFieldIsPresent;
		protected bool _lastNameFieldIsPresent;
		protected bool _completeNameFieldIsPresent;

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportOutlookExpressPhoneBook() 
            : base()
        {
			// Kept only until DoesImportFileContainRequiredData reads a non-null header and
			// replaces it with that header's field count minus one.
			_faxNumDelimitersPerLine = IFaxConstants.FaxOutlookNumDelimitersPerLine;

			_faxFieldIsPresent = false;
			_nameFieldIsPresent = false;
			_firstNameFieldIsPresent = false;
			_middleNameFieldIsPresent = false;
			_lastNameFieldIsPresent = false;
			_completeNameFieldIsPresent = false;
			_homeFaxFieldIsPresent = false;
			_businessFaxFieldIsPresent = false;
			_otherFaxFieldIsPresent = false;

        }

        //
        // Methods
        //

        /// <summary>
        /// Reads a microsoft outlook Phone Book .csv file and populates the PhoneBookEntry[] array
        /// with values extracted from the PB file.
        /// </summary>
        /// <param name="pbFileName">FileName of the PB file to be read</param>
        /// <returns>TRUE if import is successful, else false (and sets ImportPhoneBook.LastException with exception details.</returns>
        public override bool ParsePhoneBook(string pbFileName)
        {
			StreamReader streamReader = null;
			bool success = true;

			try
			{
				streamReader = new StreamReader(pbFileName);

				// Read the file to determine if required data is present.
				string header = streamReader.ReadLine();
				// A null header (empty file), or one without both a name and a fax column, skips
				// every record, so the EntrySet check below decides the result.
				if (DoesImportFileContainRequiredData(header))
				{ 
					// Read a complete record (i.e. ReadLine might return multiple lines).
					string record = ReadNextRecord(streamReader);
					// An empty record ends the loop, so nothing after it is parsed.
					while (!record.Equals(String.Empty))
					{
						// Parse each phone book entry
						SetPhoneBookEntries(record);    // Parse each record.

						// Read the next record.
						record = ReadNextRecord(streamReader);
					}
				}

				// Verify that an exception has not occurred parsing the entries.
				if (!EntrySet)
					throw new ImportPhoneBookFormatException("NoEntrySet");
			}
			catch (Exception ex)
			{
				// Every failure, including a file that cannot be opened, is stored and reported
				// through the false return rather than propagated.
				SetLastException(ex);
				success = false;
			}
			finally
			{
				// The reader is still null when the StreamReader constructor itself threw.
				if (streamReader != null)
					streamReader.Close();
			}

			return success;
		}

		/// <summary>
		/// This method determines if the header for the Phone Book file
		/// contains at least one Fax number field and one full Name fields.
		/// If the header does contain the required fields, the indices are
		/// are initialized so the Phonebook Entries can be set properly.
		/// </summary>
		/// <param name="fieldHeaders">The header line of the Phone Book file.</param>
		/// <returns>True if field headers contains at least one Name and one Fax Number field; otherwise false.</returns>
		protected bool DoesImportFileContainRequiredData(string fieldHeaders)
		{
			bool fileContainsValidData = false;

			// A null header leaves the result false and keeps the earlier delimiter count.
			if (fieldHeaders != null)
			{
				// Separate the header into the individual fields.
				string[] headerFields = fieldHeaders.Split(IFaxConstants.FaxImportFileDelimiter);

				// Record the number of elements in the array.  Trim the count by 1 because the array is
				// zero based while the values in the header fields are not. (i.e. count = 15, but
				// the last field has index 14) 

				_faxNumDelimitersPerLine = headerFields.Length-1;
                
				// Search thru the headers to find the ones we need
				int count = 0;
				foreach(string headerField in headerFields)
				{
					// This is re-checked after each mandatory column, so name and fax columns may
					// appear in either order. Once true, it stays true.
					if (IsHeaderFieldMandatory(headerField, count))
					{
						if (!fileContainsValidData)
						{ 
							if (_nameFieldIsPresent && _faxFieldIsPresent)
								fileContainsValidData = true;
						}
					}

					count++;
				}
			}

			return fileContainsValidData;
		}

        /// <summary>
        /// This method determines if the <paramref name="index"/> that is passed
        /// in identifies mandatory fields for import.
        /// </summary>
		protected bool IsHeaderFieldMandatory(string headerName, int index)
		{
			// StartsWith and EndsWith here are case-sensitive, but the exact "Name" test below
			// ignores case.
			if ((headerName.StartsWith("Name")) ||
				(headerName.EndsWith("Name")))
			{
				if (headerName.StartsWith("First"))
				{
					_faxFirstNameIndex = index;
					_firstNameFieldIsPresent = true;
					// Only First Name or a complete Name sets _nameFieldIsPresent. Middle Name or
					// Last Name columns alone do not meet the name requirement.
					_nameFieldIsPresent = true;
				}
				else if (headerName.StartsWith("Middle"))
				{
					_faxMiddleNameIndex = index;
					_middleNameFieldIsPresent = true;
				}
				else if (headerName.StartsWith("Last"))
				{
					_faxLastNameIndex = index;
					_lastNameFieldIsPresent = true;
				}

				if (String.Compare(headerName, "Name", true) == 0)
				{
					_faxNameIndex = index;
					_completeNameFieldIsPresent = true;
					_nameFieldIsPresent = true;
				}

				// This returns the accumulated flag, so it can be true because of an earlier
				// column.
				return _nameFieldIsPresent;
			}
            else if ((headerName.EndsWith("Fax")))
			{
				// Any column ending in "Fax" meets the requirement, but only Home, Business and
				// Other columns record an index to read numbers from.
				_faxFieldIsPresent = true;

				if (headerName.StartsWith("Home"))
				{
					_faxHomeFaxIndex = index;
					_homeFaxFieldIsPresent = true;
				}
				else if(headerName.StartsWith("Business"))
				{
					_faxBusinessFaxIndex = index;
					_businessFaxFieldIsPresent = true;
				}
				else if(headerName.StartsWith("Other"))
				{
					_faxOtherFaxIndex = index;
					_otherFaxFieldIsPresent = true;
				}

				return _faxFieldIsPresent;
			}

			return false;
		}

        /// <summary>
        /// Extracts the Fax Number, First Name, Middle Name, and Last Name  from the lineRecord string passed in with
		/// the field indexes found in the header.
        /// </summary>
        /// <param name="lineRecord">The record to be parsed.</param>
        protected override void SetPhoneBookEntries(string lineRecord)
        {
			string firstName = null;
			string middleName = null;
			string lastName = null;
			StringBuilder entryName = new StringBuilder(); 

			string businessPhone = null;
			string homePhone = null;
			string otherPhone = null;

			// Should be there for Outlook express
			if (_completeNameFieldIsPresent)
			{
				// A complete Name column takes precedence, and the separate name parts are then
				// ignored.
				entryName.Append(GetToken(_faxNameIndex, lineRecord));
			}
			else
			{

				if (_firstNameFieldIsPresent)
				{
					firstName = GetToken(_faxFirstNameIndex, lineRecord);
					// For example, with First "Ann", no Middle column and Last "Lee", the name is
					// "Ann Lee".
					entryName.Append(firstName).Append(" ");
				}

				if (_middleNameFieldIsPresent)
				{ 
					middleName = GetToken(_faxMiddleNameIndex, lineRecord);
					entryName.Append(middleName).Append(" ");
				}

				if (_lastNameFieldIsPresent)
				{ 
					lastName = GetToken(_faxLastNameIndex, lineRecord);
					entryName.Append(lastName);
				}
			}

			if (_homeFaxFieldIsPresent)
				homePhone = GetToken(_faxHomeFaxIndex, lineRecord);

			if (_businessFaxFieldIsPresent)
				businessPhone = GetToken(_faxBusinessFaxIndex, lineRecord);

			if (_otherFaxFieldIsPresent)
				otherPhone = GetToken(_faxOtherFaxIndex, lineRecord);

			// One entry is added per non-empty number, so a contact with two fax numbers gives two
			// entries under the same name.
			if (homePhone != null && !homePhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), homePhone);

			if (businessPhone != null && !businessPhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), businessPhone);

			if(otherPhone != null && !otherPhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), otherPhone);
        }

		/// <summary>
		/// Returns the zero-based field delimiterIndex of a comma-separated record, where commas
		/// inside double quotes do not split fields. For example, field 1 of Ann,"Smith, Jr",555 is
		/// Smith, Jr.
		/// </summary>
		protected string GetToken(int delimiterIndex, string lineRecord)
		{
			int currentIndex = 0;
			int delimiterCount = 0;
			bool tokenParsed = false;
			bool foundQuote = false;
			char delimiter = ',';
			char quote = '"';
			char c;
			StringBuilder token = new StringBuilder();

			try
			{
				char[] chars = lineRecord.ToCharArray();

				// Move the string pointer to the first character after the delimiterIndex.
				while(delimiterCount < delimiterIndex)
				{
					c = chars[currentIndex];
					// A doubled quote toggles twice, so the quoted state is unchanged after it.
					if (c == quote)
					{
						if (!foundQuote)
							foundQuote = true;
						else
							foundQuote = false;
					}

					if (!foundQuote && (c == delimiter))
						delimiterCount++;

					currentIndex++;
				}

				foundQuote = false;
				// Build the token string until the next comma is found
				while(!tokenParsed)
				{
					// Reading past the end of the record throws IndexOutOfRangeException. That
					// exception is caught below and rethrown.
					c = chars[currentIndex];
					if (c == quote)
					{
						if (!foundQuote)
							foundQuote = true;
						else
							foundQuote = false;
					}

					if (!foundQuote)
					{
						if (c == delimiter) 
						{
							// currentIndex is not advanced, so the delimiter is never part of the
							// token.
							tokenParsed = true;
						} 
						else
						{
							token.Append(c);
							currentIndex++;
						}
					}
					else
					{
						token.Append(c);
						currentIndex++;
					}
				}
			}
			catch (Exception ex)
			{
				// Only the message is kept, and the original exception type is lost.
				// ParsePhoneBook catches this and records it as LastException.
				throw new Exception(String.Format("Exception occurred: {0}", ex.Message));
			}

			// If the token is surrounded by quotes, strip the quotes before returning the string.
			if (token.Length > 1)
			{
				// Length must be above one so that a single quote is not stripped twice. Only the
				// outer pair is removed, and inner doubled quotes stay.
				string strToken = token.ToString();
				if (strToken.StartsWith(quote.ToString()) &&
					strToken.EndsWith(quote.ToString()))
				{
					token.Remove(0, 1);
					token.Remove(token.Length-1, 1);
				}
			}

			return token.ToString();
		}
	}
}
