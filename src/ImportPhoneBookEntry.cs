/*
 * Carries one imported phone book row: a name with either a fax number or, for a group, its member
 * text.
 */
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for ImportPhoneBookEntry.
	/// </summary>
	public class ImportPhoneBookEntry
	{
		private string _name;
		private string _faxNumber;
		private string _speedDialNum;
		private string _groupEntries;
		private bool _isGroup;

		/// <summary>
		/// The speed dial number and group entries stay null, and IsGroup is false.
		/// </summary>
		public ImportPhoneBookEntry( string name, string faxNumber )
		{
			_name = name;
			_faxNumber = faxNumber;
		}

		/// <summary>
		/// For a group, the third argument goes to GroupEntries and FaxNumber stays null; otherwise
		/// it is the fax number.
		/// </summary>
		public ImportPhoneBookEntry(string speedDialNum, string name, string faxNumber, bool isGroup )
		{
			_name = name;
			_speedDialNum = speedDialNum;
			_isGroup = isGroup;
			if ( isGroup )
				_groupEntries = faxNumber;
			else
				_faxNumber = faxNumber;
		}

		public string Name
		{
			get{ return _name; }
		}

		public string FaxNumber
		{
			get{ return _faxNumber; }
		}

		public string SpeedDialNumber
		{
			get{ return _speedDialNum; }
		}

		public string GroupEntries
		{
			get{ return _groupEntries; }
		}

		public bool IsGroup
		{
			get{ return _isGroup; }
		}
	}
}
