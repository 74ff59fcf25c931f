using System;
using System.Text;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPAppTools;
using Com.HP.HPXML.PLSXML;
using Com.HP.App.HPTools;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for PhoneBookRetriever.
	/// </summary>
	public class FaxPhoneBookRetriever : IApplicationData
	{
		#region Constructors

		public FaxPhoneBookRetriever()
		{
		}

		#endregion Constructors

		#region IApplicationData Members

		/// <summary>
		/// Returns the formatted phone book, or null after logging when the device read fails. The
		/// error goes through Convert.ToInt32, so it has to be a numeric error code. The timeout
		/// preference must hold an int for the cast.
		/// </summary>
		public string GetApplicationData(ClientDevice device, out string error)
		{
            // Retrieve the PhoneBookConnectionTimeout value.
            int PhoneBookConnectionTimeout = (int) Preferences.GetValue( "PhoneBookConnectionTimeout" );

            // Obtain the data.
			FaxPhoneBook phoneBook = (FaxPhoneBook) 
                AppUtilities.GetDynamicObject( device, 
                                               "FaxPhoneBook", 
                                               PhoneBookConnectionTimeout, 
                                               out error );

			// Error handling, otherwise process the book.
			if (error != null)
			{
				ErrorManager.LogError( Convert.ToInt32(error), device.ModelName );
			}
			else
			{
				// Process the phone book and return the locale formatted data.
				return ProcessPhoneBookData(phoneBook);
			}

			// Error handling.
			return null;
		}

		/// <summary>
		/// Builds {id~name~0~faxnumber} for individuals and {id~name~1~1,5,12} for groups, whose
		/// members come from FaxPhoneBookGroup in ascending order. A quote character follows the
		/// last entry, so an empty book yields just that quote.
		/// </summary>
		private static string ProcessPhoneBookData(FaxPhoneBook phoneBook)
		{
			// Create a string builder to hold the stringified phone book.
			StringBuilder sb = new StringBuilder();

			// speedDialEntryTypeArray holds the entire SpeedDial Phone Book from the device.
			foreach (SpeedDialEntryType speedDialEntryType in phoneBook.SpeedDials)
			{
				// Entry format: {0~c~0~7035551234}

				// Begin the device entry.
				sb.Append("{");

				// Set the initial holder of phone book entry number.
				sb.Append(speedDialEntryType.EntryID);

				// Advance to the new level of information.
				sb.Append("~");

				// The name follows immediately after the phone book entry.
				sb.Append(speedDialEntryType.Name);

				//check to see if it is a group
				if (speedDialEntryType.Group)
				{
                    // Mark the entry as a group.
					sb.Append("~1~");

					FaxPhoneBookGroup group = new FaxPhoneBookGroup(speedDialEntryType.GroupEntries);

                    // Append the group entries to a string.
					sb.Append(group.GetGroupEntriesString());
				}
                else
                {
                    // Mark the entry as an individual.
					sb.Append("~0~");

                    // Append the fax number.
                    sb.Append(speedDialEntryType.FaxNumber);
                }

				// Close the device entry.
				sb.Append("}");
			}

			// Terminate a string of device entries.
			sb.Append(@"""");

			// Return the array of device phone book entries prepared
			// for the INI file formatted object type.
			return sb.ToString();
		}

		#endregion IApplicationData Members
	}
}
