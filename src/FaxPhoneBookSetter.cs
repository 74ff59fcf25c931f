/*
 * Writes a fax phone book given as XML to a device. SetElements clears the last error and
 * deserializes the XML into a FaxPhoneBook, then splits its speed dials into individual and group
 * entries. It sends the individuals as one phone book and then, only if that succeeded, the groups
 * as a second one, and it returns the resulting error string. SetPhoneBookDocument and
 * SendXmlValues instead post XPath-selected XML fragments to set_phonebook.xml, one send per
 * match.
 */
using System;
using System.Windows.Forms;

using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.AppConstants;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Com.HP.HPXML.PLSXML;
using System.Reflection;
using Com.HP.App.HPTools;
using System.Collections;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for FaxPhoneBookSetter.
	/// </summary>
	public class FaxPhoneBookSetter : ISetXmlElements
	{
		/// <summary>
		/// Holds the error code string left by the last device send, or null on success. It is
		/// parsed as an integer when shown, so a non-numeric code throws FormatException.
		/// </summary>
		private string _lastError;

		static readonly string NAMESPACE =
			@"http://www.hp.com/schemas/imaging/pls/dev/1.0";
		/// <summary>
		/// {0} takes the namespace prefix. This pattern matches SpeedDialEntry elements that have
		/// no Group child with the text 0.
		/// </summary>
		static readonly string XPATH_INDIVIDUALS = "/{0}:FaxPhoneBook/{0}:SpeedDials/{0}:SpeedDialEntry[not({0}:Group=\"0\")]";
		/// <summary>
		/// Matches the FaxPhoneBook root element itself when any entry has Group 1, so the whole
		/// book is sent as one fragment.
		/// </summary>
		static readonly string XPATH_GROUPS = "/{0}:FaxPhoneBook[/{0}:FaxPhoneBook/{0}:SpeedDials/{0}:SpeedDialEntry[{0}:Group=1]]";

		public FaxPhoneBookSetter()
		{}

		public string SetElements(ClientDevice device, string elements)
		{
			_lastError = null;
			SetPhoneBookObject( device, elements );
			return _lastError;
		}

		public string LastError
		{
			get{ return _lastError; }
		}

		
		private void SetPhoneBookDocument( ClientDevice device, string pbXml )
		{
			XmlDocument pbDoc = new XmlDocument();
			// With no resolver set, loading does not fetch external DTDs or entities.
			pbDoc.XmlResolver = null;
			pbDoc.LoadXml( pbXml );
			XmlNamespaceManager ns = new XmlNamespaceManager( pbDoc.NameTable );
			ns.AddNamespace( "ns", NAMESPACE );

			
			// handle the individuals first
			string indXPath = string.Format( XPATH_INDIVIDUALS, "ns" );
			XmlNodeList indEntries = pbDoc.SelectNodes( indXPath, ns );
			foreach ( XmlElement elem in indEntries )
			{
				SendXmlValues( device, elem.OuterXml );
			}

			// handle the groups next
			string grpXPath = string.Format( XPATH_GROUPS, "ns" );
			XmlNodeList grpEntries = pbDoc.SelectNodes( grpXPath, ns );
			foreach ( XmlElement elem in grpEntries )
			{
				SendXmlValues( device, elem.OuterXml );
			}
		}

		private void SetPhoneBookObject( ClientDevice device, string pbXml )
		{
			XmlTextReader xtr = new XmlTextReader( new StringReader(pbXml) );
			xtr.XmlResolver = null;

			// The FaxPhoneBook type is loaded by name, ignoring case, from the PLSDMXMLObjects
			// assembly; GetType throws if the type is not found.
			Assembly pls = Assembly.Load( "PLSDMXMLObjects" );
			Type phoneBookType = pls.GetType( "Com.HP.HPXML.PLSXML.FaxPhoneBook", true, true );
			XmlSerializer serializer = new XmlSerializer(phoneBookType);
			FaxPhoneBook phoneBook = (FaxPhoneBook) serializer.Deserialize( xtr );
			ArrayList individuals = new ArrayList();
			ArrayList groups = new ArrayList();
			// A null result leaves both lists empty, so nothing is sent and _lastError stays null.
			if ( phoneBook != null )
			{
				foreach ( SpeedDialEntryType et in phoneBook.SpeedDials )
				{
					if ( et.Group )
					{
						groups.Add( et );
					}
					else
					{
						individuals.Add( et );
					}				
				}
			}
			if ( individuals.Count > 0 )
			{
				FaxPhoneBook fpbIndividuals = new FaxPhoneBook();
				SpeedDialEntryType[] indEntries = new SpeedDialEntryType[ individuals.Count ];
				// The ArrayList is copied into a typed array because SpeedDials takes a
				// SpeedDialEntryType array.
				object[] allObjs = individuals.ToArray();
				int i = 0;
				foreach( SpeedDialEntryType et in allObjs )
				{
					indEntries[i] = et;
					++i;
				}
				fpbIndividuals.SpeedDials = indEntries;
				int timeOut = (int)Preferences.GetValue("PhoneBookConnectionTimeout");
				AppUtilities.SetDynamicXMLElements(device, fpbIndividuals, 
					timeOut, ref _lastError); 

				if ( _lastError != null )
				{
					ErrorManager.ShowAndLogError(
						Int32.Parse(_lastError), device.ModelName);
					ErrorLog.WriteEvent(
						IAssembly_Errors.HPFaxUtilities_ErrorVer,
						IHPFaxUtilities_ErrorConstants.Restore_PhoneBook_Error,
						"Error in setting individual entries");
				}
			}
			// Groups are sent only when the individuals succeeded or when there were no
			// individuals.
			if ( _lastError == null && groups.Count > 0 )
			{
				FaxPhoneBook fpbGroups = new FaxPhoneBook();
				SpeedDialEntryType[] grpEntries = new SpeedDialEntryType[ groups.Count ];
				object[] allObjs = groups.ToArray();
				int i = 0;
				foreach( SpeedDialEntryType et in allObjs )
				{
					grpEntries[i] = et;
					++i;
				}
				fpbGroups.SpeedDials = grpEntries;
				int timeOut = (int)Preferences.GetValue("PhoneBookConnectionTimeout");
				AppUtilities.SetDynamicXMLElements(device, fpbGroups, 
					timeOut, ref _lastError); 
				if ( _lastError != null )
				{
					ErrorManager.ShowAndLogError(
						Int32.Parse(_lastError), device.ModelName);
					ErrorLog.WriteEvent(
						IAssembly_Errors.HPFaxUtilities_ErrorVer,
						IHPFaxUtilities_ErrorConstants.Restore_PhoneBook_Error,
						"Error in setting group entries");
				}
			}
		}

		private void SendXmlValues(ClientDevice device, String xmlContent)
		{
			try
			{
				// This is cleared on each call, so after a loop of sends only the last send's
				// error remains. Any exception, including a failed parse of the code, is rethrown
				// as a plain Exception that carries only the original message.
				_lastError = null;
				int timeOut = (int)Preferences.GetValue("PhoneBookConnectionTimeout");
				AppUtilities.SetDynamicXMLElements(device, 
					"/hp/device/set_phonebook.xml",
					xmlContent,
					timeOut,
					ref _lastError); 

				if ( _lastError != null )
				{
					ErrorManager.ShowAndLogError(
						Int32.Parse(_lastError), device.ModelName);
					ErrorLog.WriteEvent(
						IAssembly_Errors.HPFaxUtilities_ErrorVer,
						IHPFaxUtilities_ErrorConstants.Restore_PhoneBook_Error,
						"Error Posting to device in SendXmlValues");
				}
			}
			catch(Exception e)
			{
				throw new Exception(String.Format(
					"Exception Posting to device in HandleXmlValues - {0}",
					e.Message));
			}
		}
	}

}
