using System;
using System.IO;
using System.Text;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPFaxUtilities
{
    /// <summary>
    /// Summary description for ImportOutlookPhoneBook.
    /// </summary>
    public class ImportOutlookPhoneBook : ImportPhoneBookBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ImportOutlookPhoneBook() 
            : base()
        {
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
                // This class never reads the header, so the field positions come from the
                // base-class index fields.
                streamReader = new StreamReader(pbFileName);

                // Skip the header, we don't use it.
                streamReader.ReadLine();    // Skip Header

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

                // Verify that an exception has not occurred parsing the entries.
                if (!EntrySet)
                    throw new ImportPhoneBookFormatException("NoEntrySet");
            }
            catch (Exception ex)
            {
                // Every failure, including a file that cannot be opened, is stored and reported
                // through the false return.
                SetLastException(ex);
                success = false;
            }
            finally
            {
                // The reader is still null when the StreamReader constructor threw.
                if (streamReader != null)
                    streamReader.Close();
            }

            return success;
        } 

        /// <summary>
        /// Extracts the Fax Number, First Name, Middle Name, and Last Name  from the lineRecord string passed in with
		/// the field indexes of the name and fax fields.  If the Middle Name
		/// is an empty string, it is not adding to the passed in name.
        /// </summary>
        /// <param name="lineRecord">The record to be parsed.</param>
        protected override void SetPhoneBookEntries(string lineRecord)
        {
			String firstName = null;
			String middleName = null;
			String lastName = null;
			StringBuilder entryName = new StringBuilder(); 

			String businessPhone = null;
			String homePhone = null;
			String otherPhone = null;

			// All six tokens are read on every record, so a record with fewer fields than the
			// largest index throws, and the whole import fails.
			firstName = GetToken(_faxFirstNameIndex, lineRecord);
			middleName = GetToken(_faxMiddleNameIndex, lineRecord);
			lastName = GetToken(_faxLastNameIndex, lineRecord);

			// Empty first and middle names are skipped with their spaces. For example, "Ann", "",
			// "Lee" gives "Ann Lee".
			if (!firstName.Equals(String.Empty))
				entryName.Append(firstName).Append(" ");

			if (!middleName.Equals(String.Empty))
				entryName.Append(middleName).Append(" ");

			entryName.Append(lastName);

			// One entry is added per non-empty number, so a contact with home and business fax
			// numbers gives two entries with the same name.
			homePhone = GetToken(_faxHomeFaxIndex, lineRecord);
			businessPhone = GetToken(_faxBusinessFaxIndex, lineRecord);
			otherPhone = GetToken(_faxOtherFaxIndex, lineRecord);

			// Bug fix: THFP00007830 - IFax 800.Import: windows contact
			// import is adding blank entries for blank contacts
			if (homePhone != null && !homePhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), homePhone);

			if (businessPhone != null && !businessPhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), businessPhone);

			if(otherPhone != null && !otherPhone.Equals(String.Empty))
				AddPhoneBookEntry(entryName.ToString(), otherPhone);
        }

		/// <summary>
		/// Returns field delimiterIndex (zero-based), where commas inside double quotes do not
		/// split fields. For example, field 1 of Ann,"Smith, Jr",555 is Smith, Jr.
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

				foundQuote = false;
				// Build the token string until the next comma is found
				while(!tokenParsed)
				{
					// Running past the end of the record throws, and the exception is rethrown
					// below with only its message.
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
							// The delimiter is not consumed, so it never becomes part of the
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
				throw new Exception(String.Format("Exception occurred: {0}", ex.Message));
			}

			// If the token is surrounded by quotes, strip the quotes before returning the string.
			if (token.Length > 1)
			{
				// Only one outer pair of quotes is removed. A one-character token is left
				// unchanged.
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
