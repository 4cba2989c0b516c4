/*
 * A WPF user control that shows and edits the wallpaper settings of one screen, stored as a JSON
 * file at path. The constructor reads that file into the fields and controls. It then picks a
 * preview: the project's configured preview, the playlist symbol, or the not-registered image,
 * with PreviewMissing used when that file is absent. The preview is shown as a still image, an
 * animated GIF or a looping video. The project and playlist handlers replace selectedProject, swap
 * the preview and the highlighted button, then call saveChangesToFile, which also reads both
 * checkboxes before writing every field back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Generic;

namespace Wallpaper_Animator
{
    public partial class ViewSelectedScreen : UserControl
    {
        /// <summary>
        /// Holds the project path read from the file, a path from the project explorer, or the full
        /// playlist file name from the dialog; it starts as an empty string.
        /// </summary>
        public string selectedProject;
        public int screenNumber;
        public bool enabled = false;
        public bool mirrored = false;
        /// <summary>
        /// Chooses which of the two source buttons is highlighted, and is saved with the other
        /// fields.
        /// </summary>
        public bool isPlaylist = false;

        private MainWindow mainWindow;
        /// <summary>
        /// The screen's settings file; it is read by the constructor and passed to
        /// FileManager.createConfigFileForScreen on every save.
        /// </summary>
        private string path;

        /// <summary>
        /// Null unless the current preview is a GIF; the handlers dispose it before showing another
        /// preview.
        /// </summary>
        private GifAnimator animator;

        public ViewSelectedScreen(MainWindow mainWindow, string path)
        {
            InitializeComponent();
            selectedProject = "";
            this.mainWindow = mainWindow;
            this.path = path;
            string previewPath = "";

            if (System.IO.File.Exists(path))
            {
                Dictionary<string, dynamic> file = FileManager.readJsonFile(path);
                // A missing key or wrong value type in the file lands in the catch, which shows
                // the not-registered image; fields assigned before the failure keep their new
                // values.
                try
                {
                    // Shows only the text after the last backslash, so "\Projects\Waves" displays
                    // "Project: Waves"; with no backslash LastIndexOf returns -1 and the whole
                    // string is shown.
                    RelatedFile.Text = "Project: " + file["Project"].Substring(file["Project"].LastIndexOf("\\") + 1, file["Project"].Length - file["Project"].LastIndexOf("\\") - 1);
                    ScreenName.Text = "Screen " + file["Screen"];
                    IsEnabled.IsChecked = file["Enabled"];
                    screenNumber = file["Screen"];
                    enabled = file["Enabled"];
                    selectedProject = file["Project"];
                    mirrored = file["Mirrored"];
                    Mirrored.IsChecked = file["Mirrored"];
                    // A project folder containing config.json is checked before the IsPlaylist
                    // flag, and its Preview entry is resolved against rootFolder.
                    if (System.IO.File.Exists(MainWindow.rootFolder + file["Project"] + "/config.json"))
                    {
                        var config = FileManager.readJsonFile(MainWindow.rootFolder + file["Project"] + "/config.json");
                        previewPath = MainWindow.rootFolder + config["Preview"];
                    }
                    else if (file["IsPlaylist"])
                    {
                        // isPlaylist is only set in this branch, so it stays false whenever the
                        // project's config.json exists.
                        isPlaylist = file["IsPlaylist"];
                        previewPath = MainWindow.rootFolder + "/src/PlaylistSymbol.png";
                    }
                    else
                    {
                        previewPath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
                        // Shows the config path that was not found.
                        User32Dll.msg(MainWindow.rootFolder + file["Project"] + "/config.json");
                    }
                }
                catch
                {
                    previewPath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
                }
            }
            else
            {
                User32Dll.msg("Screen not detected");
                previewPath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
            }

            // Any chosen preview missing on disk, including the fallback images, is replaced by
            // PreviewMissing.
            if (!System.IO.File.Exists(previewPath))
            {
                previewPath = MainWindow.rootFolder + "/src/PreviewMissing.png";
            }

            //Set preview image
            if (!previewPath.EndsWith(".mp4"))
            {
                // GIFs first get a static bitmap here, which the GifAnimator then animates in the
                // same Preview control.
                Preview.Source = Overview.loadImageBitmap(previewPath);
                //Load animated gif image
                if (previewPath.EndsWith(".gif"))
                {
                    animator = new GifAnimator(previewPath, Preview, true);
                }
            }
            else
            {
                media.Source = new Uri(previewPath);
                // Rewinding to zero when the clip ends makes the video loop.
                media.MediaEnded += delegate (object _sender, RoutedEventArgs _e)
                {
                    media.Position = TimeSpan.Zero;
                };
                media.Play();
            }

            if (isPlaylist)
            {
                // RGB 60 marks the active source; the unselected button uses 48, as the handlers
                // below show.
                PlaylistButton.Background = new SolidColorBrush(Color.FromRgb(60, 60, 60));
            }
            else
            {
                ProjectButton.Background = new SolidColorBrush(Color.FromRgb(60, 60, 60));
            }
        }

        private void BackEvent(object sender, RoutedEventArgs e)
        {
            // Replaces this control with a new displays overview, passing -1 as the second
            // argument.
            mainWindow.changeContentArea(new OverviewDisplays(mainWindow), -1);
        }

        private void SelectProjectEvent(object sender, RoutedEventArgs e)
        {
            //Call project explorer to select the new project
            Project_Explorer pe = new Project_Explorer("", "");
            // ShowDialog returns a nullable bool, so both a cancel and a null result skip the
            // change.
            if (pe.ShowDialog() == true)
            {
                if (FileManager.checkForFile(pe.result + @"/config.json"))
                {
                    Dictionary<string, dynamic> conf = FileManager.readJsonFile(pe.result + @"/config.json");

                    //Check for a valid result path
                    if (pe.result.Contains(MainWindow.rootFolder + MainWindow.projectFolder))
                    {
                        selectedProject = FileManager.getRelativePath(pe.result);
                    }
                    else
                    {
                        selectedProject = conf["Main File"].Substring(0, conf["Main File"].LastIndexOf("\\"));
                    }
                    RelatedFile.Text = selectedProject;

                    // With an empty Preview entry the previous preview stays on screen.
                    if (conf["Preview"] != "")
                    {
                        if (!System.IO.File.Exists(MainWindow.rootFolder + conf["Preview"]))
                        {
                            // The fallback path is written into the loaded dictionary, so the
                            // checks below use it.
                            conf["Preview"] = @"/src/PreviewMissing.png";
                        }
                        //Set image to the preview image
                        Preview.Source = Overview.loadImageBitmap(MainWindow.rootFolder + conf["Preview"]);
                        if(animator != null)
                        {
                            animator.Dispose();
                            animator = null;
                        }
                        if (!conf["Preview"].EndsWith(".mp4"))
                        {
                            //Set image to the preview image
                            Preview.Source = Overview.loadImageBitmap(MainWindow.rootFolder + conf["Preview"]);
                            if (conf["Preview"].EndsWith(".gif"))
                            {
                                animator = new GifAnimator(MainWindow.rootFolder + conf["Preview"], Preview);
                            }
                            // Stopping and hiding the video lets the still image or GIF show
                            // through.
                            media.Stop();
                            media.Opacity = 0;
                        }
                        else
                        {
                            media.Source = new Uri(MainWindow.rootFolder + conf["Preview"]);
                            media.MediaEnded += delegate (object _sender, RoutedEventArgs _e)
                            {
                                media.Position = TimeSpan.Zero;
                            };
                            media.Opacity = 1;
                            media.Play();
                        }
                    }
                    // Choosing a project ends playlist mode and moves the highlight to the project
                    // button.
                    isPlaylist = false;
                    PlaylistButton.Background = new SolidColorBrush(Color.FromRgb(48, 48, 48));
                    ProjectButton.Background = new SolidColorBrush(Color.FromRgb(60, 60, 60));
                    saveChangesToFile();
                }
                else
                {
                    User32Dll.error("Couldn't find a config file.\nDid you set up the needed video/picture in the project?", false, "The program run into an exception");
                }
            }
        }
        private void SelectPlaylistEvent(object sender, RoutedEventArgs e)
        {
            //Select the new playlist
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.InitialDirectory = MainWindow.rootFolder + "\\Playlists";
            dialog.Title = "Select a playlist";
            // The filter has an empty label and only lists .json files.
            dialog.Filters.Add(new CommonFileDialogFilter("", ".json"));
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // A plain substring test on the chosen path, so any folder named Playlists passes.
                if (!dialog.FileName.Contains(@"\Playlists\"))
                {
                    User32Dll.error("Playlist has to be in the Playlists directory", false, "The program run into an exception");
                    return;
                }
                try
                {
                    var playlist = FileManager.readJsonFile(dialog.FileName);
                    // A playlist whose Projects Length is below 1 is rejected through the same
                    // catch and message as an unreadable file.
                    if (playlist["Projects"]["Length"] < 1)
                    {
                        throw new Exception("Not enough projects");
                    }

                    RelatedFile.Text = FileManager.getRelativePath(playlist["Name"]);
                    // Unlike projects, the playlist is stored by its full file name.
                    selectedProject = dialog.FileName;

                    Preview.Source = Overview.loadImageBitmap(MainWindow.rootFolder + "\\src\\PlaylistSymbol.png");
                    // The former preview's animation or video would cover the symbol, so both are
                    // stopped as in SelectProjectEvent.
                    if (animator != null)
                    {
                        animator.Dispose();
                        animator = null;
                    }
                    media.Stop();
                    media.Opacity = 0;

                    isPlaylist = true;
                    ProjectButton.Background = new SolidColorBrush(Color.FromRgb(48, 48, 48));
                    PlaylistButton.Background = new SolidColorBrush(Color.FromRgb(60, 60, 60));

                    saveChangesToFile();
                }
                catch
                {
                    User32Dll.error("Couldn't find a playlist file.\nHave you already created one?", false, "The program run into an exception");
                }
            }
        }

        private void EnableEvent(object sender, RoutedEventArgs e)
        {
            // Toggling either checkbox only saves, because saveChangesToFile reads the current
            // checkbox states.
            saveChangesToFile();
        }

        public void saveChangesToFile()
        {
            // IsChecked is a nullable bool; comparing with true turns null into false.
            enabled = IsEnabled.IsChecked == true;
            mirrored = Mirrored.IsChecked == true;
            // screenNumber is never changed here, so the value read in the constructor is passed
            // on every save.
            FileManager.createConfigFileForScreen(path, screenNumber, selectedProject, enabled, mirrored, isPlaylist);
        }
    }
}
