// Stand-in for ToolboxFX's status monitor Com.HP.App.Alerts: one StateDevice a printer, raising the
// events and calling the callbacks that HPFaxUtilities registers when the host reports that the printer
// reported them; the alert data and the notification popup.
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
	public delegate void FaxRecvCallbackType(string devicePort);

	public class InitAlerts
	{
		private StateManager _masterManager = new StateManager();

		public StateManager GetMasterManager
		{
			get { return _masterManager; }
		}
	}

	public class StateManager
	{
		private Hashtable _devices = Hashtable.Synchronized(new Hashtable());

		public StateDevice GetStateDevice(string portName)
		{
			return (StateDevice)_devices[portName];
		}

		public void AddStateDevice(StateDevice device)
		{
			_devices[device.PortName] = device;
		}
	}

	/// <summary>The status monitor of one printer.</summary>
	public class StateDevice
	{
		public delegate void FaxLogChangedEventHandler(string devicePort);
		public delegate void FaxPrintedEventHandler(string devicePort);
		public delegate void FaxForwardEnabledEventHandler(string devicePort);
		public delegate void FaxMasterHostChangedHandler(string devicePort, string hostID);
		public delegate void PollingSwitchHandler(string devicePort);
		public delegate void FaxRecieveToPcEventHandler(string devicePort);

		public event FaxLogChangedEventHandler FaxLogChangedEvent;
		public event FaxPrintedEventHandler FaxPrintedEvent;
		public event FaxForwardEnabledEventHandler FaxForwardEnabledEvent;
		public event FaxMasterHostChangedHandler FaxMasterHostChangedEvent;
		public event PollingSwitchHandler PollingSwitchEvent;
		public event FaxRecieveToPcEventHandler FaxRecieveToPcEvent;

		private string _portName;
		private bool _ledm;
		private FaxRecvCallbackType _faxRecvCallbacks;

		public StateDevice(string portName, bool ledm)
		{
			_portName = portName;
			_ledm = ledm;
		}

		public string PortName
		{
			get { return _portName; }
		}

		public bool IsLEDMDevice
		{
			get { return _ledm; }
		}

		public void RegisterForFaxReceiveToPcEvents(FaxRecvCallbackType callback)
		{
			_faxRecvCallbacks += callback;
		}

		public void UnregisterForFaxReceiveToPcEvents(FaxRecvCallbackType callback)
		{
			_faxRecvCallbacks -= callback;
		}

		// What the monitor does when the printer reports each event.

		public void ReportFaxReceivedToPc()
		{
			if (_ledm && _faxRecvCallbacks != null)
			{
				_faxRecvCallbacks(_portName);
			}
			else if (!_ledm && FaxRecieveToPcEvent != null)
			{
				FaxRecieveToPcEvent(_portName);
			}
		}

		public void ReportFaxLogChanged()
		{
			if (FaxLogChangedEvent != null) FaxLogChangedEvent(_portName);
		}

		public void ReportFaxPrinted()
		{
			if (FaxPrintedEvent != null) FaxPrintedEvent(_portName);
		}

		public void ReportFaxForwardEnabled()
		{
			if (FaxForwardEnabledEvent != null) FaxForwardEnabledEvent(_portName);
		}

		public void ReportPollingSwitchedOff()
		{
			if (PollingSwitchEvent != null) PollingSwitchEvent(_portName);
		}

		public void ReportMasterHostChanged(string hostID)
		{
			if (FaxMasterHostChangedEvent != null) FaxMasterHostChangedEvent(_portName, hostID);
		}
	}

	public class AlertInfo
	{
		public string ShortDescription;
		public string LongDescription;
		public string FriendlyName;
		public string Severity;
		public string OrderSuppliesURL;
		public string OrderSuppliesURLText;
		public string EventName;
	}

	/// <summary>The notification popup: the alert's texts and, when it has one, a link that opens its URL.</summary>
	public class PopupNotification : Form
	{
		public PopupNotification(AlertInfo alert, Image deviceImage, Image icon, ClientDevice device)
		{
			Text = alert.FriendlyName + " - " + alert.ShortDescription;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ClientSize = new Size(360, 170);
			PictureBox picture = new PictureBox();
			picture.Image = deviceImage ?? icon;
			picture.SetBounds(10, 10, 48, 48);
			Label shortText = new Label();
			shortText.Text = alert.ShortDescription;
			shortText.Font = new Font(Font, FontStyle.Bold);
			shortText.SetBounds(70, 10, 280, 20);
			Label longText = new Label();
			longText.Text = alert.LongDescription;
			longText.SetBounds(70, 35, 280, 95);
			Controls.AddRange(new Control[] { picture, shortText, longText });
			if (alert.OrderSuppliesURL != null)
			{
				LinkLabel link = new LinkLabel();
				link.Text = alert.OrderSuppliesURLText;
				link.SetBounds(70, 135, 280, 20);
				link.LinkClicked += delegate { Process.Start(alert.OrderSuppliesURL); };
				Controls.Add(link);
			}
		}
	}
}
