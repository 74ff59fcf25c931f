using System;
using System.IO;
using System.Text;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPFaxUtilities
{
    /// <summary>
    /// Imports a Phone Book file that was exported from a device.
    /// </summary>
    public class ImportDeviceExportedPhoneBook : ImportPhoneBookBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ImportDeviceExportedPhoneBook() 
            : base()
        {
			_cleanEntries = true;
        }

        //
        // Methods
        //

        /// <summary>
        /// Reads a device exported Phone Book .csv file and populates the PhoneBookEntry[] array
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

				// Skip the header, we don't use it.
				streamReader.ReadLine();    // Skip Header

				// Read a complete record (i.e. ReadLine might return multiple lines).
				string record = ReadNextRecord(streamReader);
				while (!record.Equals(String.Empty))
				{
					// Parse each phone book entry
					SetPhoneBookEntries(record);    // Parse each record.

					// Read the next record.
					record = ReadNextRecord(streamReader);
				}

				// Verify that an exception has not occurred parsing the entries.
				if (!EntrySet)
					throw new ImportPhoneBookFormatException("NoEntrySet");
			}
			catch (Exception ex)
			{
				SetLastException(ex);
				success = false;
			}
			finally
			{
				if (streamReader != null)
					streamReader.Close();
			}

			return success;
		} 

        /// <summary>
        /// Extracts the Speed Dial number, Entry Name, Fax Number (a group's member list) and Group flag from the lineRecord string passed in.
        /// </summary>
        /// <param name="lineRecord">The record to be parsed.</param>
        protected override void SetPhoneBookEntries(string lineRecord)
        {
			string speedDialNumber = GetToken(0, lineRecord);
			string entryName = GetToken(1, lineRecord);
			string faxNumber = GetToken(2, lineRecord);
			// Convert.ToBoolean accepts only "True" or "False" in any letter case. Any other text
			// throws FormatException, which fails the whole import.
			bool isGroup = Convert.ToBoolean(GetToken(3, lineRecord));

			AddPhoneBookEntry(speedDialNumber, entryName, faxNumber, isGroup);
        }

		/// <summary>
		/// Returns the zero-based field at delimiterIndex. Commas inside double quotes do not count
		/// as separators, and the quote characters are dropped. For example, GetToken(1, "3,\"Lee,
		/// A\",42,False\r\n") returns "Lee, A". The field must be followed by a comma or CR LF,
		/// because the scan reads one character past the current one. Running off the end of the
		/// record is rethrown as a plain Exception.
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

				// Quote state is reset so that skipping earlier fields cannot leave the scan of
				// this field inside a quote.
				foundQuote = false;
				// Build the token string until the next comma is found
				while(!tokenParsed)
				{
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
						char nextChar = chars[currentIndex + 1];
						if (c != delimiter &&
							c != quote &&
							c != CR && 
							nextChar != LF)
						{
							token.Append(c);
						}
						else if ((c == delimiter) || 
								(c == CR && nextChar == LF))
						{
							tokenParsed = true;
						}
					}
					else
					{
						// Inside quotes, every character except the quote itself is kept,
						// including commas and line breaks.
						if(c != quote)
							token.Append(c);
					}

					currentIndex++;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Exception occurred: {0}", ex.Message));
			}

			// If the token is surrounded by quotes, strip the quotes before returning the string.
			if (token.Length > 1)
			{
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
