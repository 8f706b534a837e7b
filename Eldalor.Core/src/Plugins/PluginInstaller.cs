namespace Eldalor.Core.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization.Json;
    using System.Security.Principal;
    using log4net;
    using Microsoft.Win32;

    /// <summary>
    /// Installs and removes the plug-ins listed in the manifest the installer stages beside the
    /// application.
    ///
    /// The list of hosts lives in data rather than in code.
    /// </summary>
    public static class PluginInstaller
    {
        /// <summary>
        /// The manifest is looked up in the application's base directory, beside the executable,
        /// not in the working directory.
        /// </summary>
        private const string ManifestFileName = "PluginHosts.json";

        /// <summary>The directory the installer stages each plug-in's files under, one per host.</summary>
        private const string StagingDirectoryName = "Plugins";

        /// <summary>Presented by a process re-launched elevated to install plug-ins.</summary>
        public const string InstallSwitch = "--install-plugins";

        /// <summary>Presented by a process re-launched elevated to remove plug-ins.</summary>
        public const string UninstallSwitch = "--uninstall-plugins";

        /// <summary>
        /// Where a process re-launched elevated writes its results for the one the operator
        /// started to read and report.
        /// </summary>
        public const string ResultsSwitch = "--plugin-results";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Whether this process runs in the administrators role.</summary>
        public static bool IsElevated
        {
            get
            {
                // The identity holds a Windows token handle, so it is disposed once the role is
                // checked.
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        private static string BaseDirectory
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// Read the manifest beside the application, one host for each plug-in this build of
        /// FontAgent knows how to install.
        /// </summary>
        public static IList<PluginHost> Load()
        {
            string path = Path.Combine(BaseDirectory, ManifestFileName);
            if (!File.Exists(path))
            {
                Logger.WarnFormat("No {0} beside the application, so no plug-ins are available to install.", ManifestFileName);
                return new List<PluginHost>();
            }

            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    // The manifest is a JSON array of hosts. A literal null array reads back as
                    // null and is treated as empty.
                    PluginHost[] hosts = (PluginHost[])new DataContractJsonSerializer(typeof(PluginHost[])).ReadObject(stream);
                    return hosts == null ? new List<PluginHost>() : hosts.ToList();
                }
            }
            catch (Exception ex)
            {
                // A malformed manifest is logged and treated as listing no hosts, so callers never
                // see the exception.
                Logger.Error("Could not read " + path, ex);
                return new List<PluginHost>();
            }
        }

        /// <summary>
        /// Where the host is installed, or null when it is not installed on this machine at all.
        ///
        /// The recorded location is used first, and where it no longer holds a plugins folder the
        /// conventional location under the program files folder is tried before giving up. The
        /// recorded location is read from whichever uninstall key holds it.
        /// </summary>
        public static string ResolveApplicationDirectory(PluginHost host)
        {
            if (host == null) throw new ArgumentNullException("host");

            // The application directory name doubles as the display name matched against uninstall
            // entries.
            string recorded = ReadInstallLocation(host.ApplicationDirectory);
            if (!string.IsNullOrEmpty(recorded))
            {
                if (HasPluginDirectory(recorded, host)) return recorded;

                // An installer that names the plugins folder rather than the application folder.
                string nested = Path.Combine(recorded, host.ApplicationDirectory);
                if (HasPluginDirectory(nested, host)) return nested;
            }

            // A 32-bit process resolves ProgramFiles to the x86 folder. ProgramW6432 names the
            // 64-bit one and is absent on 32-bit Windows, hence the fallback.
            string programFiles = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrEmpty(programFiles)) programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string conventional = Path.Combine(Path.Combine(programFiles, "Adobe"), host.ApplicationDirectory);

            return HasPluginDirectory(conventional, host) ? conventional : null;
        }

        private static bool HasPluginDirectory(string applicationDirectory, PluginHost host)
        {
            if (string.IsNullOrEmpty(applicationDirectory)) return false;
            return Directory.Exists(Path.Combine(applicationDirectory, host.PluginDirectory));
        }

        private static string ReadInstallLocation(string displayName)
        {
            string[] subKeys = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            try
            {
                // The 64-bit view is opened explicitly so that both uninstall keys read as named,
                // whatever the bitness of this process.
                using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    foreach (string subKey in subKeys)
                    {
                        using (RegistryKey uninstall = machine.OpenSubKey(subKey))
                        {
                            if (uninstall == null) continue;
                            foreach (string entry in uninstall.GetSubKeyNames())
                            {
                                using (RegistryKey product = uninstall.OpenSubKey(entry))
                                {
                                    if (product == null) continue;
                                    if (!string.Equals(product.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase)) continue;
                                    // The first entry whose display name matches decides, even
                                    // when it has no InstallLocation; a null result then falls
                                    // back to the conventional folder. Some installers record the
                                    // location in quotes.
                                    return (product.GetValue("InstallLocation") as string)?.Trim('"');
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not search the uninstall registry for " + displayName, ex);
            }

            return null;
        }

        /// <summary>
        /// Run the installation with elevation. A process that already holds the administrators
        /// token works directly, and one that does not is re-launched elevated and its outcome
        /// read back.
        /// </summary>
        public static IList<PluginActionResult> RunElevated(bool installing)
        {
            if (IsElevated)
            {
                return installing ? InstallAll() : UninstallAll();
            }

            // The elevated process returns what happened through a file it can write and this
            // process can then delete.
            string results = Path.Combine(Path.GetTempPath(), "fontagent-plugins-" + Guid.NewGuid().ToString("N") + ".json");
            // The results path is quoted because the temporary folder may contain spaces.
            string arguments = (installing ? InstallSwitch : UninstallSwitch) + " " + ResultsSwitch + " \"" + results + "\"";

            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(Path.Combine(BaseDirectory, "FontAgent.exe"), arguments)
            {
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = BaseDirectory
            };

            try
            {
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
                {
                    if (process == null) return null;
                    // Waiting for exit ensures the results file is complete before it is read.
                    process.WaitForExit();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // 1223, the credential prompt being cancelled. The operator chose not to install
                // the plug-ins, which is an answer rather than a failure.
                if (ex.NativeErrorCode == 1223)
                {
                    Logger.Info("Elevation for plug-in installation was declined.");
                    return null;
                }
                throw;
            }

            try
            {
                // If the elevated process wrote nothing, this yields an empty list rather than
                // null.
                return ReadResults(results);
            }
            finally
            {
                try
                {
                    // Cleanup runs even when reading fails, so no results file is left in the
                    // temporary folder.
                    if (File.Exists(results)) File.Delete(results);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Could not remove the temporary results file " + results, ex);
                }
            }
        }

        /// <summary>Install every plug-in this build ships.</summary>
        public static IList<PluginActionResult> InstallAll()
        {
            // ToList runs every install at once, in manifest order. Act catches per host, so one
            // failure does not stop the rest.
            return Load().Select(Install).ToList();
        }

        /// <summary>Remove every plug-in the manifest lists.</summary>
        public static IList<PluginActionResult> UninstallAll()
        {
            return Load().Select(Uninstall).ToList();
        }

        public static PluginActionResult Install(PluginHost host)
        {
            return Act(host, true);
        }

        public static PluginActionResult Uninstall(PluginHost host)
        {
            return Act(host, false);
        }

        private static PluginActionResult Act(PluginHost host, bool installing)
        {
            // A null host throws here, before any file is touched.
            PluginActionResult result = new PluginActionResult { DisplayName = host.DisplayName };

            string applicationDirectory = ResolveApplicationDirectory(host);
            if (applicationDirectory == null)
            {
                // Not installed on this machine. That is not a failure of the installation.
                result.Applicable = false;
                // Absent hosts count as succeeded; Describe reports them apart from both successes
                // and failures.
                result.Succeeded = true;
                return result;
            }

            result.Applicable = true;

            string hostPluginDirectory = Path.Combine(applicationDirectory, host.PluginDirectory);
            string destination = string.IsNullOrEmpty(host.Container)
                ? hostPluginDirectory
                : Path.Combine(hostPluginDirectory, host.Container);
            result.Destination = destination;

            try
            {
                // Manifest paths use forward slashes. For example, "Host/Win" becomes
                // Plugins\Host\Win under the base directory.
                string staged = Path.Combine(Path.Combine(BaseDirectory, StagingDirectoryName), host.StagedPath.Replace('/', Path.DirectorySeparatorChar));

                if (!string.IsNullOrEmpty(host.Container))
                {
                    // This runs for uninstalls as well, so a loose copy left by an older layout is
                    // cleared either way.
                    RemovePreviousLooseInstall(host, hostPluginDirectory);
                }

                // Only an install creates the destination. An uninstall whose destination is
                // missing simply finds nothing to delete.
                if (installing && !Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                foreach (string file in host.Files)
                {
                    string source = Path.Combine(staged, file);
                    string target = Path.Combine(destination, file);

                    if (installing)
                    {
                        if (Directory.Exists(source))
                        {
                            FileSystemUtilities.DirectoryCopy(source, target, true);
                        }
                        else if (File.Exists(source))
                        {
                            // Overwriting lets a reinstall replace files already in place.
                            File.Copy(source, target, true);
                        }
                        else
                        {
                            // This stops the host at the first missing item, and items copied
                            // before it stay in place.
                            throw new FileNotFoundException("The manifest lists " + file + " for " + host.DisplayName + " and this build did not stage it.", source);
                        }
                    }
                    else if (Directory.Exists(target))
                    {
                        // An item that is already gone is not an error during uninstall.
                        Directory.Delete(target, true);
                    }
                    else if (File.Exists(target))
                    {
                        File.Delete(target);
                    }
                }

                // An uninstall removes the container as well, so it leaves the plug-in folder
                // without an empty shell.
                if (!installing && !string.IsNullOrEmpty(host.Container) && Directory.Exists(destination))
                {
                    // The container is deleted recursively, so anything else inside it goes too.
                    Directory.Delete(destination, true);
                }

                result.Succeeded = true;
                Logger.InfoFormat("{0} {1} plug-in at {2}", installing ? "Installed" : "Removed", host.DisplayName, destination);
            }
            catch (Exception ex)
            {
                result.Succeeded = false;
                // This message is the text Describe shows to the operator.
                result.Error = ex.Message;
                Logger.Error("Could not " + (installing ? "install" : "remove") + " the " + host.DisplayName + " plug-in at " + destination, ex);
            }

            return result;
        }

        /// <summary>
        /// An installation dropped into the host's own plugins folder rather than a container is
        /// removed first, so that two copies of the plug-in are not loaded.
        /// </summary>
        private static void RemovePreviousLooseInstall(PluginHost host, string hostPluginDirectory)
        {
            foreach (string file in host.Files)
            {
                string loose = Path.Combine(hostPluginDirectory, file);
                try
                {
                    if (Directory.Exists(loose))
                    {
                        Directory.Delete(loose, true);
                    }
                    else if (File.Exists(loose))
                    {
                        File.Delete(loose);
                    }
                    else
                    {
                        // Nothing was found at the loose location, so the removal message is
                        // skipped.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // A file that could not be removed would leave the plug-in in two places. The
                    // caller reports it and the install stops.
                    throw new IOException("A copy of the " + host.DisplayName + " plug-in is still at " + loose + " and could not be removed. Close " + host.Product + " and try again; leaving it there would load two copies.", ex);
                }

                Logger.InfoFormat("Removed the {0} plug-in from its previous location {1}", host.DisplayName, loose);
            }
        }

        public static void WriteResults(string path, IList<PluginActionResult> results)
        {
            // File.Create truncates any existing file, so stale results are not mixed in.
            using (FileStream stream = File.Create(path))
            {
                new DataContractJsonSerializer(typeof(PluginActionResult[])).WriteObject(stream, results.ToArray());
            }
        }

        public static IList<PluginActionResult> ReadResults(string path)
        {
            // A missing file reads as no results, which Describe reports as shipping no plug-ins.
            if (!File.Exists(path)) return new List<PluginActionResult>();

            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    PluginActionResult[] results = (PluginActionResult[])new DataContractJsonSerializer(typeof(PluginActionResult[])).ReadObject(stream);
                    return results == null ? new List<PluginActionResult>() : results.ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not read the plug-in results at " + path, ex);
                return new List<PluginActionResult>();
            }
        }

        /// <summary>What the operator is told afterwards.</summary>
        public static string Describe(IList<PluginActionResult> results)
        {
            // Null and empty results produce the same message.
            if (results == null || results.Count == 0) return "This build of FontAgent ships no plug-ins.";

            System.Text.StringBuilder text = new System.Text.StringBuilder();

            // Each result falls into exactly one of the three groups. Absent hosts are listed last
            // on one line.
            List<PluginActionResult> done = results.Where(r => r.Applicable && r.Succeeded).ToList();
            List<PluginActionResult> failed = results.Where(r => r.Applicable && !r.Succeeded).ToList();
            List<PluginActionResult> absent = results.Where(r => !r.Applicable).ToList();

            foreach (PluginActionResult result in done)
            {
                text.AppendLine(result.DisplayName + ": done");
            }

            foreach (PluginActionResult result in failed)
            {
                text.AppendLine(result.DisplayName + ": failed, " + result.Error);
            }

            if (absent.Count > 0)
            {
                text.AppendLine();
                text.AppendLine("Not installed on this machine, so nothing to do: " + string.Join(", ", absent.Select(r => r.DisplayName).ToArray()));
            }

            // TrimEnd drops the newline left by the last AppendLine.
            return text.ToString().TrimEnd();
        }
    }
}
