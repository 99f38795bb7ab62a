/*
 * Runs the host under mono in a new temporary folder per test and checks its printed output, exit
 * code and the proxy DLL left in that folder. NewHostFolder sets up the folder and RunHost starts
 * the process and captures what it prints; the one-argument overload also requires a zero exit
 * code. The tests check that each of the four host calls reaches the proxy, that the proxy is
 * rebuilt only when the template's write time is strictly later than the DLL's, and how a broken
 * template shows up.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    public class QuerungsbordTests
    {
        /// <summary>
        /// Each call is expected to print this text right after its class-qualified name, and the
        /// tests match it only as a literal substring.
        /// </summary>
        const string Substituted = " 74198a9f1dad4ad3bc28d3df7c9e18df 13.0.1361.0";

        // The static constructor runs once a process and reads the template from beside the entry
        // executable, so each test lays the host, template and subassembly in a folder of its own.
        static string NewHostFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string file in new string[] { "Host.exe", "ProxyDllTemplate.tpl", "Querungsbord_V2021.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
            return folder;
        }

        /// <summary>
        /// Returns standard output followed by standard error as one string, and hands back the
        /// exit code unchecked so tests that expect a failure can assert on it.
        /// </summary>
        static string RunHost(string folder, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "Host.exe Querungsbord_V2021.dll");
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process host = Process.Start(info))
            {
                string printed = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
                host.WaitForExit();
                exitCode = host.ExitCode;
                return printed;
            }
        }

        /// <summary>
        /// Used for runs that must succeed; the printed text becomes the assertion message, so a
        /// failing run shows what the host wrote.
        /// </summary>
        static string RunHost(string folder)
        {
            int exitCode;
            string printed = RunHost(folder, out exitCode);
            Assert.True(exitCode == 0, printed);
            return printed;
        }

        [Theory]
        [InlineData("GetLogicalNames")]
        [InlineData("GetInputParameters")]
        [InlineData("GetOutputParameters")]
        [InlineData("Draw")]
        public void CallReachesTheProxy(string call)
        {
            Assert.Contains("Querungsbord_V2021." + call + Substituted, RunHost(NewHostFolder()));
        }

        [Fact]
        public void ProxyIsRebuiltOnlyFromAStrictlyNewerTemplate()
        {
            string folder = NewHostFolder();
            string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            string dll = Path.Combine(folder, "74198a9f1dad4ad3bc28d3df7c9e18df_Proxy.dll");
            // The first run compiles the proxy DLL into the folder.
            RunHost(folder);
            Assert.True(File.Exists(dll));
            // Replacing the placeholder changes what the proxy prints, so later output shows which
            // template build is loaded.
            File.WriteAllText(template, File.ReadAllText(template).Replace("%Version_Proxy%", "edited"));
            DateTime built = new DateTime(2021, 1, 1);
            // With equal write times the template is not strictly newer, so the next run must keep
            // the old proxy and still print Substituted.
            File.SetLastWriteTime(dll, built);
            File.SetLastWriteTime(template, built);
            Assert.Contains(Substituted, RunHost(folder));
            // One minute later counts as newer, forcing a rebuild from the edited text.
            File.SetLastWriteTime(template, built.AddMinutes(1));
            Assert.Contains("74198a9f1dad4ad3bc28d3df7c9e18df edited", RunHost(folder));
            // With the template gone, the run must reuse the existing DLL.
            File.Delete(template);
            Assert.Contains("Querungsbord_V2021.Draw 74198a9f1dad4ad3bc28d3df7c9e18df edited", RunHost(folder));
        }

        [Fact]
        public void TemplateThatFailsToCompileLeavesNoProxy()
        {
            string folder = NewHostFolder();
            string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            string dll = Path.Combine(folder, "74198a9f1dad4ad3bc28d3df7c9e18df_Proxy.dll");
            RunHost(folder);
            File.WriteAllText(template, "not C#");
            // Dating the template after the DLL forces a rebuild attempt.
            File.SetLastWriteTime(template, File.GetLastWriteTime(dll).AddMinutes(1));
            int exitCode;
            string printed = RunHost(folder, out exitCode);
            Assert.NotEqual(0, exitCode);
            Assert.Contains("Failed to compile assembly from source!", printed);
            Assert.Contains("error CS", printed);
            // The failed build must leave no DLL behind.
            Assert.False(File.Exists(dll));
        }

        [Fact]
        public void ProxyWithoutTheClassFailsWithTheCause()
        {
            string folder = NewHostFolder();
            string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            // The edited proxy still compiles, but the run must fail and print TypeLoadException.
            File.WriteAllText(template, File.ReadAllText(template).Replace("CivilRuntime", "Elsewhere"));
            int exitCode;
            string printed = RunHost(folder, out exitCode);
            Assert.NotEqual(0, exitCode);
            Assert.Contains("TypeLoadException", printed);
        }
    }
}
