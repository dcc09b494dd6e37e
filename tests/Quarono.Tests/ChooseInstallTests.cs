/*
 * Tests ChooseInstall.exe from the outside. Each test writes fake Outlook registry values and fake
 * setup.exe scripts under a fresh temporary root. It then runs the program and checks what it
 * prints. Outlook writes the registry keys, Setup writes one installer per architecture, and Run
 * starts the program and returns its whole output. Dispose removes the root with everything the
 * test or the program left there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Quarono.Tests {
    // Runs ChooseInstall.exe under Mono with its own registry (MONO_REGISTRY_PATH), home and working folder.
    public class ChooseInstallTests : IDisposable {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own random folder and
        /// sees no registry values or files from another test.
        /// </summary>
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(root, true);

        // Mono keeps a registry key as a folder with its values in values.xml.
        void Outlook(string ver, string bitness) {
            // For example, ver 16.0 with x86 writes Path C:\Office to
            // reg/LocalMachine/software/microsoft/office/16.0/outlook/installroot/values.xml, and
            // Bitness x86 to .../16.0/outlook/values.xml.
            foreach (var (key, name, value) in new[] { ("outlook/installroot", "Path", @"C:\Office"), ("outlook", "Bitness", bitness) }) {
                var dir = Directory.CreateDirectory(Path.Combine(root, "reg/LocalMachine/software/microsoft/office", ver, key)).FullName;
                File.WriteAllText(Path.Combine(dir, "values.xml"), $"<values><value name=\"{name}\" type=\"string\">{value}</value></values>");
            }
        }

        void Setup(string arch) {
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "w", arch)).FullName, "setup.exe");
            // The installer is a shell script that prints "ran" and its architecture, so the
            // output shows which installer was started. chmod makes it executable.
            File.WriteAllText(file, "#!/bin/sh\necho ran " + arch + "\n");
            Process.Start("chmod", "+x " + file).WaitForExit();
        }

        // Standard input is closed at once, so "Press any button" reads end; the output is read to its end,
        // which includes what a started setup.exe prints.
        string Run(string args = "") {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChooseInstall.exe");
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {args}") {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                WorkingDirectory = Directory.CreateDirectory(Path.Combine(root, "w")).FullName
            };
            // MONO_IOMAP=all lets the program's Windows-style paths, with backslashes and any
            // letter case, resolve to these folders on Linux.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "reg");
            // Both HOME and XDG_CONFIG_HOME point at root, so the settings folder that -r removes
            // is looked for under root, as RemovesTheSettingsFolder expects.
            psi.EnvironmentVariables["HOME"] = psi.EnvironmentVariables["XDG_CONFIG_HOME"] = root;
            using (var p = Process.Start(psi)) {
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Theory]
        [InlineData("x64")]
        [InlineData("x86")]
        public void StartsTheInstallerOfOutlooksBitness(string bitness) {
            Outlook("16.0", bitness);
            // Both installers exist, so the expected "ran" line shows that the choice follows the
            // Bitness value in the registry, not which file is present.
            Setup("x64");
            Setup("x86");
            Assert.Contains("ran " + bitness + "\n", Run());
        }

        [Theory]
        [InlineData("9.0")]
        [InlineData("12.0")]
        public void RefusesOutlook2007AndOlder(string ver) {
            Outlook(ver, "x64");
            Setup("x64");
            Assert.Contains("Outlook 2007:No Suport!", Run());
        }

        [Fact]
        public void NeedsOutlookAndTheInstaller() {
            Assert.Contains("Please install outlook first", Run());
            Outlook("16.0", "x86");
            // Once an x86 Outlook is registered but no setup.exe has been written, the program
            // reports the missing installer instead of asking for Outlook.
            Assert.Contains("Cannot get x86 installer!", Run());
        }

        [Fact]
        public void RemovesTheSettingsFolder() {
            Directory.CreateDirectory(Path.Combine(root, "OutlookSync/sub"));
            Run("-r");
            Assert.False(Directory.Exists(Path.Combine(root, "OutlookSync")));
        }
    }
}
