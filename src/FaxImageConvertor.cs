using System;
using System.Collections;
using System.Text;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPAppTools;
using Com.HP.App.AppConstants;
using Com.HP.App.HPTools;
using Com.HP.App.Alerts;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPFaxUtilities
{
    /// <summary>
    /// This component serves the purpose of 'calling' the Scan Application component
    /// to convert the image format of faxes sent to the PC scan utility.
    /// </summary>
    public class FaxImageConvertor
    {
        #region Protected Data

        protected string _fileReference;
        protected string _format;

        #endregion Protected Data

        #region Constructor

        /// <summary>
        /// The folder holding the page files, passed as /Dir.
        /// </summary>
        public FaxImageConvertor(string fileReference)
        {
            _fileReference = fileReference;
        }

        #endregion Constructor

        /// <summary>
        /// Constructs the command line string needed to convert the saved fax images
        /// to the requested output format required by the host machine.
        /// </summary>
        /// <param name="fileLocation">The directory containing the faxpageppp.tif image files to be converted to the requested image format.</param>
        /// <param name="filePrefix">The prefix of the path containing the faxpage while converting, (faxpage).</param>
        /// <param name="imgFormats">The hashtable of requested image formats by the host machine.</param>
        /// <param name="numPages">The number of pages associated with the image to be converted, (1 if single page, 2...N if multipage).</param>
        /// <param name="useMfpDtf">Selects the initial capacity of the command line.</param>
        /// <returns>The command line.</returns>
        protected string ConstructFileConvertCmdLine( string fileLocation, string filePrefix, Hashtable imgFormats, int numPages, bool useMfpDtf)
        {
			// This stays empty when imgFormats is empty, which leaves /OutFile as the prefix
			// followed by a bare dot.
			string format = String.Empty; // Defaults the first format to empty.

            // Use a StringBuilder to facilitate the 'dynamic' building of the host enumerated formats.
            StringBuilder sb = new StringBuilder();

            // Initialize the options that will show the formats associated with the job.

            // Obtain the desired formats discovered from the PC.
            int fmtCounter = 1;

            // The first key becomes /OutType and the output file extension; later keys become
            // /OutType2, /OutType3 and so on. Hashtable order is not fixed, so which format comes
            // first can vary.
            foreach (string imgFormat in imgFormats.Keys)
            {
                sb.Append('/');
                if (fmtCounter == 1)
                {
                    sb.Append("OutType");
					format = imgFormat;
                }
                else
                {
                    sb.Append("OutType").Append(fmtCounter);
                }

                sb.Append(' ');
                sb.Append(imgFormats[imgFormat]);
                sb.Append(' ');

                // Add the width option if we're processing .jpg thumbnails.
                if (string.Compare(imgFormat, "jpg", true) == 0)
                {
                    // A jpg thumbnail gets /OutX with the same index as its /OutType, for example
                    // /OutX2 after /OutType2.
                    sb.Append('/').Append("OutX");
                    if (fmtCounter > 1)
                    {
                        sb.Append(fmtCounter);
                    }

                    // Add the thumbnail width option.
                    sb.Append(' ').Append(IFaxConstants.FaxViewerThumbWidth).Append(' ');
                }

                ++fmtCounter;
            }

            // Estimate the capacity of the command line.
            int inFileParmLength = (fileLocation.Length*2) + (filePrefix.Length*2) + numPages.ToString().Length + sb.Length + format.Length;

            // The sum only sizes the buffer up front. StringBuilder grows past it if the estimate
            // is short.
            StringBuilder cmdLineConOpt;
            if (useMfpDtf)
            {
                cmdLineConOpt = new StringBuilder(77 + inFileParmLength);
            }
            else
            {
                cmdLineConOpt = new StringBuilder(66 + inFileParmLength);
            }

            // Example: three pages in folder D with prefix P and one format pdf mapped to V give:
            // /Task 8 /InFile "P" /Dir "D" /NumInFiles 3 /OutFile "P.pdf" /MfpDtf 1 /OutType V,
            // followed by the /Type option.
            cmdLineConOpt.Append("/Task 8")
                .Append(" /InFile ")                        .Append('"')
                .Append(filePrefix)                         .Append('"')
                .Append(" /Dir ")                           .Append('"')
                .Append(fileLocation)                       .Append('"')
                .Append(" /NumInFiles ")                    .Append(numPages)
                .Append(" /OutFile ")                       .Append('"')
                .Append(filePrefix)                         .Append('.')
                .Append(format)                             .Append('"')
				.Append(" /MfpDtf 1");
			// TrimEnd drops the space that each option leaves after itself.
			cmdLineConOpt.Append(' ').Append(sb.ToString().TrimEnd());

			// Only the first format decides whether the /Type option is added.
			if (format.ToLower().Equals("pdf"))
			{
				cmdLineConOpt.Append(' ')						  .Append('/')
						.Append("Type")                           .Append(' ')
						.Append(IFaxConstants.FaxImageConvertTypePDF) .Append(' ');
			}

            DebugOutput.WriteLine("FaxImageConverter: convert command line = " + cmdLineConOpt.ToString(), 4);
            return cmdLineConOpt.ToString();
        }

        /// <summary>
        /// Apply the scan application's image converter to obtain PC-required image format of the fax.
        /// </summary>
        /// <param name="numPages">The number of pages of the fax.</param>
        /// <param name="formats">The image formats required by the PC to use with its collocated fax application.</param>
        /// <param name="useMfpDtf">Selects the initial capacity of the command line.</param>
        /// <param name="device">The device the fax belongs to.</param>
        public void ConvertFaxImage( int numPages, Hashtable formats, bool useMfpDtf, ClientDevice device )
        {
			// A page count of zero or less sends nothing to the scan application.
			if ( numPages > 0 )
			{
				// Determine the file name of the preference.
				string appName;

				// Set the name of the application that will be contacted.
				if (device.Contains("ScanAppName") == true) 
				{
					// A scan application name set on the device wins over the preference.
					appName = (string) device["ScanAppName"];
				}
				else
				{
					appName = (string) Preferences.GetValue("ScanAppName");
				}

				// Pass the scanpath/FaxLog folder.
				string cmdLine = ConstructFileConvertCmdLine(_fileReference, IFaxConstants.FaxPagePrefix, formats, numPages, useMfpDtf);

				// Invoke the request.
				DebugOutput.WriteLine( "-> FaxImageConvertor: ConvertFaxImage, cmdLine = {0}", 3, cmdLine );
				ScanToTools notifier = new ScanToTools();
				notifier.NotifyScanAppTask(device, appName, cmdLine);
			}
        }
    }
}
