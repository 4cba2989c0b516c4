/*
 * Loads a project folder's config.json into a dictionary and fills the name, file, audio and
 * preview controls from it. On save, it writes the controls back into that same dictionary. The
 * dictionary, mainFile, previewFile and projectName are shared by the constructor, SelectFileEvent
 * and saveChangesToFile, so a save after picking a file records that file. The preview is either
 * an image, with .gif files animated, or an .mp4 played in the media element. Other handlers go
 * back to the parent overview, open the folder in Explorer, or list the entries of scene.pkg.
 */
using Microsoft.Win32;
using PkgExtractor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wallpaper_Animator
{
    public partial class ViewSelectedElement : UserControl
    {
        /// <summary>
        /// Holds every key read from config.json, so keys this page never sets are written back
        /// unchanged on save.
        /// </summary>
        private Dictionary<string, dynamic> dict;
        public string mainFile = "";
        public string projectName;
        public string previewFile;
        private MainWindow mainWindow;
        private string path;
        private GifAnimator animator;

        public ViewSelectedElement(MainWindow mainWindow, string path)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.path = path;

            if (File.Exists(path + "/config.json"))
            {
                dict = FileManager.readJsonFile(path + "/config.json");
                mainFile = dict["Main File"];
                previewFile = dict["Preview"];
                projectName = dict["Name"];

                // The three audio reads share one try block. If a key is missing or has the wrong
                // type, that read and the ones after it are skipped, and those controls keep their
                // XAML values. Volume is stored as a fraction, so 0.5 shows as 50 on the slider.
                try
                {
                    AudioOptions.SelectedIndex = dict["Audio Mode"];
                    VolumeSlider.Value = dict["Volume"] * 100;
                    FadeTimeSlider.Value = dict["FadeTime"];
                }
                catch { }
            } else
            {
                // Without a config the page stays empty; a save after a main file is picked writes
                // a new config with the folder's name and preview.
                dict = new Dictionary<string, dynamic>();
                projectName = Path.GetFileName(path);
                previewFile = Overview.getImages(path);
                return;
            }

            if (!File.Exists(MainWindow.rootFolder + previewFile))
            {
                //Create previewFile if defined file does not exist
                previewFile = Overview.getImages(path);
            }

            // Only .mp4 goes to the media element. Any other extension is loaded as a bitmap, and
            // .gif also gets a GifAnimator attached to Preview.
            if (!previewFile.EndsWith(".mp4"))
            {
                Preview.Source = Overview.loadImageBitmap(MainWindow.rootFolder + previewFile);

                if (previewFile.EndsWith(".gif"))
                {
                    animator = new GifAnimator(MainWindow.rootFolder + previewFile, Preview, true);
                }
            }
            else
            {
                media.Source = new Uri(MainWindow.rootFolder + previewFile);
                // Seeks back to the start each time the video ends, so the preview repeats.
                media.MediaEnded += (_sender, _e) =>
                {
                    media.Position = TimeSpan.Zero;
                };
                media.Play();
            }

            ProjectName.Text = "Name:   " + projectName;
            if (mainFile != "")
            {
                // Keeps only the text after the last "/", so "a/b/clip.mp4" shows "clip.mp4". With
                // no "/", LastIndexOf returns -1 and the whole string is kept.
                RelatedFile.Text = "File: " + mainFile.Substring(mainFile.LastIndexOf("/") + 1, mainFile.Length - mainFile.LastIndexOf("/") - 1);
            }
            else
            {
                RelatedFile.Text = "File: ";
            }
        }

        //Event Area
        private void BackEvent(object sender, RoutedEventArgs e)
        {
            // The parent folder is everything before the last backslash, so "C:\p\x" gives "C:\p".
            // The path must contain a backslash, or Substring gets a length of -1.
            mainWindow.changeContentArea(new Overview(mainWindow, projectName, path.Substring(0, path.LastIndexOf("\\"))), -1);
        }

        private void SelectFileEvent(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = path.Replace("/", "\\");
            if (openFileDialog.ShowDialog() == true)
            {
                if (FileManager.checkForValidFormat(openFileDialog.FileName))
                {
                    // Unlike the constructor, this shows the full relative path rather than only
                    // the file name.
                    mainFile = FileManager.getRelativePath(openFileDialog.FileName);
                    RelatedFile.Text = "File: " + mainFile;
                }
                else
                {
                    // A rejected format leaves mainFile as it was.
                    User32Dll.error("Invalid File Format.\n Use a more commonly known image/video format.", false, "The program run into an exception");
                }
            }
        }

        private void OpenInExplorer(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = "Explorer.exe";
            proc.StartInfo.Arguments = "\"" + path + "\"";
            proc.Start();
        }

        private void ShowAllFilesInPkg(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the folder has no scene.pkg. Otherwise each entry name goes on its
            // own line of one message.
            if (File.Exists(path + "\\scene.pkg"))
            {
                Package package = new Package();
                package.ReadFromFile(path + "\\scene.pkg");
                string names = "";
                foreach (string file in package.GetAllFiles())
                {
                    names += file + "\n";
                }
                User32Dll.msg(names);
            }
        }

        private void saveChanges(object sender, RoutedEventArgs e)
        {
            saveChangesToFile();
        }

        public void saveChangesToFile()
        {
            // Saving is refused until a main file is set, so a folder without config.json only
            // gets one after a file is picked.
            if (mainFile == "")
            {
                User32Dll.error("No (Video-/Image-)file specified yet.\n In order to function please specify one.", false, "The program run into an exception");
                return;
            }
            dict["Version"] = FileManager.Version;
            dict["Name"] = projectName;
            dict["Main File"] = mainFile;
            dict["Preview"] = previewFile;
            dict["Audio Mode"] = AudioOptions.SelectedIndex;
            // Converts the percent back to a fraction, so 75 is saved as 0.75, matching the
            // scaling in the constructor.
            dict["Volume"] = (VolumeSlider.Value / 100f);
            dict["FadeTime"] = FadeTimeSlider.Value;
            FileManager.SaveJsonFile(dict, path + "\\config.json");
        }

        private void UpdateVolumeText(object sender, RoutedEventArgs e)
        {
            // Reads the slider that raised the event, so these handlers must only be attached to
            // Slider controls.
            VolumeText.Text = "Volume: " + (sender as Slider).Value.ToString() + "%";
        }

        private void UpdateFadeTimeText(object sender, RoutedEventArgs e)
        {
            FadeTimeText.Text = "Audio Fade Time: " + (sender as Slider).Value.ToString() + " seconds";
        }
    }
}
