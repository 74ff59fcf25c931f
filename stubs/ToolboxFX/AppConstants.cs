// Stand-in for ToolboxFX's constants library Com.HP.App.AppConstants: the fax values HPFaxUtilities reads.
namespace Com.HP.App.AppConstants
{
	public struct IFaxConstants
	{
		// Outlook's own CSV export: the columns of the names and fax numbers.
		public static readonly int FaxFirstName = 1;
		public static readonly int FaxMiddleName = 2;
		public static readonly int FaxLastName = 3;
		public static readonly int FaxBusinessFax = 30;
		public static readonly int FaxHomeFax = 36;
		public static readonly int FaxOtherFax = 41;
		public static readonly int FaxOutlookNumDelimitersPerLine = 91;
		public static readonly char FaxImportFileDelimiter = ',';
		public static readonly int FaxNumMaxFieldLength = 50;

		// Lotus Notes CSV export: the name is the first quoted field, the numbers are "key:value" lines.
		public static readonly string FaxName = "Name";
		public static readonly string FaxHomeFaxNumber = "Home Fax";
		public static readonly string FaxOfficeFaxNumber = "Office Fax";
		public static readonly string FaxOtherFaxNumber = "Other Fax";

		// Lotus Notes structured-text export: the field names.
		public static readonly string FullName = "FullName";
		public static readonly string FirstName = "FirstName";
		public static readonly string MiddleInitial = "MiddleInitial";
		public static readonly string LastName = "LastName";
		public static readonly string HomeFaxNumber = "HomeFAXPhoneNumber";
		public static readonly string OfficeFaxNumber = "OfficeFAXPhoneNumber";

		// Received fax data.
		public static readonly string FaxPagePrefix = "faxpage";
		public static readonly string FaxViewerPDFFileName = "faxpage.pdf";
		public static readonly int FaxViewerThumbWidth = 120;
		public static readonly string FaxImageConvertTypePDF = "1";
		public static readonly string FaxLogFaxDataReceivedDir = "Received";
		public static readonly string FaxLogFaxDataSentDir = "Sent";

		// Persisted object names.
		public static readonly string FaxLogPolling = "FaxLogPolling";
		public static readonly string FaxLogScrubber = "FaxLogScrubber";
	}

	public struct IAssembly_Errors
	{
		public static readonly string HPFaxUtilities_ErrorVer = "HPFaxUtilities 1.0";
	}
}
