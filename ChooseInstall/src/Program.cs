/*
 * A console launcher that, when given no arguments, looks up an installed Outlook in the registry
 * and starts the matching 32- or 64-bit setup.exe from a subfolder of the current directory. When
 * any argument contains "-r", it deletes a settings folder and a startup shortcut instead.
 * runInstaller must call checkIsOutlookInstalled before the version check, because that call fills
 * the shared installVersion field. getOfficeVersions supplies the version subkeys that both the
 * install check and IsOutlook64Bit probe. Most failures are caught, printed, and followed by a
 * wait for Enter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace ChooseInstall {
    class Program {

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE that callers extend with a version key, for
        /// example "SOFTWARE\Microsoft\Office\16.0\Outlook".
        /// </summary>
        static string OfficeRoot = @"SOFTWARE\Microsoft\Office";
        /// <summary>
        /// Chooses the registry view getOfficeVersions reads: x86 maps to Registry32 and is the
        /// default, and x64 maps to Registry64.
        /// </summary>
        enum ARCH {
            x86, x64
        }

        /// <summary>
        /// Set by checkIsOutlookInstalled to the first version key with an Outlook install, for
        /// example "16.0", and left empty until then.
        /// </summary>
        static string installVersion = "";
        /// <summary>
        /// Only used for the console message; a version not listed here looks up to a null Value,
        /// which prints as nothing.
        /// </summary>
        static Dictionary<string, string> versionNames = new Dictionary<string, string>() {
            { "7.0", "Office 97" },
            {"8.0","Office 98" },
            {"9.0","Office 2000" },
            {"10.0","Office XP" },
            {"11.0","Office 2003" },
            {"12.0","Office 2007" },
            {"14.0","Office 2010" },
            {"15.0","Office 2013" },
            {"16.0","Office 2016" }
        };
        /// <summary>
        /// With no arguments it runs the installer; with arguments it only acts when one contains
        /// "-r", and any other arguments end the program silently.
        /// </summary>
        static void Main(string[] args) {
            if (args.Length == 0) {
                runInstaller();
            }
            else {
                try {
                    // This is a substring test, so "-remove" or "--r" also trigger the cleanup.
                    if (args.Where(x => x.Contains("-r")).Count() != 0) {
                        cleanConf();
                    }
                } catch (Exception ex) {
                    // Exceptions from deleting the folder or shortcut arrive here, because
                    // cleanConf does not catch them itself.
                    Console.WriteLine("Cannot remove conf files ({0})", ex.Message);
                    Console.ReadLine();
                }
            }
        }

        private static void runInstaller() {
            var rootdir = Directory.GetCurrentDirectory();
            var install2007 = rootdir + "\\" + "2007" + "\\setup.exe";
            var install_x64 = rootdir + "\\" + "x64" + "\\setup.exe";
            var install_x86 = rootdir + "\\" + "x86" + "\\setup.exe";
            
            if (!checkIsOutlookInstalled()) {
                Console.Write("Please install outlook first\n");
                Console.Write("Press any button to close...\n");
                Console.ReadLine();
                return;
            }
            // Parsing with the invariant culture reads the dot as a decimal point on any locale:
            // "14.0" gives 14 and continues, while "12.0" gives 12 and stops.
            if (Convert.ToDouble(installVersion, CultureInfo.InvariantCulture) <= 12) {
                Console.Write("Outlook 2007:No Suport!\n");
                Console.Write("Press any button to close...\n");
                Console.ReadLine();
                return;
            }
            // The bitness check is separate from installVersion, so the chosen folder depends only
            // on whether any version reports x64.
            if (IsOutlook64Bit()) {
                if (!File.Exists(install_x64)) {
                    Console.Write("Cannot get x64 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                    return;
                }
                // Write adds no newline, so the "Start:" line that follows prints on the same
                // console line.
                Console.Write("Get 64 bit outlook in {0}", versionNames.Where(x => x.Key == installVersion).FirstOrDefault().Value);
                try {
                    Console.Write("Start:{0}\n", install_x64);
                    // The setup process is started without waiting, and the program then returns
                    // and exits.
                    Process.Start(install_x64);
                } catch (Exception ex) {
                    Console.Write("Cannot start the installer ({0})\n", ex.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            } else {
                if (!File.Exists(install_x86)) {
                    Console.Write("Cannot get x86 installer!\n");
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                    return;
                }
                Console.Write("Get 32 bit outlook in {0}", versionNames.Where(x => x.Key == installVersion).FirstOrDefault().Value);
                try {
                    Console.Write("Start:{0}\n", install_x86);
                    Process.Start(install_x86);
                } catch (Exception ex) {
                    Console.Write("Cannot start the installer ({0})\n", ex.Message);
                    Console.Write("Press any button to close...\n");
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// Recursively deletes the OutlookSync folder under the roaming AppData folder, then the
        /// startup-folder shortcut; each is skipped if absent.
        /// </summary>
        private static void cleanConf() {
            var settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\OutlookSync";
            if (Directory.Exists(settingsFolder)) {
                Directory.Delete(settingsFolder,true);
            }
            var startupShortcut = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\OutlookCalendarSync.lnk";
            if (File.Exists(startupShortcut)) {
                File.Delete( startupShortcut );
            }
        }

        /// <summary>
        /// Returns true for the first version, in subkey order, whose Outlook\InstallRoot key has a
        /// value named "Path", recording that version. The 32-bit view is searched first and the
        /// 64-bit view second.
        /// </summary>
        private static bool checkIsOutlookInstalled() {
            foreach (var ver in getOfficeVersions()) {
                var regKeyRoot = OfficeRoot + "\\" + ver + "\\Outlook\\InstallRoot";
                try {
                    RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);

                    // For a version without this key, OpenSubKey yields null and reading
                    // ValueCount throws; the empty catch swallows it and moves on to the next
                    // version.
                    using (RegistryKey key = localMachine.OpenSubKey(regKeyRoot)) {
                        for (int i = 0; i < key.ValueCount; i++) {
                            if (("Path" == key.GetValueNames()[i])) {
                                installVersion = ver;
                                return true;
                            }
                        }
                    }
                } catch (Exception) {
                }
            }
            // A 32-bit system has only one registry view, so the second pass is skipped.
            if (!Environment.Is64BitOperatingSystem) return false;
            foreach (var ver in getOfficeVersions(ARCH.x64)) {
                var regKeyRoot = OfficeRoot + "\\" + ver + "\\Outlook\\InstallRoot";
                try {
                    RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                    using (RegistryKey key = localMachine.OpenSubKey(regKeyRoot)) {
                        for (int i = 0; i < key.ValueCount; i++) {
                            if (("Path" == key.GetValueNames()[i])) {
                                installVersion = ver;
                                return true;
                            }
                        }
                    }
                } catch (Exception) {
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true if any version key from either view has Bitness "x64". The loop does not
        /// stop early, so a later non-x64 version cannot clear an earlier true.
        /// </summary>
        static bool IsOutlook64Bit() {
            Console.Write("detecting outlook arch...\n");
            if (!Environment.Is64BitOperatingSystem) return false; 

            Console.Write("enum Outlook registry...\n");
            // A 64-bit Outlook may be registered in the 64-bit view alone.
            var officeVersion = getOfficeVersions().Union(getOfficeVersions(ARCH.x64));
            bool bitness_ok = false; 
            foreach (var ver in officeVersion) {
                //method1 
                var bitness_reg_value = "";
                var full_path = "HKEY_LOCAL_MACHINE\\" + OfficeRoot + "\\" + ver + "\\Outlook";
                bool bitness_reg_key_exist = false;
                Console.Write("> method1: checking " + full_path + "...\n");
                try {
                    // Registry.GetValue yields null when the key or value is missing, and
                    // Convert.ToString turns that into "", which sends the version on to method2.
                    bitness_reg_value = Convert.ToString(Registry.GetValue(full_path, "Bitness", null));
                    Console.Write("> method1: [" + bitness_reg_value + "]\n");
                    if (bitness_reg_value == "") {
                        Console.Write("> method1: got empty data.\n");
                    }
                    else {
                        bitness_reg_key_exist = true;
                        if (bitness_reg_value == "x64") {
                            Console.Write("> method1: Bitness is x64.\n");
                            bitness_ok = true;
                        }
                        else {
                            Console.Write("> method1: Bitness is not x64.\n");
                        }
                    }
                } catch (Exception ex) {
                    Console.WriteLine("> method1: get error: ({0})", ex.Message);
                }
                // method2 
                if (!bitness_reg_key_exist) {
                    var access_path = OfficeRoot + "\\" + ver + "\\Outlook";

                    Console.Write("> method2: checking " + access_path + "...\n");
                    try {
                        RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                        using (RegistryKey key = localMachine.OpenSubKey(access_path)) {
                            // If the key or the Bitness value is absent, this line throws, and the
                            // catch below logs it and continues with the next version.
                            bitness_reg_value = key.GetValue("Bitness").ToString();
                            Console.Write("> method2: [" + bitness_reg_value + "]\n");
                            if (bitness_reg_value == "") {
                                Console.Write("> method2: got empty data.\n");

                            }
                            else {
                                if (bitness_reg_value == "x64") {
                                    Console.Write("> method2: Bitness is x64.\n");
                                    bitness_ok = true;
                                }
                                else {
                                    Console.Write("> method2: Bitness is not x64.\n");
                                }
                            }
                        }
                    } catch (Exception ex) {
                        Console.WriteLine("> method2 get error: ({0})", ex.Message);
                    }
                }
            }
            Console.WriteLine("isx64: "+bitness_ok+"\n");
            return bitness_ok;
        }

        /// <summary>
        /// Returns the version-like subkey names of the Office key in the chosen view; if the key
        /// cannot be opened or read, the catch returns an empty list.
        /// </summary>
        static List<string> getOfficeVersions(ARCH arch = ARCH.x86) {
            var versions = new List<string>();
            try {
                RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, (arch == ARCH.x64) ? RegistryView.Registry64 : RegistryView.Registry32);
                using (RegistryKey key = localMachine.OpenSubKey(OfficeRoot)) {
                    for (int i = 0; i < key.SubKeyCount; i++) {
                        // Version keys such as "9.0" or "16.0" match; names such as "Common" do not.
                        Regex regex = new Regex(@"^(\d+\.\d$)");
                        Match match = regex.Match(key.GetSubKeyNames()[i]);
                        if (match.Success) {
                            // Group 1 spans the whole name, so the stored string equals the subkey
                            // name itself.
                            versions.Add(match.Groups[1].ToString());
                        }
                    }
                }
            } catch {
                return new List<string>();
            }
            return versions;
        }
    }
}
