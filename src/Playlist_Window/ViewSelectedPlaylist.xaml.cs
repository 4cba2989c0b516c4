/*
 * Edits one playlist as a row of tiles in ContentPanel, with each project tile carrying its path
 * in Tag and a "+" tile kept at the end. Tiles come from the project picker or from a loaded
 * playlist file, and each new tile goes to the front, so the panel lists projects newest first.
 * SaveChanges reverses that order before writing the file. Mouse down, move and up on a tile let
 * the user reorder the tiles one slot at a time. closeWindow decides whether finishing closes the
 * parent window or returns to PlaylistOverview.
 */
using MessageBox = System.Windows.MessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wallpaper_Animator.Playlist_Window
{
    /// <summary>
    /// Interaction logic for ViewSelectedPlaylist.xaml
    /// </summary>
    public partial class ViewSelectedPlaylist : UserControl
    {
        /// <summary>
        /// Rebuilt from the tile Tags on every successful save.
        /// </summary>
        private List<string> paths = new List<string>();
        /// <summary>
        /// Stays true for a new playlist; loading an existing file sets it false, so Save and
        /// Cancel then go back to the overview instead of closing.
        /// </summary>
        private bool closeWindow = true;

        private PlaylistMainWindow parent;
        /// <summary>
        /// The tile being held with the left button, or null when no drag is in progress.
        /// </summary>
        private Grid currentlyDragging;

        public ViewSelectedPlaylist(PlaylistMainWindow parent, string file = "")
        {
            this.parent = parent;
            InitializeComponent();

            // The empty Tag marks this as the "+" tile: SaveChanges skips it, and drag moves keep
            // it last, because project tiles are always inserted in front of it.
            Grid grid = new Grid() { Width = 100, Height = 100, Background = new SolidColorBrush(Color.FromRgb(48, 48, 48)), Tag = "" };
            Button b = Overview.CreateStandardButton(50, 50, addElement, "+", VerticalAlignment.Center, HorizontalAlignment.Center, null, "", 45);

            grid.Children.Add(b);
            ContentPanel.Children.Add(grid);

            if (file != "")
            {
                loadFile(file);
                closeWindow = false;
            }
        }

        /// <summary>
        /// Accepts only a chosen folder that holds a config.json, and stores it as a path relative
        /// to the root folder.
        /// </summary>
        private void addElement(object sender, RoutedEventArgs e)
        {
            var dialog = new Project_Explorer("", "");
            if (dialog.ShowDialog() == true)
            {
                if (File.Exists(dialog.result + "\\config.json"))
                {
                    addElement(FileManager.getRelativePath(dialog.result));
                }
            }
        }

        private void addElement(string path)
        {
            // Paths are relative to MainWindow.rootFolder; a missing project shows an error and
            // adds no tile.
            if (!File.Exists(MainWindow.rootFolder + path + "\\config.json"))
            {
                User32Dll.error("Some Project couldnt be found. Please add it again", false);
            }
            else
            {
                // The config must supply "Preview", an image path relative to the root folder, and
                // "Name".
                Dictionary<string, dynamic> file = FileManager.readJsonFile(MainWindow.rootFolder + path + "\\config.json");

                // Tag holds the project path that SaveChanges later writes into the playlist.
                Grid grid = new Grid() { Width = 100, Height = 100, Tag = FileManager.getRelativePath(path) };
                grid.MouseLeftButtonDown += OnMouseDown;
                grid.MouseLeftButtonUp += OnMouseUp;
                grid.MouseMove += OnMouseMove;

                Image img = new Image() { Width = 100, Height = 100, Source = Overview.loadImageBitmap(MainWindow.rootFolder + file["Preview"]) };
                TextBlock txt = new TextBlock() { Height = 16, VerticalAlignment = VerticalAlignment.Bottom, Text = file["Name"], Background = new SolidColorBrush(Color.FromRgb(58, 58, 58)), TextWrapping = TextWrapping.NoWrap, FontSize = 15, FontFamily = new FontFamily("Arial"), Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244)), TextAlignment = TextAlignment.Center, Padding = new Thickness(1, 0, 1, 0) };
                // The remove button sits inside the tile, so removeElement deletes the tile by
                // taking the button's parent.
                Button removeButton = Overview.CreateStandardButton(20, 20, removeElement, "✖", VerticalAlignment.Top, HorizontalAlignment.Right, null, "", 16);
                removeButton.Foreground = new SolidColorBrush(Color.FromRgb(230, 0, 0));
                removeButton.FontWeight = FontWeights.Bold;
                removeButton.Padding = new Thickness(-2, 0, 0, 0);

                grid.Children.Add(img);
                grid.Children.Add(txt);
                grid.Children.Add(removeButton);
                // Front insertion means adding A and then B gives the order [B, A, +].
                ContentPanel.Children.Insert(0, grid);
            }

        }

        private void loadFile(string path)
        {
            // The playlist JSON holds "Name", "Mode", and "Projects" with a "Length" count plus
            // entries keyed "0", "1" and so on.
            Dictionary<string, dynamic> playlistFile = FileManager.readJsonFile(path);
            playlistName.Text = playlistFile["Name"];
            // With Length 2, entry "0" is added first and then "1", which leaves the panel as [1,
            // 0, +].
            for(int i = 0;i < playlistFile["Projects"]["Length"];i++)
            {
                addElement(playlistFile["Projects"][i.ToString()]);
            }
            // Mode is stored as the index of the play option.
            PlayOptions.SelectedIndex = playlistFile["Mode"];
        }

        private void removeElement(object sender, RoutedEventArgs e)
        {
            ContentPanel.Children.Remove((((sender as Button).Parent) as Grid));
        }

        private void SaveChanges(object sender, RoutedEventArgs e)
        {
            if (playlistName.Text == "")
            {
                User32Dll.error("Please specify a name", false);
            }
            else if (ContentPanel.Children.Count < 2)
            {
                User32Dll.error("Please add atleast 1 Project to your playlist", false);
            }
            // The name becomes the file name, so it can't hold a character that a file name can't.
            else if (playlistName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                User32Dll.error("Please specify a name without \\ / : * ? \" < > |", false);
            }
            else
            {
                paths = new List<string>();
                for (int i = 0;i<ContentPanel.Children.Count;i++)
                {
                    string tag = (ContentPanel.Children[i] as Grid).Tag as string;
                    // Skips the "+" tile, whose Tag is empty.
                    if(tag != "")
                    {
                        paths.Add(tag);
                    }
                }
                // Undoes the front insertion, so a panel of [B, A, +] saves as [A, B], matching
                // the order loadFile reads back.
                paths.Reverse();
                // The playlist name also becomes the file name under the Playlists folder.
                FileManager.createPlaylistFile(MainWindow.rootFolder + "\\Playlists\\" + this.playlistName.Text + ".json", this.playlistName.Text, paths.ToArray(), PlayOptions.SelectedIndex);

                if (closeWindow)
                {
                    parent.Close();
                }
                else
                {
                    parent.ContentArea.Content = new PlaylistOverview(parent);
                }
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            if (closeWindow)
            {
                parent.Close();
            }
            else
            {
                parent.ContentArea.Content = new PlaylistOverview(parent);
            }
        }

        //Drag and drop
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Half opacity shows which tile is held.
            currentlyDragging = sender as Grid;
            currentlyDragging.Opacity = 0.5;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a release when no tile was pressed.
            if (currentlyDragging == null) return;

            currentlyDragging.Opacity = 1;
            currentlyDragging = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (currentlyDragging == null) return;

            // Position is measured relative to the dragged tile, which is 100 wide, so past 110
            // the pointer is 10 beyond its right edge. In [A, B, +], A at index 0 moves to index
            // 1; B then fails the check because 1 + 2 is not below 3.
            if (e.GetPosition(currentlyDragging).X > 110)
            {
                int index = ContentPanel.Children.IndexOf(currentlyDragging);
                // The "+" tile stays last, so a project tile never moves past it.
                if (index + 2 < ContentPanel.Children.Count)
                {
                    ContentPanel.Children.RemoveAt(index);
                    ContentPanel.Children.Insert(index + 1, currentlyDragging);
                }
            }
            else if (e.GetPosition(currentlyDragging).X < -10)
            {
                int index = ContentPanel.Children.IndexOf(currentlyDragging);
                if (index - 1 >= 0)
                {
                    ContentPanel.Children.RemoveAt(index);
                    ContentPanel.Children.Insert(index - 1, currentlyDragging);
                }
            }


        }
    }
}
