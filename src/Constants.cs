/// <summary>
/// The client entry point of the Fax Log Processor shared library.
/// </summary>
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// A class containing all of the constants for error string lookups.
	/// </summary>
	public struct IHPFaxUtilities_ErrorConstants 
	{
		/// <summary>
		/// Codes are two-digit strings, not numbers, so lookups must compare them as text, such as
		/// "02" rather than 2.
		/// </summary>
		public static readonly string Non_Error_Event = "01";
		public static readonly string Save_PhoneBook_Error = "02";
		public static readonly string Restore_PhoneBook_Error = "03";
		public static readonly string Read_Fax_Upload_Data_Error = "04";
		public static readonly string Restore_FSW_Error = "05";
	} //end IHPFaxUtilities_ErrorConstants


}
