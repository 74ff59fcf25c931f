using System;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for ImportLotusNotesPhoneBook.
	/// </summary>
	public class ImportLotusNotesPhoneBook : IPhoneBookImport
	{
		private IPhoneBookImport _lotusNotesPB;
		
		public ImportLotusNotesPhoneBook()
		{
		}
		
		public bool ParsePhoneBook(string pbFileName)
		{
			// if is it supports the new csv file format do it
			// otherwise default on to old method
			_lotusNotesPB = new ImportLotusNotesPhoneBookCSV();
			// Try the CSV format first; if it fails, the old-format parser reads the same file
			// again and its result is returned.
			if ( ! _lotusNotesPB.ParsePhoneBook( pbFileName ) )
			{
				_lotusNotesPB = new ImportLotusNotesPhoneBookOLD();
				return _lotusNotesPB.ParsePhoneBook( pbFileName );	
			}
			return true;
		}

		public bool OverwriteEntries
		{
			get{ return false; }
		}

		public ImportPhoneBookEntry[] PhoneBookEntries
		{
			// Needs ParsePhoneBook to have run first.
			get
			{
				return _lotusNotesPB.PhoneBookEntries;
			}
		}

		public Exception LastException
		{
			get
			{
				return _lotusNotesPB.LastException;
			}
		}

	}
}
