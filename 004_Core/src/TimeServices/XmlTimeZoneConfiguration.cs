using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using SelreVel.IO;
using SelreVel.Logging;


namespace SelreVel.Core.TimeServices
{
    /// <summary>
    /// Provides methods for parsing and manipulation the atz.atz and other
    /// Aspen time zone files.
    /// </summary>
    /// <remarks>
    /// This is an example of the xml in a atz file
    /// Note that the file DOES NOT have any carriage returns.
    /// <?xml version="1.0" encoding="utf-16" standalone="no"?>
    /// <AspenTimeZoneList xsi:schemaLocation="atz.xsd">
    ///     <AspenTimeZones count="40">
    ///         <AtzUndefined time="0" isDefault="true"/>
    ///         <AtzAHST time="-600" summertime="-1">
    ///             <Cityname>Honolulu</Cityname>
    ///             <Stdname>HST</Stdname>
    ///         </AtzAHST>
    ///         <AtzA0900 time="-540" summertime="-1">
    ///             <Cityname>Juno/Yukon</Cityname>
    ///             <Stdname>CET</Stdname>
    ///         </AtzA0900>
    ///          Other records omitted
    ///     </AspenTimeZones>
    ///     .
    ///		Note also that the Cityname and Stdname elements could also be represented as
    ///     attributes nicknamed and name.
    /// </remarks>
    public class XmlTimeZoneConfiguration
    {

        /// <summary>
        /// Paths are tried in order and the first existing file wins. Each entry ends in a
        /// backslash because findConfig appends the file name directly. Environment variables are
        /// expanded only at search time.
        /// </summary>
        public static String[] DEFAULT_SEARCHPATH ={
                ".\\",
                "%SystemDrive%\\Program Files\\Apex\\",
                "%SystemRoot%\\",
                "%SystemDrive%\\",
                "C:\\"
            };

        public static String DEFAULT_FILENAME = "timezone";
        public static String DEFAULT_EXTENSION = "atz";
        private static readonly ILog log = SelreVel.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Open an Aspen time zone configuration xml file on a specified directory. If file name is null or
        /// blank, <ConfigDirectory><DEFAULT_FILENAME>.<DEFAULT_EXTENSION> will be opened. If file type
        /// is null or blank, <FileName>.<DEFAULT_EXTENSION> will be opened. If <ConfigDirectory> is 
        /// invalid or not specified, this method will look for the configuration file at 
        /// <DEFAULT_SEARCHPATH>.
        /// </summary>
        /// <param name="ConfigDirectory">
        /// Pathname of the directory
        /// </param>
        /// <param name="FileName">
        /// Name of the time zone configuration file
        /// </param>
        /// <param name="FileType">
        /// Type of file you will open
        /// </param>
        /// <returns><c>AspenTimeZoneList</c></returns>
		public static AspenTimeZoneList OpenConfig(IAspenFileSystem fileSystem, String ConfigDirectory, String FileName, String FileType)
        {
            // The defaults must be applied before FileName and FileType are indexed below; an
            // empty string would throw there.
            if (FileName == "" || FileName == null) FileName = DEFAULT_FILENAME;
            if (FileType == "" || FileType == null) FileType = DEFAULT_EXTENSION;

            String temp;

            // The two parts are joined with one dot unless either side already has one. For
            // example, "timezone"+"atz" gives "timezone.atz", and "tz."+"atz" or "tz"+".atz" gives
            // "tz.atz". "tz."+".atz" still gives "tz..atz".
            if (FileName[FileName.Length - 1] != '.' && FileType[0] != '.')
            {
                temp = FileName + "." + FileType;
            }
            else
            {
                temp = FileName + FileType ;
            }
            
            // This is null when no candidate file exists in the directory or the search path.
            String _resultPath = findConfig(ConfigDirectory, temp);
            

            // temp is reused as the out argument; the joined name is no longer needed.
            IAspenFile file = fileSystem.CreateFile(_resultPath, out temp);
            if (file == null)
            {
                return null;
            }
            AspenTimeZoneList timeZoneList = (AspenTimeZoneList)file.ReadObject(typeof(AspenTimeZoneList), out temp);
            return timeZoneList;
        }
        /// <summary>
        /// Uses System.Environment.ExpandEnvironmentVariables to search for an
        /// Aspen configuration file (look at DEFAULT_SEARCHPATH for
        /// these directories). If file isn't found null is returned.
        /// </summary>
        ///
        /// <param name="Directory">
        /// Pathname of the directory
        /// </param>
        /// <param name="FileName">
        /// Name of the time zone configuration file
        /// </param>
        ///
        /// <returns>
        /// Aspen time zone configuration file name or null if not found.
        /// </returns>
        ///
        protected static String findConfig(String Directory, String FileName)
        {
            string temp;

            //check the config directory
			if (Directory != null && Directory != "")
			{
				// FileName must be non-empty. One backslash is inserted only when neither side
				// supplies it. For example, "C:\cfg"+"timezone.atz" gives "C:\cfg\timezone.atz".
				if (FileName[0] != '\\' && Directory[Directory.Length - 1] != '\\')
				{
					temp = Directory + "\\" + FileName;	  
				}
				else
				{
					temp = Directory + FileName;
				}
							
				// File.Exists returns false instead of throwing for a bad or inaccessible path, so
				// an invalid directory falls through to the default search.
				if (File.Exists(temp))
				{
					return temp;
				}
			}

            //search through the default paths.
            foreach (String path in DEFAULT_SEARCHPATH)
            {
                // The file name is expanded together with the path, so variables inside FileName
                // are expanded too. A variable that is not defined stays in the text unchanged,
                // and that path simply fails to match.
                temp = System.Environment.ExpandEnvironmentVariables(path + FileName);
                if (File.Exists(temp))
                {
                    return temp;
                }
             }
            
            return null;
        }

        /// <summary>
        /// Handles unknown XML tags
        /// </summary>
        /// <param name="sender">
        /// Sender of the event
        /// </param>
        /// <param name="e">
        /// information about the unknown element
        /// </param>
        protected static void serializer_UnknownNode(Object sender, XmlNodeEventArgs e)
        {
            log.Warn("Unknown Node:" + e.Name + "\t" + e.Text);
        }
        
        /// <summary>
        /// Handles unknown XML attributes
        /// </summary>
        /// <param name="sender">
        /// Sender of the event
        /// </param>
        /// <param name="e">
        /// information about the unknown attribute
        /// </param>
        protected static void serializer_UnknownAttribute(Object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            log.Warn("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
        }


 
    }
}
