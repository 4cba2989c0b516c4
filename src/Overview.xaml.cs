/*
 * Shows the subfolders of a directory as a grid of square tiles, each an image, a name label and a
 * transparent button, and lets the user move down into folders and back up. loadWallpapers lists
 * the subfolders, creates or repairs each one's config.json to find a preview, builds the grid and
 * passes the preview paths to ImageLoader in tile order. Tile size lives in the static imageX and
 * imageY fields, which resizing and Ctrl+wheel zoom change before rebuilding. A click maps a
 * tile's row and column back into folders, so that array and imagesPerRow must stay in step with
 * the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;
using Wallpaper_Animator.Playlist_Window;
using System.Windows.Media.Imaging;


namespace Wallpaper_Animator
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : UserControl
    {
        /// <summary>
        /// Tracks whether the right menu is slid in, so SlideInMenu knows which pair of storyboards
        /// to run.
        /// </summary>
        private bool isOpen = false;
        /// <summary>
        /// Extra height each grid row gets below its image, where the folder name sits.
        /// </summary>
        public const int textSpaceSize = 50;
        /// <summary>
        /// Tile size in pixels, kept square by OnResize and WindowZoom. Being static, it is shared
        /// by every instance and read by the static helpers addGridRowsAndColumns and
        /// CreateStandardTextBlock.
        /// </summary>
        public static int imageX = 150;
        public static int imageY = 150;

        /// <summary>
        /// Subfolders of the folder being shown, in the order their tiles were placed, so that tile
        /// index i belongs to folders[i].
        /// </summary>
        private string[] folders;
        /// <summary>
        /// Folder currently shown; resize and zoom reload it.
        /// </summary>
        private string path;
        private Button backButton;
        private MainWindow mainWindow;

        private int imagesPerRow;
        private int numberOfRows;

        /// <summary>
        /// Preview file for each tile, in tile order; an empty string marks a folder that has
        /// neither files nor subfolders.
        /// </summary>
        List<string> previewPaths;

        public Overview(MainWindow mainWindow,string scrollIntoView="",string path="")
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            // Runs before loadWallpapers because imagesPerRow is derived from ImagePreview.Width.
            // IsLoaded is still false here, so this call only sets sizes and does not reload.
            OnResize(mainWindow.ActualWidth - 106);
            if (path == "")
            {
                path = MainWindow.rootFolder + MainWindow.projectFolder;
            }
            loadWallpapers(scrollIntoView, path);

            // Resize and zoom handlers are attached only once the control is loaded, so no rebuild
            // happens while it is still being set up.
            this.Loaded += (sender, e) =>
            {
                this.SizeChanged += OnResize;
                this.PreviewMouseWheel += WindowZoom;
            };
        }

        /// <summary>
        /// Rebuilds the whole grid for path, and scrolls to the tile whose name equals
        /// scrollIntoView, or to the top when that is empty.
        /// </summary>
        private void loadWallpapers(string scrollIntoView,string path)
        {
            previewPaths = new List<string>();

            ImagePreview.Children.Clear();
            ImagePreview.RowDefinitions.Clear();
            ImagePreview.ColumnDefinitions.Clear();

            this.path = path;
            folders = Directory.GetDirectories(path);

            if (scrollIntoView == "")
            {
                Scroller.ScrollToVerticalOffset(0);
            }


            // Each tile takes imageX plus 8 px. For example, a width of 800 with imageX 150 gives
            // floor(800 / 158) = 5 tiles per row.
            imagesPerRow = (int)Math.Floor(ImagePreview.Width / (imageX+8));


            // Rows needed times row height. For example, 12 folders at 5 per row give ceil(12 / 5)
            // = 3 rows, times (150 + 50) = 600.
            ImagePreview.Height = Math.Ceiling((double)folders.Length / imagesPerRow) * (imageY + textSpaceSize);

            if (folders.Length > imagesPerRow * 2) {
                ImagePreview.Height += 12;
            }
            // Divides by imageY alone. Continuing the example, 600 + 12 = 612 gives floor(612 /
            // 150) = 4 row definitions.
            numberOfRows = (int)Math.Floor(ImagePreview.Height / imageY);

            addGridRowsAndColumns(ImagePreview, imagesPerRow, numberOfRows);
            for (int i = 0; i < folders.Length; i++)
            {
                string storedPath = "";
                // When a config exists, its Preview entry is a path relative to rootFolder. If
                // that still names the placeholder but a real preview image now exists, the config
                // is updated and saved.
                if (FileManager.checkForFile(folders[i] + "\\config.json"))
                {
                    Dictionary<string, dynamic> d = FileManager.readJsonFile(folders[i] + "\\config.json");
                    storedPath = MainWindow.rootFolder + d["Preview"];
                    if (storedPath.Contains("PreviewMissing")&&!getImages(folders[i]).Contains("PreviewMissing"))
                    {
                        d["Preview"] = getImages(folders[i]);
                        FileManager.SaveJsonFile(d, folders[i] + "\\config.json");
                        storedPath = MainWindow.rootFolder + d["Preview"];
                    }
                    // A missing preview or main file makes the config be rebuilt, and the preview
                    // is then looked up again from the folder's images.
                    if (!File.Exists(storedPath) || !File.Exists(MainWindow.rootFolder+d["Main File"]))
                    {
                        ConstructConfigFileForProject(folders[i]);
                        storedPath = MainWindow.rootFolder + getImages(folders[i]);
                    }
                }
                else
                {
                    // Without a config, a folder that holds files is treated as a project and gets
                    // a new config. One holding only subfolders shows the folder symbol. An empty
                    // one keeps an empty preview path.
                    if (Directory.GetFiles(folders[i]).Length > 0)
                    {
                        ConstructConfigFileForProject(folders[i]);
                        storedPath = MainWindow.rootFolder+getImages(folders[i]);
                    }
                    else if (Directory.GetDirectories(folders[i]).Length > 0)
                    {
                        storedPath = MainWindow.rootFolder + "/src/FolderSymbol.png";
                    }
                }
              
                previewPaths.Add(storedPath);

                Image image = new Image();
                image.Width = imageX;
                image.Height = imageY;
                image.VerticalAlignment = VerticalAlignment.Center;
                image.HorizontalAlignment = HorizontalAlignment.Center;

                // Text after the last backslash. "C:\Proj\Sunset" gives "Sunset"; with no
                // backslash, LastIndexOf is -1 and the whole string is kept.
                String folderName = folders[i].Substring(folders[i].LastIndexOf("\\") + 1, folders[i].Length - folders[i].LastIndexOf("\\") - 1);
                TextBlock textBlock = CreateStandardTextBlock(imageX, 0, folderName, VerticalAlignment.Bottom, HorizontalAlignment.Center, null, new Thickness(0,0,0,5), 15);
                textBlock.MaxHeight = imageY / 3;

                // The button lies invisibly over the image as the click target and carries the
                // preview path in its Tag. Being added after the image and text in the same cell,
                // it is drawn above them and receives the clicks.
                Button button = CreateStandardButton(imageX, imageY, SelectElement, "", VerticalAlignment.Center, HorizontalAlignment.Center, tag: storedPath);
                button.Opacity = 0;
                button.PreviewMouseRightButtonUp += OpenInExplorer;

                Grid.SetColumn(image, i % imagesPerRow);
                Grid.SetRow(image, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(image);

                Grid.SetColumn(textBlock, i % imagesPerRow);
                Grid.SetRow(textBlock, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(textBlock);

                Grid.SetColumn(button, i % imagesPerRow);
                Grid.SetRow(button, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(button);

                // The offset uses integer division to find the row. With 5 per row, tile 7 is in
                // row 1, giving an offset of 1 * 200 = 200. If several names match, the last one
                // wins.
                if (scrollIntoView != "")
                {
                    if (textBlock.Text.Equals(scrollIntoView))
                    {
                        Scroller.ScrollToVerticalOffset(i / imagesPerRow * (imageY + textSpaceSize));
                    }
                }
            }
            // A Back button appears only below the project root. An existing button is reused with
            // its Tag updated to the folder now shown, which Back reads to find the parent.
            if (MainWindow.rootFolder+MainWindow.projectFolder != path)
            {
                if (backButton == null)
                {
                    backButton = CreateStandardButton(80, 32, Back, "Back", VerticalAlignment.Bottom, HorizontalAlignment.Center, new Thickness(0, 0, 0, 10), path);
                    MainOverviewGrid.Children.Add(backButton);
                }
                else
                {
                    backButton.Tag = path;
                }
            }
            else
            {
                if (backButton != null)
                {
                    MainOverviewGrid.Children.Remove(backButton);
                    backButton = null;
                }
            }
            // Receives the grid, the preview paths in the same order as the tiles, and the row
            // length.
            ImageLoader.Start(ImagePreview,previewPaths.ToArray(),imagesPerRow);
        }
     
        /// <summary>
        /// Adds rows of imageY + textSpaceSize. With halfFirstRow, the first row is imageY + 25
        /// instead. Every column gets the same star weight, so the width is split evenly.
        /// </summary>
        public static void addGridRowsAndColumns(Grid grid, int columns, int rows,bool halfFirstRow=false)
        {
            for (int i = 0; i < rows; i++)
            {
                RowDefinition gridRow = new RowDefinition();
                if (halfFirstRow && i==0)
                {
                    gridRow.Height = new GridLength(imageY+25);
                }
                else
                {
                    gridRow.Height = new GridLength(imageY + textSpaceSize);
                }
                grid.RowDefinitions.Add(gridRow);
            }
            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition gridColumn = new ColumnDefinition();
                gridColumn.Width = new GridLength(grid.Width / columns, GridUnitType.Star);
                grid.ColumnDefinitions.Add(gridColumn);
            }
        }

        /// <summary>
        /// Builds a button with the shared dark style. A null margin becomes a Thickness of all
        /// zeros.
        /// </summary>
        public static Button CreateStandardButton(int width, int height, RoutedEventHandler onClick, string content,
            VerticalAlignment verticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            Thickness? margin = null, string tag = "",int FontSize=20)
        {
            Button button = new Button();
            button.Width = width;
            button.Height = height;
            button.Click += onClick;
            button.VerticalAlignment = verticalAlignment;
            button.HorizontalAlignment = horizontalAlignment;
            button.Margin = margin.GetValueOrDefault();
            button.Tag = tag;
            button.Content = content;

           
            button.FontWeight = FontWeights.Bold;
            button.Background = new SolidColorBrush(Color.FromRgb(48, 48, 48));
            button.Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244));
            button.FontFamily = new FontFamily("Arial");
            button.FontSize = FontSize;

            return button;
        }

        /// <summary>
        /// Builds a centred, wrapping label in the shared style. MaxHeight is a third of imageY (50
        /// for a 150 tile), so long names are cut off after a few lines.
        /// </summary>
        public static TextBlock CreateStandardTextBlock(int width, int height, string content,
                 VerticalAlignment verticalAlignment = VerticalAlignment.Center,
                 HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center, Thickness? margin = null, Thickness? padding = null,int FontSize = 20)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = content;
            textBlock.Width = imageX;
            textBlock.MaxHeight = imageY / 3;
            textBlock.VerticalAlignment = verticalAlignment;
            textBlock.HorizontalAlignment = horizontalAlignment;
            textBlock.Margin = margin.GetValueOrDefault();
            textBlock.TextWrapping = TextWrapping.Wrap;


            textBlock.Background = new SolidColorBrush(Color.FromRgb(58, 58, 58));
            textBlock.FontSize = FontSize;
            textBlock.FontFamily = new FontFamily("Arial");
            textBlock.Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244));
            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.Padding = padding.GetValueOrDefault();

            return textBlock;
        }


        /// <summary>
        /// Returns, relative to rootFolder, an image in path whose full lower-cased path contains
        /// "preview". Otherwise it returns the placeholder path.
        /// </summary>
        static public string getImages(string path)
        {
            //  if contains PREVIEW
            List<string> filesList = new List<string>();
            // Extensions are gathered in this fixed order, so the earliest match is a png when
            // there is one.
            filesList.AddRange(Directory.GetFiles(path, "*.png"));
            filesList.AddRange(Directory.GetFiles(path, "*.bmp"));
            filesList.AddRange(Directory.GetFiles(path, "*.jpeg"));
            filesList.AddRange(Directory.GetFiles(path, "*.jpg"));
            filesList.AddRange(Directory.GetFiles(path, "*.webp"));
            filesList.AddRange(Directory.GetFiles(path, "*.gif"));

            String previewPath = "";
            int preferGif = 0;

            if (filesList.Count > 0)
            {
                for (int i = 0; i < filesList.Count; i++)
                {
                    if (filesList[i].ToLower().Contains("preview"))
                    {
                        if (previewPath == "")
                        {
                            previewPath = FileManager.getRelativePath(filesList[i]);
                        }
                        else
                        {
                            // After a first match, a later .gif replaces it only once. For
                            // preview.png and preview.gif, the gif is returned; a further gif
                            // would not replace it.
                            if (filesList[i].EndsWith(".gif") && preferGif < 1)
                            {
                                previewPath = FileManager.getRelativePath(filesList[i]);
                                preferGif = 1;
                            }
                        }

                    }               
                }
            }
            if (previewPath != "")
            {
                return previewPath;
            }
            return "/src/PreviewMissing.png";
        }

        /// <summary>
        /// Backslashes become forward slashes before the Uri is built. Any exception from building
        /// the Uri or the image falls back to the placeholder under rootFolder.
        /// </summary>
        public static BitmapImage loadImageBitmap(string path)
        {
            try
            {
               return new BitmapImage(new Uri(path.Replace("\\", "/")));
            } catch
            {
                return new BitmapImage(new Uri(MainWindow.rootFolder + "/src/PreviewMissing.png"));
            }
        }

        /// <summary>
        /// Writes a config.json into path, named after the folder's last path segment.
        /// </summary>
        public static void ConstructConfigFileForProject(string path)
        {
            String folderName = path.Substring(path.LastIndexOf("\\") + 1, path.Length - path.LastIndexOf("\\") - 1);
            FileManager.createConfigFileForProject(path + "/config.json", folderName);

        }

        /// <summary>
        /// Finds the clicked tile's folder from its grid cell. Row 2, column 1 with 5 per row gives
        /// folders[11].
        /// </summary>
        private void SelectElement(object sender, RoutedEventArgs e)
        {
            int row = (int)(sender as Button).GetValue(Grid.RowProperty);
            int column = (int)(sender as Button).GetValue(Grid.ColumnProperty);
            string path = folders[(row * imagesPerRow + column)];
            // Animated previews are stopped before the grid is replaced or the view changes.
            ImageLoader.StopAnimatedPreview(null, null);

            // A folder with subfolders but no files is a group, and is opened within this grid.
            // Anything else is shown as a single element in the main window. A collection is
            // forced after the old tiles are discarded.
            if (Directory.GetDirectories(path).Length > 0&&Directory.GetFiles(path).Length<=0)
            {
                loadWallpapers("",path);
                GC.Collect();
            }else
            mainWindow.changeContentArea(new ViewSelectedElement(mainWindow, path), -1);
         }

        /// <summary>
        /// The Tag holds the folder being shown. Its last segment becomes the tile to scroll to in
        /// the parent. For "...\Group\Sunset", the parent "...\Group" opens scrolled to "Sunset".
        /// </summary>
        private void Back(object sender, RoutedEventArgs e)
        {
            string path = (sender as Button).Tag as string;
            String scrollIntoView = path.Substring(path.LastIndexOf("\\") + 1, path.Length - path.LastIndexOf("\\") - 1);
            path = path.Substring(0, path.LastIndexOf("\\"));
            // A parent that no longer contains projectFolder is replaced by the project root, so
            // Back cannot leave the project tree.
            if (!path.Contains(MainWindow.projectFolder))
            {
                path = MainWindow.rootFolder + MainWindow.projectFolder;
            }
            loadWallpapers(scrollIntoView, path);
        }

        /// <summary>
        /// Right-click opens the folder that holds the tile's preview file in Explorer.
        /// </summary>
        public static void OpenInExplorer(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // An empty folder has no preview path and so nothing to open.
            if (button.Tag as string == "")
                return;
            string path = Path.GetDirectoryName(button.Tag as string);
            // A preview whose folder lies outside any path containing projectFolder opens nothing.
            if (!path.Contains(MainWindow.projectFolder))
                return;
            Process ExternalProcess = new Process();
            ExternalProcess.StartInfo.FileName = "Explorer.exe";
            // The path is quoted so folders with spaces reach Explorer as one argument.
            ExternalProcess.StartInfo.Arguments = "\"" + Path.GetDirectoryName(button.Tag as string) + "\"";
            ExternalProcess.Start();

        }

        private void OnResize(object sender, SizeChangedEventArgs e)
        {
            OnResize(e.NewSize.Width); 
        }

        /// <summary>
        /// The grid is set to the window width less 17 px. imageX becomes a quarter of the rest
        /// less 40, capped at 200. For example, a width of 800 gives a grid width of 783, and
        /// floor(743 / 4) = 185. A width of exactly 694 sets 150 instead.
        /// </summary>
        private void OnResize(double width)
        {
            ImagePreview.Width = width - 17 ;
            imageX = Math.Min((int)Math.Floor((ImagePreview.Width - 40) / 4), 200);
            if (width == 694)
            {
                imageX = 150;
            }
            imageY = imageX;

            if (IsLoaded)
            {
                loadWallpapers("", path);
            }
        }

        /// <summary>
        /// Ctrl+wheel resizes tiles so that one column fewer or one more fits, with an 8 px gap per
        /// tile, keeping between 4 and 10 per row. Any other modifier combination is ignored.
        /// </summary>
        private void WindowZoom(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            if (e.Delta > 0){
                if(imagesPerRow > 4)
                {
                    // With a width of 783 and 5 per row, wheel up gives floor((783 - 32) / 4) =
                    // 187. The reload then computes floor(783 / 195) = 4 per row.
                    imageX = (int)Math.Floor((ImagePreview.Width - (imagesPerRow-1) * 8) / (imagesPerRow-1));
                    imageY = imageX;
                    loadWallpapers("", path);
                }

            }
            else if (e.Delta < 0)
            {
                if (imagesPerRow < 10)
                {
                    // With a width of 783 and 5 per row, wheel down gives floor((783 - 48) / 6) =
                    // 122. The reload then computes floor(783 / 130) = 6 per row.
                    imageX = (int)Math.Floor((ImagePreview.Width - (imagesPerRow + 1) * 8) / (imagesPerRow + 1));
                    imageY = imageX;
                    loadWallpapers("", path);
                }
            }
        }

        /// <summary>
        /// Runs the open or close storyboards on both the menu and the clicked button, then flips
        /// the flag.
        /// </summary>
        private void SlideInMenu(object sender, RoutedEventArgs e)
        {
            if (isOpen)
            {
                (this.Resources["CloseMenu"] as Storyboard).Begin(this.RightMenu);
                (this.Resources["MoveButtonClose"] as Storyboard).Begin(sender as Button);
            }
            else
            {
                (this.Resources["OpenMenu"] as Storyboard).Begin(this.RightMenu);
                (this.Resources["MoveButtonOpen"] as Storyboard).Begin(sender as Button);
            }
            // Flipping after the storyboards start keeps the flag matching the state just
            // requested.
            isOpen = !isOpen;
        }

        private void AddNewProject(object sender, RoutedEventArgs e)
        {
            // Lets the user pick one existing folder, starting at the project root whatever folder
            // is shown.
            var dialog = new CommonOpenFileDialog();
            dialog.InitialDirectory = MainWindow.rootFolder+MainWindow.projectFolder;
            dialog.IsFolderPicker = true;
            dialog.Multiselect = false;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
               // The chosen folder is copied into the folder currently shown, keeping its name,
               // and the grid is then rebuilt. A folder of that name there is left as it is.
               string destination = path + "\\" + Path.GetFileName(dialog.FileName);
               if (Directory.Exists(destination))
               {
                   User32Dll.error("A project with this name already exists", false);
                   return;
               }
               FileManager.CopyDirectory(dialog.FileName, destination);
                loadWallpapers("", path);
            }
        }

        private void CreateNewPlaylist(object sender, RoutedEventArgs e)
        {
            string sideMenuTitle = "Create New";
            PlaylistMainWindow playlistMainWindow = new PlaylistMainWindow(sideMenuTitle);
            // Setting Owner ties the playlist window to the main window, so it stays above it and
            // is minimised and closed with it.
            playlistMainWindow.Owner = mainWindow;
        }

        private void ViewPlaylists(object sender, RoutedEventArgs e)
        {
            string sideMenuTitle = "Overview";
            // Same as CreateNewPlaylist, but passes the "Overview" side-menu title.
            PlaylistMainWindow playlistMainWindow = new PlaylistMainWindow(sideMenuTitle);
            playlistMainWindow.Owner = mainWindow;
        }
    }
}
