// Stand-in for the HP fax printer itself: its state lives in one XML file, read and written with
// XmlSerializer. Every change made through the stand-in connection is saved back to the file.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Com.HP.HPXML.PLSXML;

namespace Com.HP.App.HPToolkit.HPDevice
{
	[XmlRoot("Printer")]
	public class StandInPrinter
	{
		public string PortName;
		public string Model;
		public string FriendlyName;
		public string Identifier;
		public bool Ledm;
		public bool Connected = true;
		public string Password;
		public bool FaxSupported = true;
		public bool FaxEnabled = true;
		public bool UploadSupported = true;
		public bool UploadEnabled;
		public string MasterHost;
		public bool ForwardEnabled;
		public string ForwardNumber;
		public int NumMinutes = 60000;
		public string FaxLogFolderPrefix;
		public string ImageFilter;
		public string ProductPath;
		public string ScanAppName;
		[XmlArrayItem("Entry")]
		public List<Com.HP.HPXML.Mapper.FaxLogEntry> FaxLog = new List<Com.HP.HPXML.Mapper.FaxLogEntry>();
		public FaxPhoneBook PhoneBook = new FaxPhoneBook();
		[XmlArrayItem("Fax")]
		public List<WaitingFax> WaitingFaxes = new List<WaitingFax>();
		[XmlArrayItem("Value")]
		public List<ConfigurationValue> Configuration = new List<ConfigurationValue>();
		[XmlArrayItem("Xml")]
		public List<string> PostedXml = new List<string>();

		[XmlIgnore]
		public string FileName;

		public static StandInPrinter Load(string fileName)
		{
			using (Stream stream = File.OpenRead(fileName))
			{
				StandInPrinter printer = (StandInPrinter)new XmlSerializer(typeof(StandInPrinter)).Deserialize(stream);
				printer.FileName = Path.GetFullPath(fileName);
				return printer;
			}
		}

		public void Save()
		{
			lock (this)
			{
				using (Stream stream = File.Create(FileName))
				{
					new XmlSerializer(typeof(StandInPrinter)).Serialize(stream, this);
				}
			}
		}

		/// <summary>A page file named in the printer file, relative to the printer file's folder.</summary>
		public string PagePath(string page)
		{
			return Path.Combine(Path.GetDirectoryName(FileName), page);
		}
	}

	/// <summary>A received fax waiting for the PC: its fax log entry and its page files (TIFF).</summary>
	public class WaitingFax
	{
		[XmlAttribute]
		public int FaxLogID;
		[XmlElement("Page")]
		public List<string> Pages = new List<string>();
	}

	/// <summary>A value posted to the printer's configuration page.</summary>
	public class ConfigurationValue
	{
		[XmlAttribute]
		public string Name;
		[XmlText]
		public string Value;
	}
}
