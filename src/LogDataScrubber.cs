using System;
using System.IO;
using System.Collections;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools.HPDebug;

/// <summary>
/// The client entry point of the Fax Log Processor shared library.
/// </summary>
namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for LogDataScrubber.
	/// </summary>
	public class LogDataScrubber
	{
		#region Protected Variables

		protected int			_numDays;						// Defines the number of days to hold fax images (received and/or sent) on the PC.
		/// <summary>
		/// Compared as megabytes, not bytes: 5 means 5 × 1048576 = 5242880 bytes. As with _numDays,
		/// -1 or any value up to 0 turns the limit off.
		/// </summary>
		protected int			_numBytes;						// Defines the number of bytes to hold fax images (received and/or sent) on the PC.
		protected Hashtable		_currentFaxLog;					// Contains the current faxLog.
		protected string		_faxLogFolder;					// The faxLog working directory on the PC.
		protected string []		_extensions;					// The extensions associated with the image file types to convert.
		/// <summary>
		/// Recalculated at the start of DeleteOldFaxLogData only while the byte limit is not -1,
		/// and again after every deletion.
		/// </summary>
		protected long			_totalNumBytes;					// The total number of bytes of fax data log entries, including face page images, & all converted formats.
		protected string		_deviceRef;						//The device internet address to associate with the fax log

		#endregion Protected Variables

		/// <summary>
		/// The constructor for the LogDataScrubber class.
		/// </summary>
		/// <param name="deviceRef">The communications endpoint of the device.</param>
		/// <param name="numDays">The number of days to save fax log data.</param>
		/// <param name="numBytes">The number of bytes to save all fax log data.</param>
		/// <param name="faxLogFolder">The fax log working directory on the PC.</param>
		/// <param name="filter">The list of extensions to use when filtering fax log image files.</param>
		public LogDataScrubber( string deviceRef, int numDays, int numBytes, string faxLogFolder, string filter )
		{
			// Set the new values.
			_deviceRef = deviceRef;
			_numDays = numDays;
			_numBytes = numBytes;
			_faxLogFolder = faxLogFolder;
			// Stays 0 until the first DeleteOldFaxLogData, because the size is measured only
			// there.
			_totalNumBytes = 0;

			// Process the file extensions.
			ProcessExtensions( filter );
		}

		#region Properties

		public string DeviceReference
		{
			get	{ return _deviceRef; }
		}

		public Hashtable CurrentFaxLog
		{
			set { _currentFaxLog = value; }
		}

		public int NumberOfDays
		{
			// Takes effect on the next DeleteOldFaxLogData call; nothing is deleted or remeasured
			// here.
			set { _numDays = value; }
		}

		public int NumberOfBytes
		{
			set { _numBytes = value; }
		}

		#endregion Properties

		/// <summary>
		/// Process the file extensions and populate the internal _extensions array property
		/// so the LogDataScrubber may use the file extensions to clean up the PC folder appropriately.
		/// </summary>
		/// <param name="filter">The string containing the list of file extensions.</param>
		private void ProcessExtensions(string filter)
		{
			// Set the extensions filter since that is now up to date.
			_extensions = filter.Split(',');
		}

		/// <summary>
		/// Coordinates all of the deletion of old fax log data on the PC.
		/// </summary>
		/// <param name="currentFaxLog">The set of fax log data associated with the LogDataScrubber device.</param>
		public void DeleteOldFaxLogData(Hashtable currentFaxLog)
		{
			// The limit is in bytes, so check the number of bytes if the 
			// number of bytes not equal to -1.  
			if (_numBytes != -1)
			{
				// Calculate the amount of fax log data on the PC.
				_totalNumBytes = CalculateFaxLogDataSize();
			}

			// Sort the fax log items
			SortedList sortedList = new SortedList(currentFaxLog);

			// Each log entry is checked against the user limits; a limit of -1 (infinity)
			// or 0 is not applied.

			foreach (FaxLogEntry faxLogEntry in sortedList.Values)
			{
				{
					string []temp = new string [6];
					temp[0] = "LogDataScrubber: Analyzing Fax Log Entry: " + " DeviceFaxLogID = ";
					temp[1] = faxLogEntry.DeviceFaxLogID.ToString();
					temp[2] = ", SWFaxLogID = ";
					temp[3] = faxLogEntry.SWFaxLogID.ToString();
					temp[4] = ", TimeDate = ";
					temp[5] = faxLogEntry.TimeDate.ToString();
					
					// Show the LogDataScrubber debug output.
					DebugOutput.WriteLine( String.Concat( temp ), 5 );
				}

				// The number of days limit is in days, so check the number the number of days not -1.
				if ((_numDays != -1) && (_numDays > 0))
				{
					// The age check runs before the byte check. An entry deleted for its age has
					// already lowered _totalNumBytes when the byte limit is tested below.
					HandleNumberOfDaysToDelete(faxLogEntry);
				}

				// The byte limit is given in megabytes, except when it is -1 (infinity).
				// If reached the limit, delete the image it may belong to.
				if ( (_numBytes != -1) && (_numBytes > 0) && (_totalNumBytes >= (long)_numBytes * 1048576) )
				{
					// Entries come in ascending key order of the SortedList, so the hashtable's
					// keys must all be comparable with each other. Entries in that order are
					// deleted one by one while the remeasured total is still at or above the
					// limit. An entry whose FileReference is already null frees nothing, so the
					// next entry is tried.
					HandleNumberOfBytesToDelete(faxLogEntry);
				}
			}
		}

		/// <summary>
		/// Handle the deletion of the fax log data in terms of number of days.
		/// </summary>
		/// <param name="faxLogEntry">The fax log entry to consider when deciding to delete the corresponding fax log data </param>
		private void HandleNumberOfDaysToDelete(FaxLogEntry faxLogEntry)
		{
			// Calculate the Ticks per day.
			long ticksPerDay = TimeSpan.TicksPerDay;

			// Obtain the TimeDate value minus the time portion.  Use 8 chars to specify that.
			string timeDate = faxLogEntry.TimeDate.Substring(0, 8);

			// Calculate the year, month, and day of the timedate.
			int year = int.Parse(timeDate.Substring(0, 4));
			// TimeDate must start with eight digits in yyyyMMdd order. A shorter string throws
			// from Substring, non-digits throw from int.Parse, and an impossible month or day
			// throws from the DateTime constructor.
			int month = int.Parse(timeDate.Substring(4, 2));
			int day = int.Parse(timeDate.Substring(6, 2));

			// Create a DateTime object to specify the timedate of the event.
			DateTime timeDateOfLogEntry = new DateTime(year, month, day);

			// Find the current date and back it off the number of days specified for the user limit.
			DateTime today = DateTime.Today;
			// The int is widened to long before multiplying, so this does not overflow. With
			// _numDays = 30 the cut-off is today's midnight minus 30 × 864000000000 ticks. An
			// entry dated exactly 30 days ago is not older and is kept; one dated 31 days ago is
			// deleted. A _numDays larger than the days since year 1 gives negative ticks, and the
			// DateTime constructor throws.
			long backOffDays = today.Ticks - _numDays * ticksPerDay;

			// Compute the value.
			DateTime userLimitsTimeDate = new DateTime(backOffDays);

			// Compare the two dates.  If the entry is older than the user limit value,
			// it is time to cleanup.
			if (timeDateOfLogEntry.CompareTo(userLimitsTimeDate) < 0)
			{
				// Time to delete the fax log entry because it has exceeded
				// the value for the number of days to persist fax log data.
				DeleteFaxLogData(faxLogEntry);
			}
		}

		/// <summary>
		/// Handle the deletion of the fax log data in terms of number of bytes.
		/// </summary>
		/// <param name="faxLogEntry">The fax log entry to consider when deciding to delete the corresponding fax log data.</param>
		private void HandleNumberOfBytesToDelete(FaxLogEntry faxLogEntry)
		{
			// Time to delete a fax log entry.  The fax log entry to delete is our fax log entry so delete that one.
			DeleteFaxLogData(faxLogEntry);
		}

		/// <summary>
		/// Deletes the entry's fax files and marks the entry as deleted, so a later pass skips it.
		/// </summary>
		private void DeleteFaxLogData(FaxLogEntry faxLogEntry)
		{
			string path = faxLogEntry.FileReference;

			// A null reference means the data was already removed, so there is nothing to delete
			// or remeasure.
			if (path != null)
			{
				// Insure that the folder exists.
				if (Directory.Exists(path))
				{
					// Delete the fax bits.
					DeleteFaxDataFiles(path);
				}

				// Remove the folder reference.
				faxLogEntry.FileReference = null;

				// Calculate the amount of fax log data on the PC.
				_totalNumBytes = CalculateFaxLogDataSize();
			}
		}

		/// <summary>
		/// Only the sent and received folders are measured, and only files matching the extension
		/// patterns or containing FaxPagePrefix count. A missing folder counts as 0.
		/// </summary>
		protected long CalculateFaxLogDataSize()
		{
			long faxLogDataSize = 0;

			// Specify which directories to monitor for size.
			string faxDestinationPath = _faxLogFolder + Path.DirectorySeparatorChar + IFaxConstants.FaxLogFaxDataSentDir;
			string faxReceivedPath = _faxLogFolder + Path.DirectorySeparatorChar + IFaxConstants.FaxLogFaxDataReceivedDir;

			// Calculate the sizes.
			if ( Directory.Exists( faxDestinationPath ) )
			{
				faxLogDataSize = CalculateDirectorySize(faxDestinationPath);
			}

			if ( Directory.Exists( faxReceivedPath ) )
			{
				faxLogDataSize += CalculateDirectorySize(faxReceivedPath);
			}

			return faxLogDataSize;
		}

		/// <summary>
		/// Assumes path is a file system path to the directory that has subdirectories, holding fax image data.
		/// </summary>
		/// <param name="path">The path containing the directory with subdirectories to measure</param>
		private long CalculateDirectorySize(string path)
		{
			long directorySize = 0;

			// Files are counted only in leaf directories, those without subdirectories. Files
			// lying directly in path, or in a directory that has subdirectories, are not counted.
			string [] directories = Directory.GetDirectories( path );

			foreach (string directory in directories)
			{
				// Obtain the file names in the path.
				string [] subdirectories = Directory.GetDirectories( directory );
				// Recurse the path if there are more files.
				if ( subdirectories.Length > 0 )
				{
					directorySize += CalculateDirectorySize( directory );
				}
				else
				{
					// For each one, get the image files.

					string [] files;

					// Obtain the file names in the path.
					foreach (string extension in _extensions)
					{
						files = Directory.GetFiles( directory, extension );

						// Enumerate the directory file paths.
						foreach ( string file in files )
						{
							// Obtains the file size.
							FileInfo filePath = new FileInfo(file);

							// Obtain the number of bytes of the specified file..
							directorySize += filePath.Length;
						}
					}

					// Obtain the supplemental files, (faxpage???.xx like faxpage123.nfH).
					files = Directory.GetFiles( directory );

					foreach (string file in files)
					{
						// Obtain only faxpage**
						if ( file.IndexOf(IFaxConstants.FaxPagePrefix) != -1 )
						{
							// Obtains the file size.
							FileInfo filePath = new FileInfo(file);

							// Obtain the number of bytes of the specified file..
							directorySize += filePath.Length;
						}
					}
				}
			}

			return directorySize;
		}

		/// <summary>
		/// Assumes path is a file system path to the directory that has subdirectories, holding fax image data.
		/// </summary>
		/// <param name="path">The path containing the directory with subdirectories to delete</param>
		private void DeleteFaxDataFiles(string path)
		{
			// Obtain the file names in the path.
			foreach (string extension in _extensions)
			{
				// Obtain the files matching the extension.
				string []files = Directory.GetFiles( path, extension );

				// Enumerate the directory file paths.
				foreach ( string file in files )
				{
					DebugOutput.WriteLine("LogDataScrubber: Deleting file = " + file, 3);
					// No exception is caught here. A file that cannot be deleted ends the whole
					// DeleteOldFaxLogData pass.
					File.Delete( file );
				}
			}

			{
				// The file extension list is limited to the multipage types so we'll
				// need to add the code to delete the single page image files separately.
				// Examples are faxpage123.nfH and faxpage123.tif.
				string []files = Directory.GetFiles( path );

				foreach (string file in files)
				{
					if ( file.IndexOf(IFaxConstants.FaxPagePrefix) != -1 )
					{
						DebugOutput.WriteLine("LogDataScrubber: Deleting file = " + file, 3);
						File.Delete( file );
					}
				}

				// Obtain the file names in the path.
				string [] subdirectories = Directory.GetDirectories( path );
				// Only subdirectories that themselves contain directories are recursed into. A
				// leaf subdirectory stays in place, so path keeps it and is not removed.
				foreach (string directory in subdirectories)
				{
					// Recurse the path only if there is more to the directory information.
					string[] directoryFiles = Directory.GetDirectories( directory );
					if ( directoryFiles.Length > 0 )
					{
						DeleteFaxDataFiles( directory );
					}
				}

				// Re-read after the deletions above. Directory.Delete without the recursive flag
				// throws on a folder that is not empty.
				files = Directory.GetFiles( path );
				subdirectories = Directory.GetDirectories( path );
				// Clean ourselves up if required.
				if (files.Length == 0 && subdirectories.Length == 0)
				{
					DebugOutput.WriteLine("LogDataScrubber: Deleting directory = " + path, 3);
					Directory.Delete( path );
				}
			}
		}

		/// <summary>
		/// Releases the fax log, folder and extension references held by the scrubber.
		/// </summary>
		public void CleanUp()
		{
			_currentFaxLog = null;
			_faxLogFolder = null;
			
			// DeleteFaxDataFiles enumerates _extensions, so a deletion after CleanUp throws
			// NullReferenceException.
			if (_extensions != null)
			{
				Array.Clear(_extensions, 0, _extensions.Length);
				_extensions = null;
			}
		}
	}
}
