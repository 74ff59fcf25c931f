/*
 * Reads a Lotus Notes phone book from a CSV-like text export into phone book entries.
 * ParsePhoneBook skips the header record and passes each later record to SetPhoneBookEntries until
 * an empty record comes back. On any failure it stores the exception and returns false.
 */
using System;
using System.IO;
using Com.HP.App.AppConstants;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for ImportLotusNotesPhoneBookCSV.
	/// </summary>
	public class ImportLotusNotesPhoneBookCSV : ImportPhoneBookBase
	{
		//----------------------------------------------- constructors
		public ImportLotusNotesPhoneBookCSV()
		{}

		public override bool ParsePhoneBook(string pbFileName)
		{
			StreamReader sr = null;	
			bool success = true;
			
			try
			{
				sr = new StreamReader(pbFileName);
				string record;
				// read first line - header
				record = ReadNextRecord( sr );
				// read second line - real data now
				record = ReadNextRecord( sr );
				// Reading stops at the first empty record. If no entry was added by then, the
				// format exception makes the parse fail.
				while ( !record.Equals(string.Empty) )
				{
					SetPhoneBookEntries( record );
					record = ReadNextRecord( sr );
				}
				if ( ! EntrySet)
				{
					throw new ImportPhoneBookFormatException( "NoEntrySet" );
				}
			}
			catch (System.Exception e)
			{
				SetLastException( e );
				success = false;
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
			return success; 
		}

		protected override void SetPhoneBookEntries(string record)
		{
			string name = null;
			string officeFax = null;
			string homeFax = null;
			string otherFax = null;
			
			name = GetFieldValue(IFaxConstants.FaxName, record);
			homeFax = GetFieldValue( IFaxConstants.FaxHomeFaxNumber, record );
			officeFax = GetFieldValue( IFaxConstants.FaxOfficeFaxNumber, record );
			otherFax = GetFieldValue( IFaxConstants.FaxOtherFaxNumber, record );
			// One entry is added per non-empty fax number, in home, office, other order, so one
			// name can yield up to three entries.
			if ( name != null )
			{
				if ( homeFax != null && ! homeFax.Equals(String.Empty))
				{
					AddPhoneBookEntry( name, homeFax );
				}
				if ( officeFax != null && ! officeFax.Equals(String.Empty))
				{
					AddPhoneBookEntry( name, officeFax );
				}
				if ( otherFax != null && ! otherFax.Equals(String.Empty))
				{
					AddPhoneBookEntry( name, otherFax );
				}
			}
		}
		
		protected string GetFieldValue(string key, string record)
		{		
			string delim1 = "\"";
			string delim2 = "\n";
			string delim3 = ":";
			string retValue = null;
			int ind = 0;


			// special case of name
			// name is just a string between quotation marks "<name>"
			if ( String.Compare(key, IFaxConstants.FaxName) == 0 )
			{
				// The name is the text between the first two quotation marks. A record without two
				// quotes makes Substring throw, which fails the whole parse.
				ind = record.IndexOf( delim1 );
				string recstub = record.Substring( ind + 1 );
				ind = recstub.IndexOf( delim1 );
				retValue = recstub.Substring( 0, ind );
			}
			else // search for   <KEY>:<VALUE>
			{
				ind = record.IndexOf( key );
				if ( ind >= 0 )
				{
					string recstub = record.Substring(ind);
					int indcolon = recstub.IndexOf( delim3 );
					int indnewline = recstub.IndexOf( delim2 );
					// The value runs from the first colon after the key to the next newline. It
					// runs to the end of the record when the newline is missing or comes before
					// the colon. For KEY: 555 1234 followed by a newline, the trimmed result is
					// 555 1234.
					if ( indnewline < indcolon )
						indnewline = recstub.Length;
					retValue = recstub.Substring( indcolon + 1, indnewline - indcolon - 1 );
				}	
			}
			if ( retValue != null )
				retValue = retValue.Trim();
			return retValue;
		} //GetFieldValue	

	}
}
