// Stand-in for the PLS device-model XML objects of HP's PLSDMXMLObjects assembly:
// the printer's fax phone book as FaxPhoneBookSetter's XPaths and FaxPhoneBookRetriever read it.
using System.Xml.Serialization;

namespace Com.HP.HPXML.PLSXML
{
	[XmlRoot("FaxPhoneBook", Namespace = FaxPhoneBook.Namespace)]
	[XmlType(Namespace = FaxPhoneBook.Namespace)]
	public class FaxPhoneBook
	{
		public const string Namespace = "http://www.hp.com/schemas/imaging/pls/dev/1.0";

		[XmlArray("SpeedDials")]
		[XmlArrayItem("SpeedDialEntry")]
		public SpeedDialEntryType[] SpeedDials = new SpeedDialEntryType[0];
	}

	[XmlType(Namespace = FaxPhoneBook.Namespace)]
	public class SpeedDialEntryType
	{
		public int EntryID;
		public string Name;
		public bool Group;
		public string GroupEntries;
		public string FaxNumber;
	}
}
