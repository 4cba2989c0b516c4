/*
 * Builds the main window and sets static fields that other classes read: rootFolder is read by
 * ImageLoader and the playlist view, and mainWindowHandle is the owner window User32Dll passes to
 * its message boxes. The window then shows one page at a time in its content area. The three
 * navigation handlers each swap in a new page through changeContentArea, and that method also
 * highlights the matching button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Wallpaper_Animator
{
    public partial class MainWindow : Window
    {
        public static string projectFolder;
        public static string rootFolder;
        public static IntPtr mainWindowHandle;

        public static ContentControl contentArea;

        public MainWindow()
        {
            // These statics are set before InitializeComponent; contentArea is set after it,
            // since the named ContentArea field is assigned only during InitializeComponent.
            PkgImageExtractor.mainWindow = this;
            FileManager.mainWindow = this;
            FileManager.getRootFolder();
            DisplayInfo.getDisplaysData();

            TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();

            InitializeComponent();
            MainWindow.contentArea = ContentArea;
            // The array order sets the index that changeContentArea expects: 0 is Settings, 1 is
            // Displays and 2 is Projects.
            buttons = new Button[] { MainGrid.FindName("SettingsButton") as Button, MainGrid.FindName("DisplaysButton") as Button,  MainGrid.FindName("ProjectsButton") as Button };

            Loaded += OnLoad;
        }

        public void ExitEvent(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process with code 0 at once, including any other
            // open windows.
            Environment.Exit(0);
        }

        private void DisplayContentChangeEvent(object sender, RoutedEventArgs e)
        {
            // Clicking the button of the page already shown does nothing, so the page is not
            // rebuilt. Content must already be set, which OnLoad does; otherwise GetType would be
            // called on null.
            if (ContentArea.Content.GetType() != typeof(OverviewDisplays))
            {
                changeContentArea(new OverviewDisplays(this), 1);
            }
        }

        private void ProjectsContentChangeEvent(object sender, RoutedEventArgs e)
        {
            if (ContentArea.Content.GetType() != typeof(Overview))
            {
                changeContentArea(new Overview(this), 2);
            }
        }

        private void SettingsContentChangeEvent(object sender, RoutedEventArgs e)
        {
            if (ContentArea.Content.GetType() != typeof(Settings))
            {
                changeContentArea(new Settings(this), 0);
            }
        }

        private void HelpEvent(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://help.example/wallpaper-animator/wiki");
        }


        private Button[] buttons;
        /// <summary>
        /// An index of -1 keeps the current highlighting. For example, index 1 resets all three
        /// buttons to grey 48 and then lifts the Displays button to grey 100.
        /// </summary>
        public void changeContentArea(UserControl newContent, int index = -1)
        {
            if (index > -1)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].Background = new SolidColorBrush(Color.FromRgb(48, 48, 48));
                }
                buttons[index].Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
            }

            GC.Collect();
            ContentArea.Content = newContent;
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Until this runs, mainWindowHandle is IntPtr.Zero, so message boxes shown earlier
            // have no owner window.
            mainWindowHandle = new WindowInteropHelper(Window.GetWindow(this)).EnsureHandle();
            // The app opens on the Projects page, with its button highlighted.
            changeContentArea(new Overview(this), 2);
        }
    }
}
