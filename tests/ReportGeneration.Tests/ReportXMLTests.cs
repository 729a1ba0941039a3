/*
 * Checks the report XML that the program's steps build from copied data folders, with one fresh
 * Steps run per case. Most tests go through Steps.Report and compare XPath selections as joined
 * strings through AssertValues and Ids. Other tests call writeXML directly to see how it stops: at
 * the expiry check, or on a missing input file. The last test checks the month count on its own.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace XSLTWordDocument.Tests
{
    public class ReportXMLTests
    {
        /// <summary>
        /// Asserts pairs of an XPath into the report and the text of what it selects, the texts of
        /// several nodes joined by '|'.
        /// </summary>
        static void AssertValues(XmlDocument report, params string[] pathsAndValues)
        {
            // Paths and expected texts alternate, so the array must hold an even count; an odd one
            // makes i + 1 run past the end.
            for (int i = 0; i < pathsAndValues.Length; i += 2)
            {
                // A path that selects nothing joins to "", so an expected "" passes both when no
                // node matches and when the matches have empty text.
                Assert.Equal(pathsAndValues[i + 1], string.Join("|", report.SelectNodes(pathsAndValues[i]).Cast<XmlNode>().Select(node => node.InnerText)));
            }
        }

        static string Ids(XmlDocument report, string path)
        {
            // Every selected node must carry an id attribute, or the lookup returns null and Value
            // throws.
            return string.Join(",", report.SelectNodes(path).Cast<XmlNode>().Select(node => node.Attributes["id"].Value));
        }

        [Fact]
        public void ExpiryCheckRefusesAndDisablesTheLicence()
        {
            Steps steps = Steps.Start("primary10");
            string xmlFileName = Path.Combine(steps.Root, "report.xml");

            // Steps.Report expects this same false result on every run. This test adds that no XML
            // file is left behind and that the licence file is rewritten.
            Assert.False(steps.WriteXML(xmlFileName));
            Assert.EndsWith("Program self validation failed!", steps.Output.Trim());
            Assert.False(File.Exists(xmlFileName));
            // The licence file lies under the config folder that Start set as XDG_CONFIG_HOME, so
            // each run gets its own copy. Its text is compared as a whole.
            Assert.Equal("cmM6MQ==", File.ReadAllText(Path.Combine(steps.Root, "config", "RG", "K4RGR11", "lm4er11.bin")).Trim());
        }

        [Fact]
        public void Primary11TwoNodesWithASM()
        {
            // The CPU result has a blank middle piece that the expected rows leave out. The
            // non-ASCII customer name checks that the UTF-8 settings survive into the XML.
            Steps steps = Steps.Start("primary11", "database.nodes=2",
                "assessment.cpu.result=Low load| |No action", "customer.name=Khách hàng");
            XmlDocument report = Steps.Report(steps);

            DateTime start = new DateTime(2014, 1, 15);
            // The expected count is computed with the program's own function, so the test holds on
            // any day. If months were 3, the first day of the contract month would be the start
            // date plus two months, a 15th.
            int months = XMLFileHandling.GetMonthsBetween(start, DateTime.Today);
            AssertValues(report,
                "/Report/Database/name", "ORCL",
                "/Report/Database/version", "11.2.0.4.0",
                "/Report/Database/size", "120 GB",
                "/Report/Database/filesystem", "ASM",
                "/Report/Database/archived", "yes",
                "/Report/Customer/name", "Khách hàng",
                "/Report/Customer/signingplace", "Hà Nội",
                "/Report/Contract/monthofcontract", months.ToString(),
                "/Report/Date/firstdayofcontractmonth", start.AddMonths(months - 1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                "/Report/Date/today", DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

            // Each AWR section once per node, then one SQL list per node.
            Assert.Equal("01,01,02,02,03,03,04,04,05,05,06,06,07,07,08,08,0109,0209", Ids(report, "/Report/AWR/*"));
            // An index such as SnapInfo[2] counts same-named siblings, so it picks node 2's copy
            // of the section.
            AssertValues(report,
                "/Report/AWR/SnapInfo[2]/row/column3", "10-Dec-14 02:00:00|10-Dec-14 12:00:00",
                "/Report/AWR/InstanceEfficiency[1]/row[1]/column2", "99.91",
                "/Report/AWR/Top5Events[2]/row/column1", "DB CPU",
                // Node 2's headings stand one place later and are found by the scan.
                "/Report/AWR/SQLByGets[2]/row/column8", "sql4|sql1",
                "/Report/AWR/SQLList[1]/row/column1", "sql1|sql2|sql3",
                "/Report/AWR/SQLList[1]/row[1]/column2", "select a from t where a > 1",
                "/Report/AWR/SQLList[2]/row/column1", "sql4");

            // The running set, the set without pieces and the set that backup_info repeats are left out.
            AssertValues(report,
                "/Report/Backup/row/column1", "01-DEC-14 01:00|04-DEC-14 01:00",
                "/Report/Backup/row[2]/column9", "SBT_TAPE",
                "/Report/AccountsWithDBARole/row/column1", "SYSTEM",
                "/Report/CRS/Cluster/row[1]/column1/contentline", "rac1|rac1-vip",
                "/Report/CRS/CRS_STAT/row[1]/column1", "ora.orcl.db",
                "/Report/CRS/CRS_STAT/row[2]/column4", "ONLINE on rac2",
                "/Report/CRS/InstanceRole/row/column1", "orcl1|orcl2",
                "/Report/DiskUsage/DiskNode/row/column1", "/dev/sda1|/dev/sdb1",
                "/Report/DiskASM/row/column1", "DATA",
                "/Report/Assessment/CPU/result/row", "Low load|No action",
                "/Report/Assessment/CPU/comment/row", "CPU comment",
                "/Report/Assessment/Cluster/result/row", "Clusterware và các dịch vụ hoạt động ổn định");
            // The expected ids are the CRS_STAT rows and the disk sections. DiskASM follows the
            // per-node DiskUsage entries in the numbering.
            Assert.Equal("00061,00062", Ids(report, "/Report/CRS/CRS_STAT/row"));
            Assert.Equal("000801,000802", Ids(report, "/Report/DiskUsage/DiskNode"));
            Assert.Equal("000803", Ids(report, "/Report/DiskASM"));
        }

        [Fact]
        public void Standby11OneNode()
        {
            // A standby with one node and no clusterware. The nullpieces setting here exists only
            // to test the backup case noted further down.
            Steps steps = Steps.Start("standby11", "backup.nullpiecesallow=YES");
            XmlDocument report = Steps.Report(steps);

            AssertValues(report,
                "/Report/Database/name", "STBY",
                "/Report/Database/version", "11.2.0.3.0",
                "/Report/Database/filesystem", "OS File System",
                "/Report/AWR/SnapInfo/row/column2", "7|8",
                "/Report/AWR/Top5Events/row/column5", "20.0",
                // Titles at their own tables, and Executions found by the scan.
                "/Report/AWR/SQLByCPU/row/column1", "c1|c2",
                "/Report/AWR/SQLByCPU/row/column8", "select c1|select c2",
                // At most three records; a continuation row is joined into the last column.
                "/Report/AWR/SQLByElapsed/row/column1", "e1|e2|e3",
                "/Report/AWR/SQLByElapsed/row/column8", "select e1 from t2|select e2|select e3",
                "/Report/AWR/SQLByGets/row/column8", "select g1 from t2|select g2|select g3",
                "/Report/AWR/SQLByReads/row/column8", "select r1",
                "/Report/AWR/SQLByExecutions/row/column7", "select x1",
                // A set without pieces is kept when backup.nullpiecesallow is YES.
                "/Report/Backup/row/column1", "06-DEC-14 01:00",
                "/Report/Assessment/Cluster/result/row", "Không có Clusterware",
                "/Report/Assessment/Cluster/comment/row", "");
            // A single node has one section of each kind, so this id is expected without a second
            // copy.
            Assert.Equal("0104", Ids(report, "/Report/AWR/SQLByElapsed"));
            // A union of four paths, each expected to select nothing, so no node here has an SQL
            // list, cluster list, CRS status or ASM disk section.
            Assert.Empty(report.SelectNodes("//SQLList | /Report/CRS/Cluster | //CRS_STAT | //DiskASM").Cast<XmlNode>());
        }

        [Fact]
        public void Release10OneNode()
        {
            Steps steps = Steps.Start("primary10");
            XmlDocument report = Steps.Report(steps);

            // The run is expected to leave no such list item in the copied AWR file. The
            // comparison ignores case.
            Assert.DoesNotContain("<li class='awr'>", File.ReadAllText(Path.Combine(steps.Root, "awr1.html")), StringComparison.OrdinalIgnoreCase);
            // Unlike the release 11 run, the ids start at 02 and the SQL list takes 0110.
            Assert.Equal("02,03,04,05,06,07,08,09,0110", Ids(report, "/Report/AWR/*"));
            // The SQL headings stand one place earlier and are found by the scan.
            AssertValues(report,
                "/Report/Database/version", "10.2.0.4.0",
                "/Report/AWR/SnapInfo/row/column3", "09-Dec-14 10:00:00|09-Dec-14 11:00:00",
                "/Report/AWR/SQLByGets/row/column7", "a2|a3",
                "/Report/AWR/SQLList/row/column1", "a1|a2|a3",
                "/Report/AWR/SQLList/row[1]/column2", "select \"A\" from dual");
            // Release 10 data is expected to give no Backup element at all.
            Assert.Empty(report.SelectNodes("/Report/Backup").Cast<XmlNode>());
        }

        [Fact]
        public void SectionsNotFoundAreLeftOut()
        {
            Steps steps = Steps.Start("primary10");
            string awr = Path.Combine(steps.Root, "awr1.html");
            // Renaming these three headings in the copy is expected to drop sections 04, 06 and
            // 0110 from the full release 10 list, while SQLByGets is still found.
            File.WriteAllText(awr, File.ReadAllText(awr).Replace("<th>Event</th>", "<th>E</th>").Replace("CPU Time", "C").Replace("Complete List", "L"));
            XmlDocument report = Steps.Report(steps);

            Assert.Equal("02,03,05,07,08,09", Ids(report, "/Report/AWR/*"));
            AssertValues(report, "/Report/AWR/SQLByGets/row/column7", "a2|a3");
        }

        [Fact]
        public void AwrFilesFoundThroughThePrefix()
        {
            // The prefix carries a folder part, so the AWR file is looked up under the root as
            // awr/rpt_*. The file is moved there before the run.
            Steps steps = Steps.Start("primary10", "database.awr_prefix=awr\\rpt_");
            Directory.CreateDirectory(Path.Combine(steps.Root, "awr"));
            File.Move(Path.Combine(steps.Root, "awr1.html"), Path.Combine(steps.Root, "awr", "rpt_1_40_41.html"));
            XmlDocument report = Steps.Report(steps);

            // The database name still comes from db_info, and the first snapshot row is expected
            // to read 40, as in the new file name.
            AssertValues(report, "/Report/Database/name", "DB10", "/Report/AWR/SnapInfo/row[1]/column2", "40");
        }

        [Fact]
        public void MissingInputsStopWithAMessage()
        {
            Steps steps = Steps.Start("primary10");
            File.Delete(Path.Combine(steps.Root, "db_info.html"));
            // Each missing input stops writeXML with its own message, compared whole, the double
            // space included.
            Assert.False(steps.WriteXML(Path.Combine(steps.Root, "report.xml")));
            Assert.Equal("Error to load db_info file!", steps.Output.Trim());

            steps = Steps.Start("primary10");
            File.Delete(Path.Combine(steps.Root, "awr1.html"));
            Assert.False(steps.WriteXML(Path.Combine(steps.Root, "report.xml")));
            Assert.Equal("Error to load  AWR file!", steps.Output.Trim());
        }

        [Fact]
        public void MonthsBetweenCountsWholeMonthsWithTheEndDayIncluded()
        {
            DateTime start = new DateTime(2014, 1, 15);
            // From the 15th to the 14th two months on counts 2, because the end day is included.
            // The 13th falls one day short and counts 1.
            Assert.Equal(2, XMLFileHandling.GetMonthsBetween(start, new DateTime(2014, 3, 14)));
            Assert.Equal(1, XMLFileHandling.GetMonthsBetween(start, new DateTime(2014, 3, 13)));
            // Any later day in the same end month still counts 2.
            Assert.Equal(2, XMLFileHandling.GetMonthsBetween(start, new DateTime(2014, 3, 31)));
            // The dates are passed in reverse order and still give 1, so the order of the
            // arguments does not change the count.
            Assert.Equal(1, XMLFileHandling.GetMonthsBetween(new DateTime(2014, 3, 13), start));
            Assert.Equal(0, XMLFileHandling.GetMonthsBetween(start, start));
        }
    }
}
