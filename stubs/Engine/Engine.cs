// Stand-in for the wallpaper engine, the separate renderer that draws each enabled screen's
// project or playlist; it is not rebuilt here. This one reads the same Display Data files with the
// program's own JSON class, prints what it would draw and then waits until it is ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Engine
{
    static class Program
    {
        static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            foreach (string folder in Directory.GetDirectories(Path.Combine(root, "Display Data"), "Screen *"))
            {
                // "Screen 0" holds "Screen0.json".
                string file = Path.Combine(folder, Path.GetFileName(folder).Replace(" ", "") + ".json");
                if (!File.Exists(file))
                    continue;
                Dictionary<string, object> screen = JSON.JSON.getData(File.ReadAllText(file));
                if ((bool)screen["Enabled"])
                    Console.WriteLine("Screen " + screen["Screen"] + ": " + screen["Project"] + ((bool)screen["IsPlaylist"] ? " (playlist)" : " (project)"));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
