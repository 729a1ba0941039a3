using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

// Each run sets XDG_CONFIG_HOME, which the process shares, for the domain it starts.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XSLTWordDocument.Tests
{
    /// <summary>
    /// One report's run in an AppDomain of its own, so that XMLFileHandling starts from fresh
    /// statics. Each run has a new root folder with copies of a data folder, its settings file and
    /// its own XDG_CONFIG_HOME, where Mono puts ApplicationData and so the licence file.
    /// </summary>
    public class Steps : MarshalByRefObject
    {
        private Properties settings;
        private StringWriter output = new StringWriter();

        public string Root { get; private set; }

        public static string NewRoot(string data = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "rg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            if (data != null)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", data)))
                {
                    File.Copy(file, Path.Combine(root, Path.GetFileName(file)));
                }
            }
            return root;
        }

        /// <summary>
        /// Writes root/report.properties, root_path and contract.startdate (15/01/2014) first, then
        /// the setting lines given, and opens it in a new domain.
        /// </summary>
        public static Steps Start(string data, params string[] settingLines)
        {
            string root = NewRoot(data);
            File.WriteAllLines(Path.Combine(root, "report.properties"), new[] { "root_path=" + root, "contract.startdate=15/01/2014" }.Concat(settingLines));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            AppDomain domain = AppDomain.CreateDomain(root, null, setup);
            Steps steps = (Steps)domain.CreateInstanceAndUnwrap(typeof(Steps).Assembly.FullName, typeof(Steps).FullName);
            steps.Open(root);
            return steps;
        }

        public void Open(string root)
        {
            Root = root;
            Console.SetOut(output);
            settings = new Properties(Path.Combine(root, "report.properties"));
        }

        public string Output { get { return output.ToString(); } }

        public bool WriteXML(string xmlFileName)
        {
            return XMLFileHandling.writeXML(settings, xmlFileName);
        }

        public void WriteReportXML(string xmlFileName)
        {
            XMLFileHandling.writeReportXML(xmlFileName);
        }

        public void GenerateReport(string xmlFileName)
        {
            Program.generateReport(settings, xmlFileName);
        }

        /// <summary>
        /// The program's steps up to the report XML: writeXML, which the expiry check stops, then
        /// writeReportXML behind it. Static, so that the document is read in the caller's domain.
        /// </summary>
        public static XmlDocument Report(Steps steps)
        {
            string xmlFileName = Path.Combine(steps.Root, "report.xml");
            Assert.False(steps.WriteXML(xmlFileName));
            steps.WriteReportXML(xmlFileName);
            XmlDocument report = new XmlDocument();
            report.Load(xmlFileName);
            return report;
        }
    }
}
