using System;
using System.Text;
using System.IO;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.AppConstants;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	// Summary description for ImportLotusNotesPhoneBookOLD.
	/// </summary>
	public class ImportLotusNotesPhoneBookOLD : ImportPhoneBookBase
	{
		// A facility for Import of Lotus Notes address book CSV files.  This file format differs
		// from a typical CSV file by adding an unreserved character to terminate records, (form
		// feed character), and colons delimiting the fields.  (RFC 822)
		public ImportLotusNotesPhoneBookOLD()
		{
		}

		/// <summary>
		/// Reads form-feed-terminated records until the stream is exhausted. Failures, including no
		/// usable entries, are stored through SetLastException and return false, and the file is
		/// always closed.
		/// </summary>
		public override bool ParsePhoneBook(string pbFileName)
		{
			StreamReader input						= null;
			bool result								= true;
			try
			{
				input								= new StreamReader( pbFileName );
				string record						= ReadLotusNotesRecord(input);
	
				while ( !(record.Equals(String.Empty)) )
				{
					// Process the phone book data.
					SetPhoneBookEntries( record );

					// Get the next record set.
					record							= ReadLotusNotesRecord(input);
				}

				// Did this result in any valid dialing plans?
				if (!EntrySet) 
				{ 
					throw new ImportPhoneBookFormatException( "NoEntrySet" ); 
				}
			}
			catch ( Exception e )
			{
				// Archive the exception.
				SetLastException( e );				
				result							= false;				
			}
			finally
			{
				// Close off the file handle
				if (input != null)
				{
					input.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Reads characters until the record ends with the three-character sequence FF CR LF, which
		/// is kept in the returned string. If the stream ends first, whatever was read is returned,
		/// and at end of file this is an empty string, which ends the caller's loop.
		/// </summary>
		public string ReadLotusNotesRecord(StreamReader input)
		{
			int rawBuffer										= 0;					// Each char read - no buffer.
			char buffer											= '\0';					// Current char.
			char prev1											= '\0';					// Prev char.
			char prev2											= '\0';					// Prev-prev char.
			StringBuilder thisRecord							= new StringBuilder();	// Current record.
			char CR												= '\r';					// Carriage return.
			char LF												= '\n';					// Linefeed.
			char FF												= '\f';					// Form feed.
			
			// For each character until there is a trailing newline char or there is no string, process.
			do 
			{
				if ( (rawBuffer = input.Read()) == -1)
				{
					break;
				}

				// Shift the prev char buffer up.
				prev2 											= prev1;
				prev1											= buffer;			
				buffer											= (char)rawBuffer;
				thisRecord.Append(buffer);
			}
			// The Length check keeps the loop reading until at least three characters exist, so
			// the terminator test always looks at three real characters.
			while ( 
					thisRecord.Length < 3 || 
					( 
						buffer != LF || 
						( prev1 != CR || prev2 != FF ) 
					) 
				  );

			return thisRecord.ToString();
		}
 
		// There should be two Faxes in the record, (HomeFax and OfficeFax) while the colon
		// signifies the separation of the fax field:value pair.  A hash is created for lookup
		// of each entry, (primary=>name, secondary=>faxArray - variable number of faxes).
		protected override void SetPhoneBookEntries(string record)
		{
			string _fullName			= null;
			string _firstName           = null;
			string _midInit             = null;
			string _lastName            = null;
			StringBuilder _name		    = new StringBuilder();
			string _homeFax             = null;
			string _officeFax           = null;

			// GetFieldValue returns an empty string for a missing key, never null.
			_fullName					= GetFieldValue(IFaxConstants.FullName, record);

			// Use the first/middle/last name instead of the fullname.
			if ( _fullName.Equals(String.Empty) )
			{
				_firstName              = GetFieldValue(IFaxConstants.FirstName, record);
				_midInit                = GetFieldValue(IFaxConstants.MiddleInitial, record);
				_lastName               = GetFieldValue(IFaxConstants.LastName, record);
																 
				if ( !_firstName.Equals(String.Empty) )
				{
					_name.Append( _firstName ).Append( " " );
				}

				if ( !_midInit.Equals(String.Empty) )
				{
					_name.Append( _midInit ).Append( " " );
				}

				_name.Append( _lastName );
			}

			// When a full name is present, it is the whole name. Otherwise _fullName is empty and
			// this append adds nothing.
			_name.Append( _fullName );

			_homeFax					= GetFieldValue(IFaxConstants.HomeFaxNumber, record);
			_officeFax					= GetFieldValue(IFaxConstants.OfficeFaxNumber, record);

			// Add to the summarized dialable fax entries if the primary and secondary numbers exist.
			if (_homeFax != null && !_homeFax.Equals(String.Empty) )
			{
				// Each non-empty fax number becomes its own entry, so one contact can produce two
				// entries with the same name.
				AddPhoneBookEntry( _name.ToString(), _homeFax );	
			}
	
			if (_officeFax != null && !_officeFax.Equals(String.Empty))
			{
				AddPhoneBookEntry( _name.ToString(), _officeFax );
			}
		}

		/// <summary>
		/// Finds the first occurrence of key and returns the text after the next colon up to CR LF,
		/// trimmed. For "Fax: 42\r\n": startFaxValue is 3 and endFaxValue is 7, so Substring(4, 4)
		/// gives " 42\r", which trims to "42". A missing key yields an empty string.
		/// </summary>
		protected string GetFieldValue(string key, string record)
		{
			string endOfFaxValue						= "\r\n";	// end of the fax number.
			char fieldValueSep							= ':';		// fax:number pair delimiter.

			int index									= record.IndexOf(key);

			if (index != -1)
			{
				string recordNumKey						= record.Substring(index);
				int startFaxValue						= recordNumKey.IndexOf(fieldValueSep);
				int endFaxValue							= recordNumKey.IndexOf(endOfFaxValue);					
				if (endFaxValue == -1)
				{
					// With no CR LF, the length Length-1-startFaxValue takes the substring to the
					// end of the record.
					endFaxValue							= recordNumKey.Length - 1;	// the last line has no terminator.
				}
				string faxNumber						= recordNumKey.Substring(startFaxValue+1, endFaxValue-startFaxValue);

				// Trim white space from beginning and end of fax number
				return faxNumber.Trim();
			}
    
			return String.Empty;
		}
	}
}
