using System;
using System.Collections;
using System.IO;
using System.Text;
using Com.HP.App.AppConstants;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.HPFaxUtilities
{
	public class ImportPhoneBookFormatException : Exception
	{
		public ImportPhoneBookFormatException()
		{
		}

		public ImportPhoneBookFormatException(string msg) : base(msg)
		{
		}
	}

	public abstract class ImportPhoneBookBase : IPhoneBookImport
	{
		protected int _faxFirstNameIndex = IFaxConstants.FaxFirstName;
		protected int _faxMiddleNameIndex = IFaxConstants.FaxMiddleName;
		protected int _faxLastNameIndex = IFaxConstants.FaxLastName;
		protected int _faxBusinessFaxIndex = IFaxConstants.FaxBusinessFax;
		protected int _faxHomeFaxIndex = IFaxConstants.FaxHomeFax;
		protected int _faxOtherFaxIndex = IFaxConstants.FaxOtherFax;
		protected int _faxNameIndex;
		private ArrayList _pbEntries;
		private Exception _lastException;
		private bool _entrySet;
		protected bool _cleanEntries;

		protected char CR = '\r';
		protected char LF = '\n';

		/// <summary>
		/// OverwriteEntries starts false. _cleanEntries is protected so that subclasses can change
		/// it.
		/// </summary>
		public ImportPhoneBookBase()
		{
			_pbEntries = new ArrayList();
			_entrySet = false;
			_cleanEntries = false;
		}

		public abstract bool ParsePhoneBook( string pbFileName );
		public ImportPhoneBookEntry[] PhoneBookEntries
		{
			// Each call copies the entries into a new array, so changes to that array do not reach
			// the list.
			get	{ return (ImportPhoneBookEntry[]) _pbEntries.ToArray(typeof(ImportPhoneBookEntry)); }
		}

        public Exception LastException
        {
            get { return _lastException; }
        }

		/// <summary>
		/// Reads one record a character at a time and stops after a CR LF pair outside quotes, or
		/// at end of stream. Quotes and the trailing CR LF stay in the result. Example:
		/// "a\r\nb",1\r\nx yields "a\r\nb",1\r\n. At end of stream it returns an empty string.
		/// </summary>
		protected string ReadNextRecord(StreamReader input)
		{
			int rawBuffer										= 0;			// each char read - no buffer
			StringBuilder buffer								= new StringBuilder();  	// current buffer
			char quoteToken										= '\"';			// quote character
			bool inQuote										= false;		// are we inside a quote?
			char prev1											= '\0';			// prev char
			char prev2											= '\0';			// prev-prev char		
			
			// For each character while not at the end of the stream, process.
			while ((rawBuffer = input.Read()) != -1)
			{
				// Only the last two characters are tracked, so only CR directly followed by LF
				// ends a record. A lone CR or LF does not. A doubled quote toggles twice and
				// leaves the quote state unchanged.
				prev2 											= prev1;		// shift prev1 to prev2
				prev1											= (char)rawBuffer;	// set current raw buffer to prev1
				buffer.Append( prev1 );											// append the current data to the buffer
				
				// This would be the beginning of the record (record starts with the token
				// and we need to capture this partial piece of the record here).
				if (buffer.Length == 1)
				{
					// If we are seeing this for the first time, set the token.
					if (prev1 == quoteToken)
					{
						inQuote							= true;
					}				
				}
				else if (prev1 == quoteToken)
				{
					// This would be the trail of the record (record has terminated with a closing token).  
					if (inQuote) { inQuote = false; } 
					else { inQuote = true; }
				}
				else if (!inQuote && (prev2 == CR && prev1 == LF) )
				{
					// Get outta dodge.
					break;																						
				}						
			}

			return buffer.ToString();
		}

		public bool EntrySet
		{
			get	{ return _entrySet; }
		}

		/// <summary>
		/// Group numbers are stored as given. Other numbers pass through GetFilteredFaxNumber,
		/// limited to FaxNumMaxFieldLength. EntrySet becomes true after any entry is added.
		/// </summary>
		protected void AddPhoneBookEntry(string speedDialNum, string name, string faxNumber, bool isGroup)
		{
			string actualFaxNumber;

			if (isGroup)
			{
				actualFaxNumber = faxNumber;
			}
			else
			{
				actualFaxNumber = AppUtilities.GetFilteredFaxNumber(faxNumber, IFaxConstants.FaxNumMaxFieldLength);
			}

			// Add to the summarized dialable fax entries.
			_pbEntries.Add( new ImportPhoneBookEntry(speedDialNum, name, actualFaxNumber, isGroup) );
			_entrySet = true;
		}

		/// <summary>
		/// The entry is dropped when the filtered number is null or the name is empty. The name
		/// must not be null, because Equals is called on it.
		/// </summary>
		protected void AddPhoneBookEntry(string name, string faxNumber)
		{
			// SOme book entries capture contact names with just separate names or first name
			// without a speeddial number and group identifier.  We do not want to confuse the system by
			// populating empty data values.

			// Add to the summarized dialable fax entries.
			string display = AppUtilities.GetFilteredFaxNumber(faxNumber, IFaxConstants.FaxNumMaxFieldLength);

			if (display != null && !name.Equals(String.Empty))
			{
				_pbEntries.Add( new ImportPhoneBookEntry(name, display) );
				_entrySet = true;
			}
		}

		public bool OverwriteEntries
		{
			get { return _cleanEntries; }
		}

		protected void SetLastException(Exception e)
		{
			_lastException = e;
		}

		protected abstract void SetPhoneBookEntries(string record);
	}
}
