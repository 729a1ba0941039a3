/*
 * Builds a Word report from a properties file, but only after a local license check passes. Main
 * calls licensed(), which reads a Base64 "rc:N" marker file and runs networkTimeValidation the
 * first time, when the license folder is missing. It then loads the properties and has
 * XMLFileHandling write a temporary XML file. generateReport transforms that file with XSLT and
 * puts the result into a copy of a Word template. The temporary file is deleted once
 * generateReport finishes, whatever the outcome.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Xsl;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace XSLTWordDocument
{
    /// <summary>
    /// Static entry point that holds the license state and the report pipeline; it has no instance
    /// state.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Both dates are parsed as dd/MM/yyyy, and networkTimeValidation accepts a network time
        /// only if it falls within them.
        /// </summary>
        public static string validSTart = "01/11/2013";
        public static string validEnd = "02/02/2015";
        /// <summary>
        /// The license marker lives under the roaming application-data folder, and licensed()
        /// treats the folder's absence as a first run.
        /// </summary>
        static string licensePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RG\\K4RGR11";
        static string licenseFileName = "lm4er11.bin";

        static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Throws FormatException on text that is not valid Base64; licensed() catches this and
        /// reports the program as unlicensed.
        /// </summary>
        static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Writes an "rc:1" marker, which makes every later licensed() call return false, since
        /// only a count of zero passes.
        /// </summary>
        public static void disableLicense()
        {
            if (!Directory.Exists(licensePath))
            {
                Directory.CreateDirectory(licensePath);
            }

            StreamWriter writer = new System.IO.StreamWriter(licensePath + "\\" + licenseFileName);
            writer.WriteLine(Base64Encode("rc:1"));
            writer.Close();
        }

        /// <summary>
        /// Returns true only when the marker file decodes to "rc:0". Unreadable, malformed or
        /// missing files and any other count all give false.
        /// </summary>
        static private bool licensed()
        {
            // The time window is only checked when the folder does not exist, so once the marker
            // file is in place no network check runs again.
            if (!Directory.Exists(licensePath))
            {
                // purpose of the system clock check!
                if (networkTimeValidation(false) == false)
                {
                    // Here a network failure counts as invalid, because false is passed instead of
                    // the default true.
                    Console.Out.WriteLine("No or limited Internet connection!");
                    return false;
                }
                Directory.CreateDirectory(licensePath);
                StreamWriter writer = new System.IO.StreamWriter(licensePath + "\\" + licenseFileName);
                writer.WriteLine(Base64Encode("rc:0"));
                writer.Close();
            }

            // If the file has no ':' then textSplited[1] throws, and the catch below turns that
            // into false.
            int remainingCount = 1;
            try
            {
                string readLicense = File.ReadAllText(licensePath + "\\" + licenseFileName);
                string plainReadLicense = Base64Decode(readLicense);
                string[] textSplited = plainReadLicense.Split(':');
                remainingCount = Convert.ToInt32(textSplited[1]);
            }
            catch (Exception e)
            {
                return false;
            }

            // A count of 1, as written by disableLicense, or any other nonzero value fails.
            if (remainingCount == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks an NTP server for the current time and checks it against validSTart and validEnd.
        /// returnWhenException sets the result when DNS, the socket or parsing throws.
        /// </summary>
        public static bool networkTimeValidation(bool returnWhenException = true)
        {
            DateTime validDateStart = DateTime.ParseExact(validSTart, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            DateTime validDateEnd = DateTime.ParseExact(validEnd, "dd/MM/yyyy", CultureInfo.InvariantCulture);

            try
            {
                // NTP message size - 16 bytes of the digest (RFC 2030)
                byte[] ntpData = new byte[48];

                //Setting the Leap Indicator, Version Number and Mode values
                ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)
                // Only the first resolved address is used. The socket is IPv4, so an IPv6 first
                // entry makes Connect throw and the method returns returnWhenException.
                IPAddress[] addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;

                //The UDP port number assigned to NTP is 123
                IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);
                //NTP uses UDP

                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);

                    socket.Send(ntpData);
                    // The reply overwrites the same 48-byte buffer, so the offsets below read the
                    // server's answer.
                    socket.Receive(ntpData);
                    socket.Close();
                }

                //Offset to get to the "Transmit Timestamp" field (time at which the reply 
                //departed the server for the client, in 64-bit timestamp format."
                const byte serverReplyTime = 40;

                //Get the seconds part
                ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

                //Get the seconds fraction
                ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

                //Convert From big-endian to little-endian
                intPart = (uint)IPAddress.NetworkToHostOrder((int)intPart);
                // Casting through int and back to uint keeps the 32-bit pattern while swapping the
                // byte order.
                fractPart = (uint)IPAddress.NetworkToHostOrder((int)fractPart);

                // The fraction is in units of 1/2^32 second. For example, intPart 3,000,000,000
                // and fractPart 0x80000000 give 3,000,000,000,000 + 500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

                //**UTC** time
                DateTime networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);
                // validDateEnd is midnight at the start of its day, so any later time on that day
                // already fails.
                if (networkDateTime > validDateEnd ||
                    networkDateTime < validDateStart)
                    return false;

                return true;
            }
            catch (Exception e)
            {
                return returnWhenException;
            }
        }


        /// <summary>
        /// Chooses the template and stylesheet from database.version and database.standby, and
        /// resolves bare file names against root_path. It then transforms tempFile and replaces the
        /// Word body in the output file with the result.
        /// </summary>
        public static void generateReport(Properties property, string tempFile)
        {
            string rootPath = property.get("root_path", "");

            // selects template file infor; a standby without a readable release is release 11
            string dbVersion = property.get("database.version", "11").Substring(0,2);
            string dbStdby = property.get("database.standby", "no");

            string docTemplate = "";
            string xsltTemplate = "";
            string pathForDefaults = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (dbVersion == "11")
            {
                // The comparison ignores case, so "yes" or "Yes" select the standby files.
                if (!dbStdby.ToUpper().Equals("YES"))
                {
                    docTemplate = property.get("doc_11gtemplate", pathForDefaults + "\\report1V11g.tpl");
                    xsltTemplate = property.get("doc_11gxslt", pathForDefaults + "\\report1V11g.bin");
                }
                else
                {
                    // Standby uses the same property keys as non-standby, so overriding
                    // doc_11gtemplate applies to both.
                    docTemplate = property.get("doc_11gtemplate", pathForDefaults + "\\report1V11gStdby.tpl");
                    xsltTemplate = property.get("doc_11gxslt", pathForDefaults + "\\report1V11gStdby.bin");
                }
            }
            else
            {
                docTemplate = property.get("doc_10gtemplate", pathForDefaults + "\\report1V10g.tpl");
                xsltTemplate = property.get("doc_10gxslt", pathForDefaults + "\\report1V10g.bin");
            }
            // A name without a backslash is taken as relative to root_path, so "custom.tpl"
            // becomes rootPath\custom.tpl. The default paths already contain one and are left as
            // they are.
            if (!docTemplate.Contains("\\"))
            {
                docTemplate = rootPath + "\\" + docTemplate;
            }
            if (!xsltTemplate.Contains("\\"))
            {
                xsltTemplate = rootPath + "\\" + xsltTemplate;
            }
            string outputFileName = rootPath + "\\" + property.get("output", "output.docx");

            // Called before any transform, so it runs even if generation later fails.
            property.Save();
            StringWriter writer = new StringWriter();

            // generates xml
            XmlWriter xmlWriter = XmlWriter.Create(writer);
            try
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(xsltTemplate);
                transform.Transform(tempFile, xmlWriter);

                XmlDocument xmlDoc = new XmlDocument();
                // The transform result must be well-formed XML with one root element, because only
                // that root's children become the body.
                xmlDoc.LoadXml(writer.ToString());

                // copies the template file to output file
                System.IO.File.Copy(docTemplate, outputFileName, true);

                // opens document
                using (WordprocessingDocument package = WordprocessingDocument.Open(outputFileName, true))
                {
                    // changes document body with the generated xml
                    Body body = new Body(xmlDoc.DocumentElement.InnerXml);
                    package.MainDocumentPart.Document.Body = body;
                    package.MainDocumentPart.Document.Save();
                }
            }
            catch (FileNotFoundException)
            {
                System.Console.Out.WriteLine("Error to load  template files!");
            }
            catch (IOException)
            {
                System.Console.Out.WriteLine("Error writing file!");
            }
            finally
            {
                // Runs on success and on every failure; exceptions other than the two caught above
                // still propagate after the deletion.
                System.IO.File.Delete(tempFile);
            }
        }

        static void Main(string[] args)
        {
            // An unlicensed run ends here with no output from Main itself.
            if (!licensed())
            {
            }
            else
            {
                // Exactly one argument, the properties file path, is accepted.
                if (args.Length != 1)
                {
                    System.Console.WriteLine("Please enter enough arguments.");
                    System.Console.WriteLine("Usage: ReportGeneration <propertyFile>");
                    System.Console.WriteLine("For example: ReportGeneration mydb.properties");
                }
                else
                {
                    string propertyfile = args[0];
                    // 1: loads properies file
                    Properties property = new Properties(propertyfile);
                    // A GUID name keeps concurrent runs from sharing a temporary file.
                    string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");

                    // 2: writes content
                    if (!XMLFileHandling.writeXML(property, tempFile))
                    {
                        // When writing the XML fails, generateReport is never called, so the
                        // temporary file is not deleted.
                        return;
                    }

                    // 3: generates report
                    generateReport(property, tempFile);
                }
            }
        }
    }
}
