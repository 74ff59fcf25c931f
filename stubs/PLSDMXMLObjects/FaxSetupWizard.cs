// Stand-in for the PLS device-model XML objects of HP's PLSDMXMLObjects assembly:
// the fax set-up wizard settings, with every part FaxSetupWizardSetter reads, of the types it reads them as.
using System.Xml.Serialization;

namespace Com.HP.HPXML.PLSXML.FaxSetupWizard
{
	[XmlRoot("FaxSetupWizard", Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class FaxSetupWizard
	{
		public UserInformationType UserInformation = new UserInformationType();
		public DistinctiveRingServiceType DistinctiveRingService = new DistinctiveRingServiceType();
		public RingPatternSettings RingPattern = new RingPatternSettings();
		public FaxLineType FaxLine = new FaxLineType();
		public FaxVoiceNumberType FaxVoiceNumber = new FaxVoiceNumberType();
		public PhoneLineType PhoneLine = new PhoneLineType();
		public FaxOptionsType FaxOptions = new FaxOptionsType();
		public DateType Date = new DateType();
		public TimeType Time = new TimeType();
		public AttachPhoneType AttachPhone = new AttachPhoneType();
		public AutoAnswerType AutoAnswer = new AutoAnswerType();
	}

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class UserInformationType { public string FaxCompanyName; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class DistinctiveRingServiceType { public bool DistinctiveRingServiceUsed; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class RingPatternSettings { public sbyte RingPatternType; public sbyte WizardAnswerRingPattern; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class FaxLineType { public bool DedicatedFaxLineUsed; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class FaxVoiceNumberType { public string FaxNumber; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class PhoneLineType { public bool AnsweringServiceUsed; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class RedialType { public bool OnBusy; public bool OnCommError; public bool OnNoAnswer; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class FaxOptionsType
	{
		public sbyte FaxResolution;
		public sbyte FaxContrast;
		public sbyte DialMode;
		public RedialType Redial = new RedialType();
		public bool DialPrefixUsed;
		public string DialPrefixValue;
		public bool DetectDialTone;
		public bool BillingCodes;
		public sbyte FaxGlassPageSize;
		public sbyte AnswerMode;
		public sbyte RingsToAnswer;
		public sbyte AnswerRingPattern;
		public bool ExtensionPhone;
		public bool SilenceDetection;
		public bool FitToPage;
		public bool StampReceivedFaxes;
		public bool FaxForwardEnabled;
		public bool BlockFaxes;
		public bool ReprintFaxes;
		public bool FaxPrintDuplex;
		public bool ErrorCorrection;
		public bool V34;
		public sbyte KeyPressVolume;
		public sbyte AlarmVolume;
		public sbyte RingVolume;
		public short LineMonitorVolume;
		public short FaxCallReport;
		public bool AutoLogPrinting;
		public bool IncludeFirstPage;
		public short T30TraceOptions;
	}

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class DateType { public sbyte DateFormat; public short Year; public sbyte Month; public sbyte Day; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class TimeType { public sbyte TimeFormat; public sbyte Hour; public sbyte Minute; public bool AM; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class AttachPhoneType { public bool AttachPhoneToAIO; }

	[XmlType(Namespace = Com.HP.HPXML.PLSXML.FaxPhoneBook.Namespace)]
	public class AutoAnswerType { public bool AutoAnswerAllCalls; }
}
