/*
 * Reads a Start layout XML file named by the first argument and pins its tiles to the Start menu
 * by generating and running PowerShell scripts. Main sorts tiles into app IDs and desktop shortcut
 * paths, then pins the app IDs first and the shortcuts second. Each shortcut with a resolvable
 * target is copied into the user's Start Menu Programs folder, and a pin call on its target is
 * appended to the script. Both pin methods build a complete script in a StringBuilder and pass it
 * to RunPowerShellScript, which writes it to a temp file, runs it with output captured, and then
 * deletes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IWshRuntimeLibrary;
using File = System.IO.File;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.ShortcutImporter
{
    internal static class Program
    {
        /// <summary>
        /// Gets the target path of the given .lnk shortcut
        /// </summary>
        /// <param name="lnkPath">Path to the .lnk shortcut.</param>
        private static string GetTargetPath(string lnkPath)
        {
            // An empty string is the "no target" result, and callers test for it; it is returned
            // when the path is not a shortcut or the cast fails.
            var targetPath = string.Empty;
            // Layout paths can hold environment tokens such as %APPDATA%, which must be expanded
            // before FileInfo can resolve them.
            var lnkExpandEnv = Environment.ExpandEnvironmentVariables(lnkPath);
            Console.WriteLine($@"Expand Environment Variables: {lnkExpandEnv}");
            var lnkFile = new FileInfo(lnkExpandEnv);
            // Only full names ending in lowercase "lnk" are opened; any other path falls through
            // to the empty result.
            if (lnkFile.FullName.EndsWith("lnk"))
            {
                IWshShell shell = new WshShell();
                // CreateShortcut on an existing file loads that shortcut's properties; nothing is
                // written unless Save is called.
                var lnk = shell.CreateShortcut(lnkFile.FullName) as IWshShortcut;
                if (lnk != null)
                {
                    targetPath = lnk.TargetPath;
                }
            }
            return targetPath;
        }
        
        /// <summary>
        /// Pin applications by using Windows PowerShell
        /// <see cref="https://devblogs.microsoft.com/scripting/use-powershell-to-pin-and-unpin-start-menu-and-task-bar-items/"/> 
        /// </summary>
        /// <param name="shortcutsToPin">The shortcuts to pin.</param>
        private static void PinShortcuts(List<string> shortcutsToPin)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // The PinLnk function takes one or more paths, resolves each to a shell item, and
            // invokes every verb whose name matches "Pin to Start".
            stringBuilder.AppendLine("Function PinLnk");
            stringBuilder.AppendLine("{");
            stringBuilder.AppendLine("    Param");
            stringBuilder.AppendLine("    (");
            stringBuilder.AppendLine("        [Parameter(Mandatory,Position=0)]");
            stringBuilder.AppendLine("        [Alias('p')]");
            stringBuilder.AppendLine("        [String[]]$Path");
            stringBuilder.AppendLine("    )");
            stringBuilder.AppendLine("    $Shell = New-Object -ComObject Shell.Application");
            stringBuilder.AppendLine("	$Desktop = $Shell.NameSpace(0X0)");
            stringBuilder.AppendLine("    $WshShell = New-Object -comObject WScript.Shell");
            stringBuilder.AppendLine("    $Flag=0");
            stringBuilder.AppendLine("    Foreach($itemPath in $Path)");
            stringBuilder.AppendLine("    {");
            stringBuilder.AppendLine("        $itemName = Split-Path -Path $itemPath -Leaf");
            stringBuilder.AppendLine("        #pin application to windows Start menu");
            stringBuilder.AppendLine("        $ItemLnk = $Desktop.ParseName($itemPath)");
            stringBuilder.AppendLine("        $ItemVerbs = $ItemLnk.Verbs()");
            stringBuilder.AppendLine("        Foreach($ItemVerb in $ItemVerbs)");
            stringBuilder.AppendLine("        {");
            // Verb names carry accelerator ampersands, so they are stripped before the match, e.g.
            // "P&in to Start" becomes "Pin to Start".
            stringBuilder.AppendLine("            If($ItemVerb.Name.Replace(\"&\",\"\") -match \"Pin to Start\")");
            stringBuilder.AppendLine("            {");
            stringBuilder.AppendLine("                $ItemVerb.DoIt()");
            stringBuilder.AppendLine("                $Flag=1");
            stringBuilder.AppendLine("            }");
            stringBuilder.AppendLine("        }");
            stringBuilder.AppendLine("    }");
            stringBuilder.AppendLine("}");

            foreach (var shortcutToPin in shortcutsToPin)
            {
                // A shortcut without a target is logged and skipped, so it is neither copied nor
                // pinned.
                var targetPath = GetTargetPath(shortcutToPin);
                if (!string.IsNullOrEmpty(targetPath))
                {
                    // Copy the shortcut to the user's Start Menu programs folder.
                    var sourceLnk = (IWshShortcut)new WshShell().CreateShortcut(Path.GetFullPath(Environment.ExpandEnvironmentVariables(shortcutToPin)));
                    // The copy keeps the source's arguments and working directory but is written
                    // under the per-user Programs folder with the same base name.
                    CreateShortcut(targetPath, shortcutToPin, sourceLnk.Arguments, sourceLnk.WorkingDirectory);
                    // The target, not the shortcut, is pinned; inner quotes are doubled for a
                    // PowerShell single-quoted literal, e.g. C:\Bob's\a.exe becomes
                    // 'C:\Bob''s\a.exe'.
                    targetPath = $"'{targetPath.Replace("'", "''")}'";
                    stringBuilder.AppendLine("PinLnk " + targetPath);
                }
                else
                {
                    Console.WriteLine($"Lnk: {shortcutToPin} has no target.");
                }
            }

            // The script runs even when no pin calls were appended; in that case it only defines
            // PinLnk.
            RunPowerShellScript(stringBuilder.ToString());
        }

        /// <summary>
        /// Pin target shortcuts belonging to modern apps <see cref="https://ironmansoftware.com/articles/manage-start-menu-with-powershell"/>
        /// Script to invoking interactive commands against the Shell class present in the Start Experience host
        /// </summary>
        private static void PinModernApps(List<string> modernAppsToPin)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Pin-App finds the shell item whose Path equals the given app ID and invokes its pin
            // verb, or its unpin verb when -unpin is present; failures are reported through
            // Write-Error.
            stringBuilder.AppendLine("function Pin-App {    param(");
            stringBuilder.AppendLine("        [string]$aumid,");
            stringBuilder.AppendLine("        [switch]$unpin");
            stringBuilder.AppendLine("    )");
            stringBuilder.AppendLine("    try{");
            stringBuilder.AppendLine("        if ($unpin.IsPresent){");
            stringBuilder.AppendLine("            ((New-Object -Com Shell.Application).NameSpace('shell:::{4234d49b-0245-4df3-b780-3893943456e1}').Items() | ?{$_.Path -eq $aumid}).Verbs() | ?{$_.Name.replace('&','') -match 'Unpin from Start'} | %{$_.DoIt()}");
            stringBuilder.AppendLine("            return \"App '$aumid' unpinned from Start\"");
            stringBuilder.AppendLine("        }else{");
            stringBuilder.AppendLine("            ((New-Object -Com Shell.Application).NameSpace('shell:::{4234d49b-0245-4df3-b780-3893943456e1}').Items() | ?{$_.Path -eq $aumid}).Verbs() | ?{$_.Name.replace('&','') -match 'Pin to Start'} | %{$_.DoIt()}");
            stringBuilder.AppendLine("            return \"App '$aumid' pinned to Start\"");
            stringBuilder.AppendLine("        }");
            stringBuilder.AppendLine("    }catch{");
            stringBuilder.AppendLine("        Write-Error \"Error Pinning/Unpinning App! (App-Name correct?)\"");
            stringBuilder.AppendLine("    }");
            stringBuilder.AppendLine("}");
            stringBuilder.AppendLine(" ");
            stringBuilder.AppendLine(" ");
            stringBuilder.AppendLine(" ");

            foreach (var app in modernAppsToPin)
            {
                // App IDs are quoted the same way as shortcut targets, so an ID containing a quote
                // still forms a valid literal.
                stringBuilder.AppendLine("Pin-App '" + app.Replace("'", "''") + "'");
                // This is logged while the script is built, before it runs, so it appears whether
                // or not the pin later succeeds.
                Console.WriteLine($"Pinning!: {app}");
            }

            RunPowerShellScript(stringBuilder.ToString());
        }

        private static void CreateShortcut(string target, string lnkPath, string arguments, string shortcutWorkingDir)
        {
            // The result is %APPDATA%\Microsoft\Windows\Start Menu\Programs\<name>.lnk; for
            // example, lnkPath C:\Layouts\Word.lnk gives ...\Programs\Word.lnk, so two tiles with
            // the same base name share one file.
            var startMenuPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs","\\",Path.GetFileNameWithoutExtension(lnkPath), ".lnk");

            Console.WriteLine($"CreateShortcut {target} {arguments} {startMenuPath}");

            // Without a working directory from the source, the target's folder is used, e.g.
            // C:\Tools\app.exe gives C:\Tools.
            var workingDir = string.IsNullOrEmpty(shortcutWorkingDir) 
                ? System.IO.Path.GetDirectoryName(target) 
                : shortcutWorkingDir;

            WshShell wsh = new WshShell();
            var shortcut = (IWshShortcut)wsh.CreateShortcut(startMenuPath);
            shortcut.WorkingDirectory = workingDir;

            if (target != null)
            {
                shortcut.TargetPath = target;
            }

            shortcut.Arguments = arguments;
            // Every property set above only takes effect on disk once Save writes the file.
            shortcut.Save();
        }

        private static void RunPowerShellScript(string script)
        {
            // Write to temp file
            var path = Path.Combine(Environment.ExpandEnvironmentVariables("%temp%"), "PinScript.ps1");
            // The writer is disposed right after writing so that the file is closed before
            // PowerShell opens it.
            var stream = new StreamWriter(path) { AutoFlush = true };
            stream.WriteLine(script);
            stream.Dispose();

            // Run
            var startInfo = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoProfile -ExecutionPolicy Bypass & " + $"'{path.Replace("'", "''")}'",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            var proc = new Process { StartInfo = startInfo };
            proc.Start();

            // Standard error is drained in the background while standard output is read, so
            // neither pipe can fill and block the script.
            var errorTask = proc.StandardError.ReadToEndAsync();
            // ReadToEnd blocks until the script closes its output, so by the next step the script
            // has finished with the file.
            Console.WriteLine(proc.StandardOutput.ReadToEnd());
            Console.WriteLine(errorTask.Result);

            // The temp name is fixed, so each call overwrites and then removes the same file; the
            // two pin runs in Main must not overlap.
            File.Delete(path);
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Without an argument, there is nothing to load, so the program prints usage and
            // exits.
            if (args == null || args.Length == 0)
            {
                Console.WriteLine("Please provide a path to StartMenu layout");
                return;
            }

            // Only the first argument is used; any further arguments are ignored.
            var xStartLayout = XDocument.Load(args[0]);

            // Elements are matched by LocalName, so the layout's XML namespaces do not matter;
            // every child of a Group counts as a tile, and a tile lacking Column or Row makes the
            // int cast throw.
            var groups = xStartLayout.Descendants().Where(x => x.Name.LocalName == "StartLayout").FirstOrDefault().Elements().Where(x => x.Name.LocalName == "Group").Select(x => new
            {
                name = (string)x.Attribute("Name"),
                tiles = x.Elements().Select(y => new
                {
                    size = (string)y.Attribute("Size"),
                    column = (int)y.Attribute("Column"),
                    row = (int)y.Attribute("Row"),
                    modelId = (string)y.Attribute("AppUserModelID"),
                    lnk = (string)y.Attribute("DesktopApplicationLinkPath")
                }).ToList()
            }).ToList();

            var modernAppsToPin = new List<string>();
            var lnksToPin = new List<string>();

            foreach (var group in groups)
            {
                foreach (var tile in group.tiles)
                {
                    // An app ID takes precedence, so a tile with both attributes is pinned only as
                    // a modern app, and a tile with neither is dropped.
                    if (!string.IsNullOrEmpty(tile.modelId))
                    {
                        modernAppsToPin.Add(tile.modelId);
                    }
                    else if (!string.IsNullOrEmpty(tile.lnk))
                    {
                        lnksToPin.Add(tile.lnk);
                    }

                }
            }

            // The calls run one after another, and each finishes before the next, because both use
            // the same temp script file.
            PinModernApps(modernAppsToPin);
            PinShortcuts(lnksToPin);
        }
    }
}
