// Stand-in for ToolboxFX's application tools Com.HP.App.HPAppTools: reading and writing the printer's
// dynamic objects, text helpers, error reporting, the scan application's notifier and small windows.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML;
using Com.HP.HPXML.PLSXML;

namespace Com.HP.App.HPAppTools
{
	/// <summary>A page's reader of data from the printer.</summary>
	public interface IApplicationData
	{
		string GetApplicationData(ClientDevice device, out string error);
	}

	/// <summary>A page's writer of saved data to the printer.</summary>
	public interface ISetXmlElements
	{
		string SetElements(ClientDevice device, string elements);
	}

	public class AppUtilities
	{
		public static string ComputerName
		{
			get { return Environment.MachineName; }
		}

		/// <summary>Reads a dynamic object of the printer: its phone book.</summary>
		public static object GetDynamicObject(ClientDevice device, string name, int timeout, out string error)
		{
			error = Unreachable(device);
			return error == null ? device.Printer.PhoneBook : null;
		}

		/// <summary>Writes phone book entries into the printer, replacing those of the same id.</summary>
		public static void SetDynamicXMLElements(ClientDevice device, object elements, int timeout, ref string error)
		{
			error = Unreachable(device);
			if (error == null)
			{
				SpeedDialEntryType[] posted = ((FaxPhoneBook)elements).SpeedDials;
				List<SpeedDialEntryType> entries = new List<SpeedDialEntryType>(device.Printer.PhoneBook.SpeedDials);
				entries.RemoveAll(kept => Array.Exists(posted, e => e.EntryID == kept.EntryID));
				entries.AddRange(posted);
				device.Printer.PhoneBook.SpeedDials = entries.ToArray();
				device.Printer.Save();
			}
		}

		/// <summary>Posts XML to a page of the printer.</summary>
		public static void SetDynamicXMLElements(ClientDevice device, string url, string xml, int timeout, ref string error)
		{
			error = Unreachable(device);
			if (error == null)
			{
				device.Printer.PostedXml.Add(xml);
				device.Printer.Save();
			}
		}

		/// <summary>Posts name/value pairs to the printer's configuration page.</summary>
		public static void SetDynamicElements(ClientDevice device, NameValueCollection values, string url, int timeout, ref string error)
		{
			error = Unreachable(device);
			if (error == null)
			{
				foreach (string name in values)
				{
					device.Printer.Configuration.RemoveAll(v => v.Name == name);
					ConfigurationValue value = new ConfigurationValue();
					value.Name = name;
					value.Value = values[name];
					device.Printer.Configuration.Add(value);
				}
				device.Printer.Save();
			}
		}

		private static string Unreachable(ClientDevice device)
		{
			XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];
			return xom.IsDeviceConnected ? null : xom.CurrentResponseCode;
		}

		/// <summary>Reads the key=value lines of a manifest resource of the named assembly.</summary>
		public static NameValueCollection ReadEmbeddedKeyValueFile(string assemblyName, string resourceName)
		{
			NameValueCollection values = new NameValueCollection();
			using (StreamReader reader = new StreamReader(Assembly.Load(assemblyName).GetManifestResourceStream(resourceName)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
					}
				}
			}
			return values;
		}

		/// <summary>Keeps the dialable characters of a fax number, cut to maxLength; null when none is left.</summary>
		public static string GetFilteredFaxNumber(string faxNumber, int maxLength)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in faxNumber ?? string.Empty)
			{
				if ((c >= '0' && c <= '9') || c == '*' || c == '#' || c == ',')
				{
					sb.Append(c);
				}
			}
			if (sb.Length > maxLength)
			{
				sb.Length = maxLength;
			}
			return sb.Length == 0 ? null : sb.ToString();
		}

		public static DateTime GetTimeDate(string timeDate)
		{
			return DateTime.ParseExact(timeDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		}
	}

	public class ErrorManager
	{
		public static void LogError(int error, string modelName)
		{
			Console.Error.WriteLine("Error {0} on {1}", error, modelName);
		}

		public static void ShowAndLogError(int error, string modelName)
		{
			LogError(error, modelName);
		}
	}

	public class ErrorLog
	{
		public static void WriteEvent(string version, string code, string message)
		{
			Console.Error.WriteLine("{0} error {1}: {2}", version, code, message);
		}
	}

	/// <summary>Stands in for the HP scan application, a program of its own: the task is written to standard error.</summary>
	public class ScanToTools
	{
		public void NotifyScanAppTask(ClientDevice device, string appName, string task)
		{
			Console.Error.WriteLine("{0} task for {1}: {2}", appName, device.PortName, task);
		}
	}

	public class ViewProcessor
	{
		private StringFactory _stringFactory = new StringFactory();

		public StringFactory StringFactory
		{
			get { return _stringFactory; }
		}
	}

	public enum OOVMessageBoxButtons { OK }

	public enum OOVMessageBoxImageType { Error, ErrorSmall }

	/// <summary>ToolboxFX's message box: the message is written to standard error, no modal window.</summary>
	public class OOVMessageBox
	{
		public static DialogResult Show(string caption, string text, OOVMessageBoxButtons buttons, OOVMessageBoxImageType image)
		{
			Console.Error.WriteLine("{0}: {1}", caption, text);
			return DialogResult.OK;
		}
	}

	/// <summary>Asks for the printer's password.</summary>
	public class PasswordForm : Form
	{
		private TextBox _password = new TextBox();

		public PasswordForm(ClientDevice device)
		{
			Text = device.FriendlyName;
			ClientSize = new System.Drawing.Size(280, 110);
			Label label = new Label();
			label.Text = "Password:";
			label.SetBounds(10, 15, 260, 20);
			_password.UseSystemPasswordChar = true;
			_password.SetBounds(10, 40, 260, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(110, 75, 75, 25);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(195, 75, 75, 25);
			Controls.AddRange(new Control[] { label, _password, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string Password
		{
			get { return _password.Text; }
			set { _password.Text = value; }
		}
	}
}
