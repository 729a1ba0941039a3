/*
 * Runs the whole pipeline on a copied data folder and checks the Word document it produces.
 * Generate chains a Steps run, Steps.Report (which leaves report.xml behind) and generateReport on
 * that file, and BodyOf reads the result back. The tests check table and paragraph text, which
 * template each kind of database takes, and what the settings file holds afterwards.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace XSLTWordDocument.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Runs the steps behind the checks on a data folder: the report XML, then generateReport
        /// on it, which deletes it.
        /// </summary>
        static Steps Generate(string data, params string[] settingLines)
        {
            Steps steps = Steps.Start(data, settingLines);
            Steps.Report(steps);
            steps.GenerateReport(Path.Combine(steps.Root, "report.xml"));
            return steps;
        }

        static Body BodyOf(string document)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Open(document, false))
            {
                // A deep copy is needed because the package closes at the end of the using block,
                // and the body is read after that.
                return (Body)package.MainDocumentPart.Document.Body.CloneNode(true);
            }
        }

        [Fact]
        public void Primary11ReportHoldsTheValuesInTables()
        {
            Steps steps = Generate("primary11", "database.nodes=2");

            Body body = BodyOf(Path.Combine(steps.Root, "output.docx"));
            string[] cells = body.Descendants<TableCell>().Select(cell => cell.InnerText).ToArray();
            // Elements takes only the body's direct paragraphs, so this line is expected outside
            // any table.
            Assert.Contains("name: ORCL", body.Elements<Paragraph>().Select(line => line.InnerText));
            Assert.Contains("select a from t where a > 1", cells);
            Assert.Contains("04-DEC-14 01:00", cells);
            Assert.False(File.Exists(Path.Combine(steps.Root, "report.xml")));
            // Start writes neither of these keys, so finding them shows that the run set them and
            // saved the file.
            string[] settings = File.ReadAllLines(Path.Combine(steps.Root, "report.properties"));
            Assert.Contains("database.version=11.2.0.4.0", settings);
            Assert.Contains("database.standby=no", settings);
        }

        [Fact]
        public void StandbyAndRelease10PickTheirOwnTemplates()
        {
            // The standby data is expected to succeed with the release 10 template unusable, so it
            // does not need that template.
            Steps steps = Generate("standby11", "doc_10gtemplate=missing.tpl");
            Assert.Contains("select e2", BodyOf(Path.Combine(steps.Root, "output.docx")).InnerText);

            steps = Generate("primary10", "doc_11gtemplate=missing.tpl", "output=db10.docx");
            Assert.Contains("select 2 from dual", BodyOf(Path.Combine(steps.Root, "db10.docx")).InnerText);

            // With its own template missing, release 10 data is expected to stop with this message
            // and to write no document.
            steps = Generate("primary10", "doc_10gtemplate=missing.tpl");
            Assert.EndsWith("Error to load  template files!", steps.Output.Trim());
            Assert.False(File.Exists(Path.Combine(steps.Root, "output.docx")));
        }
    }
}
