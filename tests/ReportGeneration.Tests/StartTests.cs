/*
 * Starts the built program as its own Mono process on a fresh root, with a settings file and
 * XDG_CONFIG_HOME pointing into that root. The test expects the run to stop at the licence check
 * with the network message, to write no document, and to leave the settings file exactly as
 * written, so Save is never reached.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace XSLTWordDocument.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartStopsAtTheLicenceCheckWithoutNetworkTime()
        {
            string root = Steps.NewRoot();
            string settingsFile = Path.Combine(root, "mydb.properties");
            File.WriteAllText(settingsFile, "root_path=" + root + "\ndatabase.nodes=1\n");
            // Both paths are quoted, so a space in the temp or build folder stays within one
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportGeneration.exe") + "\" \"" + settingsFile + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");

            using (Process program = Process.Start(start))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Equal("No or limited Internet connection!", output.Trim());
            }
            Assert.False(File.Exists(Path.Combine(root, "output.docx")));
            // The settings file must match byte for byte, with the same key order and line endings
            // as when it was written.
            Assert.Equal("root_path=" + root + "\ndatabase.nodes=1\n", File.ReadAllText(settingsFile));
        }
    }
}
