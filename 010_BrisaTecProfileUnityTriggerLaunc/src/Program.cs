/*
 * Hides its own console window, waits a millisecond count read from the executable's config file
 * (default 2000), then exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.TriggerLaunch
{
  class Program
  {
    [DllImport("user32.dll")] static extern bool ShowWindow (IntPtr hWnd, int nCmdShow);

    static void Main(string[] args)
    {
      // Hide console window: SW_HIDE = 0
      ShowWindow(Process.GetCurrentProcess().MainWindowHandle, 0);
      Thread.Sleep(1);
      // Default wait when there is no config file or its first value is empty.
      int pause = 2000;
      string processPath = System.Reflection.Assembly.GetEntryAssembly().Location;
      string configFile = processPath + ".config";

      if (File.Exists(configFile))
      {
        // Takes the value of every add element under appSettings; only the first is used, whatever
        // its key.
        var settings = XDocument.Load(configFile).Descendants("appSettings").Elements("add").Attributes("value");
        var setting = from s in settings
                      select s.Value;

        if (string.IsNullOrEmpty(setting.FirstOrDefault()) == false)
        {
          // int.Parse throws on non-numeric text, ending the program before the wait.
          pause = int.Parse(setting.ToList()[0]);
        }
      }
      Thread.Sleep(pause);
    }
  }
}
