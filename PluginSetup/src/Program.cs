using System;
using System.Collections.Generic;
using System.Linq;
using Eldalor.Core.Plugins;

namespace PluginSetup
{
    /// <summary>
    /// Installs or removes the plug-in on this machine's host
    /// applications.
    ///
    /// Hosts that are not installed on this machine are reported as such
    /// by <see cref="PluginInstaller"/> and do not count as failures.
    ///
    /// The exit code is 0 when every installed host succeeded, 1 when
    /// any of them failed or an error occurred, and 2 on wrong usage.
    /// The optional results file carries the per-host detail.
    /// </summary>
    internal static class Program
    {
        private const string Install = "--install";
        private const string Uninstall = "--uninstall";
        private const string Results = "--results";

        private static int Main(string[] args)
        {
            bool install = args.Contains(Install, StringComparer.OrdinalIgnoreCase);
            bool remove = args.Contains(Uninstall, StringComparer.OrdinalIgnoreCase);

            // Both flags or neither gives exit code 2, before any host is touched.
            if (install == remove)
            {
                Console.Error.WriteLine(
                    "usage: PluginSetup.exe (--install | --uninstall) [--results <path>]");
                return 2;
            }

            IList<PluginActionResult> results;
            try
            {
                results = install ? PluginInstaller.InstallAll() : PluginInstaller.UninstallAll();

                foreach (PluginActionResult result in results)
                {
                    if (!result.Applicable)
                    {
                        Console.WriteLine(result.DisplayName + ": not installed on this machine");
                        continue;
                    }
                    if (result.Succeeded)
                    {
                        Console.WriteLine(result.DisplayName + ": "
                            + (install ? "installed to " : "removed from ")
                            + result.Destination);
                    }
                    else
                    {
                        Console.Error.WriteLine(result.DisplayName + ": FAILED, " + result.Error);
                    }
                }

                // The path is the argument right after the first "--results". When "--results" is
                // absent or comes last, this is null and no file is written.
                string resultsPath = args.SkipWhile(a => !string.Equals(a, Results, StringComparison.OrdinalIgnoreCase))
                                         .Skip(1)
                                         .FirstOrDefault();
                if (!string.IsNullOrEmpty(resultsPath))
                {
                    // The file is written before the exit code is chosen, so it is also produced
                    // when hosts failed.
                    PluginInstaller.WriteResults(resultsPath, results);
                }

                // Hosts that are not installed here never count as failed. The message below
                // divides by all hosts, including those.
                int failed = results.Count(r => r.Applicable && !r.Succeeded);
                if (failed > 0)
                {
                    Console.Error.WriteLine(failed + " of " + results.Count + " failed");
                    return 1;
                }

                Console.WriteLine(
                    "done: " + results.Count(r => r.Applicable) + " of " + results.Count
                    + " host applications are installed here");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("plug-in setup failed: " + e);
                return 1;
            }
        }
    }
}
