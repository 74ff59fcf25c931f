/*
 * Applies fax setup wizard settings to a device. SetElements deserializes the XML into a
 * FaxSetupWizard object and flattens each setting into a name/value pair. It posts all the pairs
 * in one call to set_config.html, then shows and logs any error code that comes back. The returned
 * string is that error code, or null when the post reported none.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;

using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.DISService.Model;
using Com.HP.App.AppConstants;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Com.HP.HPXML.PLSXML.FaxSetupWizard;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for FaxSetupWizardSetter.
	/// </summary>
	public class FaxSetupWizardSetter : ISetXmlElements
	{
		/// <summary>
		/// Holds the error code from the post. It is parsed as an integer when reported, so a
		/// non-numeric code throws FormatException.
		/// </summary>
		private string _lastError;

		public FaxSetupWizardSetter()
		{}

		public string SetElements(ClientDevice device, string elements)
		{
			SetFSWObject( device, elements );
			return _lastError;
		}
		public string LastError
		{
			get{ return _lastError; }
		}
		
		
		private void SetFSWObject( ClientDevice device, string fswXml )
		{
			XmlTextReader xtr = new XmlTextReader( new StringReader(fswXml) );
			// With no resolver set, reading does not fetch external DTDs or entities.
			xtr.XmlResolver = null;
			XmlSerializer serializer = new XmlSerializer(new FaxSetupWizard().GetType());
			FaxSetupWizard fswValues = (FaxSetupWizard) serializer.Deserialize( xtr );
			NameValueCollection nameValues = new NameValueCollection();					
			GenerateNameValuePairs( fswValues, nameValues );			
			// All settings go out in a single post, so one error code covers the whole set.
			AppUtilities.SetDynamicElements(device, nameValues, 
				"/hp/device/set_config.html", -1, ref 
				_lastError);  

			if ( _lastError != null )
			{
				ErrorManager.ShowAndLogError(
					Int32.Parse(_lastError), device.ModelName);
				ErrorLog.WriteEvent(
					IAssembly_Errors.HPFaxUtilities_ErrorVer,
					IHPFaxUtilities_ErrorConstants.Restore_FSW_Error,
					"Error in writing fax setup wizard settings");
			}
		}

		/// <summary>
		/// Every section of fswValues must be present, because each value is read through its
		/// section without a null check. A missing section throws NullReferenceException before
		/// anything is posted.
		/// </summary>
		private void GenerateNameValuePairs( FaxSetupWizard fswValues, 
			NameValueCollection nameValues )
		{
			// All values are read first and written into the collection afterwards. A string
			// setting that is null is stored as a null value under its key.
			string faxCompanyName = fswValues.UserInformation.FaxCompanyName;
			
			bool distinctiveRingServiceUsed = 
				fswValues.DistinctiveRingService.DistinctiveRingServiceUsed;
			
			sbyte ringPatternType = 
				fswValues.RingPattern.RingPatternType;
			
			sbyte wizardAnswerRingPattern = 
				fswValues.RingPattern.WizardAnswerRingPattern;
			
			bool dedicatedFaxLineUsed = 
				fswValues.FaxLine.DedicatedFaxLineUsed;
			
			string faxNumber = 
				fswValues.FaxVoiceNumber.FaxNumber;
			
			bool answeringServiceUsed = 
				fswValues.PhoneLine.AnsweringServiceUsed;
			
			sbyte faxResolution =
				fswValues.FaxOptions.FaxResolution;
			
			sbyte faxContrast =
				fswValues.FaxOptions.FaxContrast;
			
			sbyte dialMode =
				fswValues.FaxOptions.DialMode;
			
			// The three redial flags sit in a nested Redial section and get a RedialOn prefix in
			// their key names. Every other key matches its property name.
			bool redialOnBusy =
				fswValues.FaxOptions.Redial.OnBusy;
			
			bool redialOnCommError =
				fswValues.FaxOptions.Redial.OnCommError;
			
			bool redialOnNoAnswer =
				fswValues.FaxOptions.Redial.OnNoAnswer;
			
			bool dialPrefixUsed =
				fswValues.FaxOptions.DialPrefixUsed; 
			
			string dialPrefixValue =
				fswValues.FaxOptions.DialPrefixValue;
			
			bool detectDialTone =
				fswValues.FaxOptions.DetectDialTone;

			bool billingCodes =
				fswValues.FaxOptions.BillingCodes;

			sbyte faxGlassPageSize =
				fswValues.FaxOptions.FaxGlassPageSize;

			sbyte answerMode =
				fswValues.FaxOptions.AnswerMode;

			sbyte ringsToAnswer =
				fswValues.FaxOptions.RingsToAnswer;

			sbyte answerRingPattern =
				fswValues.FaxOptions.AnswerRingPattern;

			bool extensionPhone =
				fswValues.FaxOptions.ExtensionPhone;

			bool silenceDetection =
				fswValues.FaxOptions.SilenceDetection;

			bool fitToPage =
				fswValues.FaxOptions.FitToPage;

			bool stampReceivedFaxes =
				fswValues.FaxOptions.StampReceivedFaxes;

			bool faxForwardEnabled =
				fswValues.FaxOptions.FaxForwardEnabled;

			bool blockFaxes =
				fswValues.FaxOptions.BlockFaxes;

			bool reprintFaxes =
				fswValues.FaxOptions.ReprintFaxes;

			bool faxPrintDuplex =
				fswValues.FaxOptions.FaxPrintDuplex;

			bool errorCorrection =
				fswValues.FaxOptions.ErrorCorrection;

			bool v34 =
				fswValues.FaxOptions.V34;

			sbyte keyPressVolume =
				fswValues.FaxOptions.KeyPressVolume;

			sbyte alarmVolume =
				fswValues.FaxOptions.AlarmVolume;

			sbyte ringVolume =
				fswValues.FaxOptions.RingVolume;

			// Line monitor volume, call report, T30 trace options and year are short, while the
			// other numeric settings are sbyte. All of them become decimal text.
			short lineMonitorVolume =
				fswValues.FaxOptions.LineMonitorVolume;

			short faxCallReport =
				fswValues.FaxOptions.FaxCallReport;

			bool autoLogPrinting =
				fswValues.FaxOptions.AutoLogPrinting;

			bool includeFirstPage =
				fswValues.FaxOptions.IncludeFirstPage;

			short t30TraceOptions =
				fswValues.FaxOptions.T30TraceOptions;

			sbyte dateFormat =
				fswValues.Date.DateFormat;

			short year =
				fswValues.Date.Year;

			sbyte month =
				fswValues.Date.Month;

			sbyte day =
				fswValues.Date.Day;
			
			sbyte timeFormat =
				fswValues.Time.TimeFormat;

			sbyte hour =
				fswValues.Time.Hour;

			sbyte minute =
				fswValues.Time.Minute;

			bool am =
				fswValues.Time.AM;

			bool attachPhoneToAIO =
				fswValues.AttachPhone.AttachPhoneToAIO;

			bool autoAnswerAllCalls =
				fswValues.AutoAnswer.AutoAnswerAllCalls;
			
			// Company name, fax number and dial prefix are copied as given, with no trimming or
			// length check.
			nameValues["FaxCompanyName"] = faxCompanyName;
			// Each bool is sent as "1" when true and "0" when false, so a
			// DistinctiveRingServiceUsed of true is sent as 1.
			nameValues["DistinctiveRingServiceUsed"] = 
				(distinctiveRingServiceUsed ? "1" : "0");
			// Numbers use their ToString form, so a RingPatternType of 3 is sent as "3".
			nameValues["RingPatternType"] 
				= ringPatternType.ToString(); 
			nameValues["WizardAnswerRingPattern"] 
				= wizardAnswerRingPattern.ToString();
			nameValues["DedicatedFaxLineUsed"] = 
				(dedicatedFaxLineUsed ? "1" : "0");
			nameValues["FaxNumber"] = faxNumber;
			nameValues["AnsweringServiceUsed"] = 
				(answeringServiceUsed ? "1" : "0");
			nameValues["FaxResolution"] = faxResolution.ToString();
			nameValues["FaxContrast"] = faxContrast.ToString();
			nameValues["DialMode"] = dialMode.ToString();
			nameValues["RedialOnBusy"] = (redialOnBusy ? "1" : "0");
			nameValues["RedialOnCommError"] = (redialOnCommError ? "1" : "0");
			nameValues["RedialOnNoAnswer"] = (redialOnNoAnswer ? "1" : "0");
			nameValues["DialPrefixUsed"] = 
				(dialPrefixUsed ? "1" : "0");
			nameValues["DialPrefixValue"] = dialPrefixValue;
			nameValues["DetectDialTone"] = 
				(detectDialTone ? "1" : "0");
			nameValues["BillingCodes"] = 
				(billingCodes ? "1" : "0");
			nameValues["FaxGlassPageSize"] = faxGlassPageSize.ToString();
			nameValues["AnswerMode"] = answerMode.ToString();
			// No range check is made here; a RingsToAnswer of 5 is sent as "5", and any other
			// value is sent just as the XML held it.
			nameValues["RingsToAnswer"] = ringsToAnswer.ToString();
			nameValues["AnswerRingPattern"] = answerRingPattern.ToString();
			nameValues["ExtensionPhone"] = (extensionPhone ? "1" : "0");
			nameValues["SilenceDetection"] = (silenceDetection ? "1" : "0");
			nameValues["FitToPage"] = (fitToPage ? "1" : "0");
			nameValues["StampReceivedFaxes"] = (stampReceivedFaxes ? "1" : "0");
			nameValues["FaxForwardEnabled"] = (faxForwardEnabled ? "1" : "0");
			nameValues["BlockFaxes"] = (blockFaxes ? "1" : "0");
			nameValues["ReprintFaxes"] = (reprintFaxes ? "1" : "0");
			nameValues["FaxPrintDuplex"] = (faxPrintDuplex ? "1" : "0");
			nameValues["ErrorCorrection"] = (errorCorrection ? "1" : "0");
			nameValues["V34"] = (v34 ? "1" : "0");
			nameValues["KeyPressVolume"] = keyPressVolume.ToString();
			nameValues["AlarmVolume"] = alarmVolume.ToString();
			nameValues["RingVolume"] = ringVolume.ToString();
			nameValues["LineMonitorVolume"] = lineMonitorVolume.ToString();
			nameValues["FaxCallReport"] = faxCallReport.ToString();
			nameValues["AutoLogPrinting"] = (autoLogPrinting ? "1" : "0");
			nameValues["IncludeFirstPage"] = (includeFirstPage ? "1" : "0");
			nameValues["T30TraceOptions"] = t30TraceOptions.ToString();
			nameValues["DateFormat"] = dateFormat.ToString();
			// Date and time parts are sent as separate keys, and nothing here checks that they
			// form a valid date or time.
			nameValues["Year"] = year.ToString();
			nameValues["Month"] = month.ToString();
			nameValues["Day"] = day.ToString();
			nameValues["TimeFormat"] = timeFormat.ToString();
			nameValues["Hour"] = hour.ToString();
			nameValues["Minute"] = minute.ToString();
			nameValues["AM"] = (am ? "1" : "0");
			nameValues["AttachPhoneToAIO"] = (attachPhoneToAIO ? "1" : "0");
			// Keys are set through the indexer, so each setting appears once in the collection.
			nameValues["AutoAnswerAllCalls"] = (autoAnswerAllCalls ? "1" : "0");
		}

	}
}
