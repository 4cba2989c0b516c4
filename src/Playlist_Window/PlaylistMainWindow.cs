/*
 * Opens a modal playlist window whose first page is chosen by a string. The overview page turns
 * each JSON file in the Playlists folder into a button and keeps the file path in the button's
 * Tag. Clicking a button replaces the window's content with a ViewSelectedPlaylist for that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wallpaper_Animator.Playlist_Window
{
    public partial class PlaylistMainWindow : Window
    {
        /// <summary>
        /// Only the exact strings "Create New" and "Overview" set a page; any other value leaves
        /// the content area empty. ShowDialog blocks, so the constructor returns only after the
        /// window is closed.
        /// </summary>
        public PlaylistMainWindow(String page)
        {
            InitializeComponent();
            if (page == "Create New")
            {
                ContentArea.Content = new ViewSelectedPlaylist(this);
            }
            if (page == "Overview")
            {
                ContentArea.Content = new PlaylistOverview(this);
            }
            ShowDialog();
        }
    }


    public partial class PlaylistOverview : UserControl
    {
        PlaylistMainWindow parent;

        public PlaylistOverview(PlaylistMainWindow parent)
        {
            InitializeComponent();
            this.parent = parent;
            loadPlaylists();
        }

        #region load Playlists

        private void loadPlaylists()
        {
            // Directory.GetFiles throws when the Playlists folder does not exist. The buttons
            // follow the order GetFiles returns, which is not guaranteed to be sorted.
            string[] Playlists = Directory.GetFiles(MainWindow.rootFolder + "\\Playlists", "*.json");
            for (int i = 0; i < Playlists.Length; i++)
            {
                // Each file must hold a "Name" entry; a missing key makes the dictionary throw,
                // and that stops the remaining playlists from loading.
                Dictionary<string, dynamic> data = FileManager.readJsonFile(Playlists[i]);
                TextBlock text = new TextBlock()
                {
                    Height = 30,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = data["Name"],
                    TextWrapping = TextWrapping.NoWrap,
                    FontSize = 26,
                    FontFamily = new FontFamily("Arial"),
                    Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244)),
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(3, 0, 3, 0),
                };

                Button playlist = new Button()
                {
                    Width = 330,
                    Height = 30,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Content = text,
                    Background = new SolidColorBrush(Color.FromRgb(58, 58, 58)),
                    Tag = Playlists[i],
                };
                playlist.Click += selectElement;


                ContentPanel.Children.Add(playlist);
            }

        }
        private void selectElement(object sender, RoutedEventArgs e)
        {
            // The overview is dropped and the detail view takes its place in the same window. The
            // view receives the path stored in the clicked button's Tag.
            parent.ContentArea.Content = new ViewSelectedPlaylist(parent, (sender as Button).Tag as string);
        }

        #endregion

       
    }

}
