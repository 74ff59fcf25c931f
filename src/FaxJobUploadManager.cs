/*
 * Saves each page of a received fax into a per-job folder under the device's fax log and confirms
 * each page with the device. It then converts the pages into viewable images and adds a fax log
 * entry. All of this runs from the constructor: StoreFaxDocument writes the pages and sets
 * _pageCount, and ConvertFaxImage and UpdateFaxLog run only when the document reports itself
 * complete. The date-time key that UpdateFaxLog returns is what the two public log methods use
 * later. LEDM devices convert through a native PDF call, and other devices go through
 * FaxImageConvertor with formats taken from an embedded table.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

using Com.HP.App.AppConstants;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.DISService.Model;

using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPTools;

using Com.HP.HPXML;
using Com.HP.HPXML.Collections;
using Com.HP.HPXML.DD.LEDMObjects;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Summary description for FaxJobUploadManager.
	/// </summary>
	public class FaxJobUploadManager
	{
		private FaxDocument _faxDocument;
		private ClientDevice _theDevice;
		private FaxLogProcessor _faxLogProcessor;
		/// <summary>
		/// Holds the number of the last page StoreFaxDocument parsed, not a running count.
		/// Conversion builds paths for pages 1 up to this value, and the log records it as the page
		/// count.
		/// </summary>
		private int _pageCount;
		private string _masterHostID;
		/// <summary>
		/// Holds the date-time string returned by AddFaxLogEntry, which is the key the later log
		/// calls pass back. It stays null when the document was not complete at construction.
		/// </summary>
		private string _timeDateFaxLogKey;

		/// <summary>
		/// Native converter that takes the page file paths and writes one PDF to the given path.
		/// </summary>
		[DllImport("NativeUtils.dll", EntryPoint = "ConvertFilesToPDF")]
		public static extern uint ConvertFilesToPDF([MarshalAs(UnmanagedType.LPArray)] string[] convertPaths, 
			[MarshalAs(UnmanagedType.LPWStr)] string pdfFileName);

		public FaxJobUploadManager( FaxDocument faxDocument, FaxLogProcessor faxLog, string masterHostID, ClientDevice theDevice )
		{
			_faxDocument = faxDocument;
			_faxLogProcessor = faxLog;
			_masterHostID = masterHostID;
			_theDevice = theDevice;

			// StoreFaxDocument sets this to the number of the last page that arrived with no data;
			// 0 means every page had data.
			int pageFailed = 0;
			string fileReference = StoreFaxDocument( _faxDocument, ref pageFailed );
		
			if ( faxDocument.IsFaxDocumentComplete )
			{
				// Conversion is skipped only for a one-page fax whose single page was empty.
				// Example: pages 1 to 3 with page 2 empty give pageFailed 2 and _pageCount 3, so
				// conversion still runs.
				if (pageFailed != 1 || _pageCount != 1)
				{
					ConvertFaxImage( fileReference );
				}
				
				_timeDateFaxLogKey = UpdateFaxLog( faxDocument.FaxLogID, fileReference );
			}
		}

		
		#region StoreFaxDocument *** PROTECTED ************************************************************************
		/// <summary>
		/// Pages go into the fax log folder, then the received-data folder, then FaxLogID plus an
		/// underscore, with a trailing separator. Each file is that folder plus FaxPagePrefix plus
		/// the page number. The folder path is returned with its trailing separator, and the later
		/// steps use it as a prefix.
		/// </summary>
		protected string StoreFaxDocument( FaxDocument faxDoc, ref int pageFailed ) 
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(_faxLogProcessor.FaxLogFolder( _theDevice.PortName ) );
			sb.Append( Path.DirectorySeparatorChar );
			sb.Append( IFaxConstants.FaxLogFaxDataReceivedDir );
			sb.Append( Path.DirectorySeparatorChar );
			sb.Append( faxDoc.FaxLogID ).Append( '_' ).Append( Path.DirectorySeparatorChar );

			foreach (FaxPage fp in faxDoc.FaxPages)
			{
				string faxPageFilename = 
					sb.ToString() + IFaxConstants.FaxPagePrefix + fp.PageNumber;
				
				try
				{
					if (Directory.Exists(sb.ToString()) == false)
					{
						OSUtils.SetEveryoneFullAccessDirectorySecurity (sb.ToString() );
					}
					
					
					//Keep track of the total number of pages returned. So that when conversion failure
					//occurs on one page, rest of pages won't get converted. This is an issue that TIFP
					//RTM cannot convert a corrupt TIFF file to PDF. (DCR P1G1-3257).
					
					_pageCount = Int32.Parse(fp.PageNumber);
					// A page file already on disk is not rewritten, but the page is still
					// confirmed. A PageNumber that is not an integer throws in the parse above and
					// lands in the catch.
					if ( File.Exists(faxPageFilename) == false )
					{	
						DebugOutput.WriteLine("FaxJobUploadManager: StoreFaxDocument, {0}, storing page {1} to {2}",
											  DbgDetail.VERBOSE,
											  _theDevice.PortName,
											  fp.PageNumber, faxPageFilename);
						using ( FileStream fs = new FileStream( faxPageFilename, FileMode.Create ) )
						{
							byte[] pageData = fp.PageData;
							// A page with null data still leaves an empty file, and its number
							// goes into pageFailed. When several pages are empty, only the last
							// one's number remains.
							if (pageData != null)
							{
								fs.Write( pageData, 0, pageData.Length );
							}
							else
							{
								pageFailed = _pageCount;
							}
						}
												
						OSUtils.SetEveryoneFullAccessFileSecurity( faxPageFilename );
					}
					
					DebugOutput.WriteLine("FaxJobUploadManager: StoreFaxDocument, {0}, confirming page received",
										  DbgDetail.VERBOSE,
										  _theDevice.PortName);
					// A result of "401" becomes DevicePasswordException so that it can be told
					// apart from storage failures.
					string retVal = fp.ConfirmPageReceived();
					if (retVal != null && retVal.Equals("401"))
					{
						throw new DevicePasswordException(retVal);
					}
				}
				catch ( System.Exception e )
				{
					// A password failure is rethrown without the dialog and leaves fax upload on.
					// Any other failure shows an error dialog, turns fax upload off and is
					// rethrown. In both cases no later page is stored, and the constructor stops
					// before conversion and logging.
					if ((e as DevicePasswordException) != null)
					{
						throw e;
					}
					DebugOutput.WriteLine("FaxJobUploadManager.StoreFaxDocument(): Could not save fax: {0}\n{1}", 
										  DbgDetail.NORMAL, 
										  e.Message, 
						 				  e.StackTrace);
					
					const string TOOLBOXFX = "res_HP_ToolboxFX";
					const string INVALIDFOLDER = "res_pc_recv_fax_not_saved";
					ViewProcessor vp = (ViewProcessor) _theDevice["ViewProcessor"];
					HPToolkit.StringFactory sf = vp.StringFactory;
					string hp_ToolboxFX = sf.GetString(TOOLBOXFX);
					string invalidFolderPath = sf.GetString(INVALIDFOLDER);
					OOVMessageBox.Show(hp_ToolboxFX, invalidFolderPath, 
						OOVMessageBoxButtons.OK, OOVMessageBoxImageType.Error);
					
					IncomingFaxFactory ff = 
						(IncomingFaxFactory) _theDevice["FaxReceive"];
					ff.TurnOffFaxUpload();
								
					throw e;
				}
			}

			DebugOutput.WriteLine("FaxJobUploadManager: StoreFaxDocument, {0}, returning log path: {1}", 
								  DbgDetail.VERBOSE,
								  _theDevice.PortName,sb.ToString());

			return sb.ToString();
		}
		#endregion



		#region .......... ConvertFaxImage *** PROTECTED *************************************************************
		/// <summary>
		/// A LedmXmlObjectManager on the device selects the native PDF call; anything else selects
		/// FaxImageConvertor.
		/// </summary>
		protected void ConvertFaxImage( string fileReference )
		{
			XmlObjectManager xmlObjectManager = (XmlObjectManager)_theDevice["XmlObjectManager"];

			LedmXmlObjectManager ledmXmlObjectManager =
				xmlObjectManager as LedmXmlObjectManager;
			
			//We're trying to find out if the device is a LEDM device. If so, use TIFP's conversion
			//utility. If not, continue using TPM's conversion methods.
			
			if (ledmXmlObjectManager != null)
			{
				//Use TIFP's conversion utility. Check for exceptions from the native code during
				//TIFP dll converson.
				DebugOutput.WriteLine("FaxJobUploadManager: ConvertFaxImage, {0}, converting fax images in {1}",
									  DbgDetail.VERBOSE,
									  _theDevice.PortName,
									  fileReference);
				try
				{
					// The page paths fill the first slots and the last slot stays null; for
					// _pageCount 2 the array is prefix+1, prefix+2, null. The PDF is written
					// beside them as the prefix plus .pdf.
					string[] convertPaths = new string[_pageCount + 1];
					for (int i = 0; i < _pageCount; i++)
					{
						convertPaths[i] = fileReference + IFaxConstants.FaxPagePrefix + (i + 1);
					}
					ConvertFilesToPDF(convertPaths, fileReference + IFaxConstants.FaxPagePrefix + ".pdf");
				}
				catch (System.Exception ex)
				{
					// Native conversion failures are only logged, and the log entry is still added
					// afterwards.
					DebugOutput.WriteLine("FaxJobUploadManager: ConvertFaxImage, {0}, exception caught from native method: {1}",
						DbgDetail.VERBOSE,
						_theDevice.PortName,
						ex.Message);
				}
			}
			else
			{
				Hashtable formats = new Hashtable(); 
				string supportedImgTypes = 
					_faxLogProcessor.SupportedImgTypes ( _theDevice.PortName ) ;
				// Each comma-separated type is looked up in the embedded table exactly as split,
				// and types with no entry are dropped. For "A,B" with only A in the table, formats
				// holds only A.
				string[] supportedTypesArray = supportedImgTypes.Split(',');
			
				NameValueCollection nvc = LoadFormatsFile();
				foreach ( string fileFormat in supportedTypesArray )
				{
					string extn = nvc[fileFormat];
					if (extn != null )
						formats[fileFormat] = extn;
				}
			
				DebugOutput.WriteLine("-> FaxJobUploadManager:ConvertFaxImage, {0}, converting fax images to {1} formats",
									  DbgDetail.VERBOSE,
									  _theDevice.PortName,
									  supportedImgTypes);
				FaxImageConvertor fic = new FaxImageConvertor ( fileReference );
				fic.ConvertFaxImage ( _pageCount, formats, true,_theDevice );
			}
		}

		protected NameValueCollection LoadFormatsFile()
		{
			return AppUtilities.ReadEmbeddedKeyValueFile ( "HPFaxUtilities", "HPFaxUtilities.fileConversionTable.txt" );
		}
		#endregion


		#region UpdateFaxLog *** PROTECTED ***************************************************************************
		/// <summary>
		/// Adds a receive entry that points at the page folder, with the viewer PDF name,
		/// _pageCount pages, the master host ID and the port. Returns the date-time string that the
		/// fax log processor hands back as the entry's key.
		/// </summary>
		protected string UpdateFaxLog( int faxJobID, string fileReference )
		{
			DebugOutput.WriteLine("FaxJobUploadManager: UpdateFaxLog, {0}, updating log with new entry: {1}, {2}",
								  DbgDetail.VERBOSE,
								  _theDevice.PortName,
								  faxJobID, fileReference);
			FaxLogEntry fle = new FaxLogEntry( faxJobID.ToString(), fileReference, 
				IFaxConstants.FaxViewerPDFFileName,
				"res_type_receive", null, _pageCount, null, null, false, 
				null, false, null, _masterHostID, null,_theDevice.PortName );

			string datetime = _faxLogProcessor.AddFaxLogEntry( _theDevice, fle );
			return datetime;
		}


		public void UpdateFaxLogFileReference ( string fileReference )
		{
			_faxLogProcessor.UpdateFileReference ( _theDevice, fileReference, 
				_timeDateFaxLogKey );
		}


		public FaxLogEntry GetFaxLogEntry()
		{
		    return _faxLogProcessor.GetFaxLogEntry( _theDevice.PortName, _timeDateFaxLogKey );
		}
		#endregion
	}

	/// <summary>
	/// Raised by StoreFaxDocument when page confirmation returns "401"; its message is that code.
	/// </summary>
	public class DevicePasswordException : System.Exception
	{
		public DevicePasswordException(String msg) : base(msg)
		{
			//This class is just to identify an exception that happens while sending a POST
			//with a password set. So that it could be rethrown up.
		}
	}
}
