using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Wallpaper_Animator
{
    /// <summary>
    /// Starts and stops the engine, the separate program that draws each enabled screen's
    /// project or playlist from Display Data.
    /// </summary>
    public partial class Settings : UserControl
    {
        private static Process engine;

        public Settings(MainWindow mainWindow)
        {
            InitializeComponent();
        }

        public static void Start()
        {
            engine = new Process();
            engine.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "Engine.exe";
            engine.StartInfo.Arguments = "\"" + MainWindow.rootFolder + "\"";
            engine.Start();
        }

        public static void Stop()
        {
            if (engine != null && !engine.HasExited)
            {
                engine.Kill();
            }
        }

        private void StartEvent(object sender, RoutedEventArgs e)
        {
            Start();
        }

        private void StopEvent(object sender, RoutedEventArgs e)
        {
            Stop();
        }
    }
}
