/////////////////////////////////////////////////////////////////////////////////////////////
// Description:
//  Uses System.Xml.XmlReader for XML Validation purposes.  Steps the XmlReader throught the
//  configuration file and uses the ValidationEventHandler class to append text to the
//  validationErrorMessages string member.  Also maintains an error and warning count
//  of coincidences found. See: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/GPReferenceXmlReader.asp
//  for a reference.
//////////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;
using AntiTheft.Utilities;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Loads the configuration file while checking it against the XML schema, collecting schema
    /// errors and warnings instead of stopping at the first one. Callers read errorCount,
    /// warningCount and validationErrorMessages after deserialize.
    /// </summary>
    internal class ATConfigurationValidator
    {
        // Member fields
        private int miErrorCount = 0;
        private int miWarningCount = 0;
        /// <summary>
        /// Accumulated text of every message since the last reset, each prefixed with an ERROR or
        /// WARNING marker.
        /// </summary>
        private string msMessages = "";

        internal ATConfigurationValidator() { }
        public int errorCount
        {
            get {
                return miErrorCount;
            }
        }
        public int warningCount
        {
            get {
                return miWarningCount;
            }
        }
        public string validationErrorMessages
        {
            get {
                return msMessages;
            }
        }
        public void reset() {
            miWarningCount = 0;
            miErrorCount = 0;
            msMessages = "";
        }
        /// <summary>
        /// Returns null when fi is null. Because a ValidationEventHandler is attached, schema
        /// violations go to the handler and deserialization carries on, so a non-null result can
        /// come with a non-zero errorCount; malformed XML or serializer failures still throw.
        /// </summary>
        public ATConfiguration deserialize(FileInfo fi) {
            ATConfiguration cfg = null;
            
            XmlSerializer serializer = null;
            XmlReader xr = null;
            XmlReaderSettings xrs = null;

            if (fi != null) {
                try {
                    // initialize
                    reset(); 
                    xrs = new XmlReaderSettings();
                    // Registers the schema whose path the Utils static constructor builds next to
                    // the executable, under the namespace in Constants.AWAT_TARGET_NAMESPACE.
                    xrs.Schemas.Add(Constants.AWAT_TARGET_NAMESPACE, Utils.ConfigurationValidationFilePath);
                    xrs.ValidationType = ValidationType.Schema;
                    xrs.ValidationEventHandler +=
                        new ValidationEventHandler(XMLValidationEventHandler);
                    xr = XmlReader.Create(fi.FullName, xrs);
                    serializer = new XmlSerializer(typeof(ATConfiguration));
                    cfg = (ATConfiguration)serializer.Deserialize(xr);
                }
                catch {
                    throw;
                }
                finally {
                    // Closing in finally releases the file even when Deserialize throws.
                    if (xr != null)  xr.Close();
                }
            }
            return cfg;
        }
        /// <summary>
        /// Example: one error followed by one warning leaves errorCount 1, warningCount 1, and
        /// messages holding both texts in that order.
        /// </summary>
        void XMLValidationEventHandler(object sender, ValidationEventArgs e) {
            switch (e.Severity) {
                case XmlSeverityType.Error:
                    Trace.WriteLineIf(Utils.ATTraceSwitch.TraceError, e.Exception.ToString());
                    msMessages += "\n\r ERROR: \n\r" + e.Message;
                    miErrorCount++;
                    break;
                
                case XmlSeverityType.Warning:
                    Trace.WriteLineIf(Utils.ATTraceSwitch.TraceWarning, e.Exception.ToString());
                    msMessages += "\n\r WARNING: \n\r" + e.Message;
                    miWarningCount++;
                    break;
                
                default:
                    break;
            }
        }
    }
}
