/*
 * Builds a grid of tiles, one per connected display, each showing the preview assigned to that
 * screen, followed by one extra tile that calls Settings.Stop and Settings.Start. loadGrid sizes
 * the grid from the display count and reads each screen's JSON file under Display Data, writing a
 * default file when none exists. It then stacks a preview image or video, a caption and a
 * transparent button in each cell. Clicking a tile turns its row and column back into a screen
 * index and opens that screen's view through the main window.
 */
namespace Wallpaper_Animator
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Microsoft.WindowsAPICodePack.Dialogs;

    /// <summary>
    /// Interaction logic for DisplayOverview.xaml
    /// </summary>
    public partial class OverviewDisplays : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Kept so SelectElement can swap the main window's content area to the chosen screen.
        /// </summary>
        public MainWindow mainWindow;
        /// <summary>
        /// Set by loadGrid and read again by AddUpdateButtonToGrid, so the update tile lands in the
        /// same column layout as the display tiles.
        /// </summary>
        private int imagesPerRow;
        private int numberOfRows;

        public OverviewDisplays(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            // The grid is built once, here, from the display data present when the control is
            // created.
            loadGrid();
        }

        /*
         * Loads images in the Image Grid.
         */
        private void loadGrid()
        {
            // Removes all existing tiles so a call rebuilds the grid instead of appending
            // duplicates.
            DisplayPreview.Children.Clear();

            // Counts how many whole tiles fit across the fixed width; if Width were 700 and imageX
            // 150, this gives 4.
            imagesPerRow = (int) Math.Floor(DisplayPreview.Width / Overview.imageX);
            // Each row is a tile plus 50 pixels for the caption, and the update tile after the
            // displays is counted too. For example, 4 displays at 4 per row give 2 rows.
            DisplayPreview.Height = Math.Ceiling((double)(DisplayInfo.numberOfDisplays + 1) / imagesPerRow) * (Overview.imageY + Overview.textSpaceSize);
            // Row count handed to the grid builder, taken from the height set just above.
            numberOfRows = (int)Math.Floor(DisplayPreview.Height / Overview.imageY);

            Overview.addGridRowsAndColumns(DisplayPreview, imagesPerRow, numberOfRows, false);


            for (int i = 0; i < DisplayInfo.numberOfDisplays; i++)
            {
                string imagePath = "";
                // The per-screen file lives in a folder and file both named with the zero-based
                // index, e.g. "Screen 0/Screen0.json" for the first display.
                if(File.Exists(MainWindow.rootFolder + "/Display Data/Screen " + i + "/Screen" + i + ".json"))
                {
                    var data = FileManager.readJsonFile(MainWindow.rootFolder + "/Display Data/Screen " + i + "/Screen" + i + ".json");

                    // A missing key or a lookup that fails on this JSON lands in the catch, which
                    // falls back to the not-registered image.
                    try
                    {
                        // The screen's "Project" value is a path relative to rootFolder; when that
                        // project has a config.json, its "Preview" entry becomes the tile image.
                        if (File.Exists(MainWindow.rootFolder + data["Project"] + "/config.json"))
                        {
                            data = FileManager.readJsonFile(MainWindow.rootFolder + data["Project"] + "/config.json");
                            imagePath = MainWindow.rootFolder + data["Preview"];


                        } else if (data["IsPlaylist"]) 
                        {
                            imagePath = MainWindow.rootFolder + "/src/PlaylistSymbol.png";

                        } else
                        {
                            imagePath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
                        }
                    } catch
                    { 
                        imagePath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
                    }


                } else
                {
                    // No file yet: the folder and a default config are created, so later loads
                    // take the branch above.
                    Directory.CreateDirectory(MainWindow.rootFolder + "/Display Data/Screen " + i);
                    FileManager.createConfigFileForScreen(MainWindow.rootFolder + "/Display Data/Screen " + i + "/Screen" + i + ".json", i, "", true, false, false);
                    imagePath = MainWindow.rootFolder + "/src/DisplayNotRegistered.png";
                }


                // Button to select an image in the preview.
                Button selector = new Button();
                selector.Width = Overview.imageX;
                selector.Height = Overview.imageY + Overview.textSpaceSize;
                // Every display tile shares one handler, which works out the screen from the
                // button's grid cell.
                selector.Click += SelectElement;
                // Fully transparent but still hit-testable, so it catches clicks and hover over
                // the whole tile. It is added last to the cell, so it sits on top of the preview
                // and caption.
                selector.Opacity = 0;
                selector.VerticalAlignment = VerticalAlignment.Center;
                selector.HorizontalAlignment = HorizontalAlignment.Center;

                // Any chosen path that does not exist on disk, including a stale project preview,
                // is replaced by the missing-preview image.
                if (!File.Exists(imagePath))
                {
                    imagePath = MainWindow.rootFolder + "/src/PreviewMissing.png";
                }
                // Only .mp4 previews become video; every other extension goes through
                // loadImageBitmap as a still image.
                if (!imagePath.EndsWith(".mp4"))
                {
                    var img = new Image();
                    img.Width = 150;
                    img.Height = 150;
                    img.Source = Overview.loadImageBitmap(imagePath);
    
                    Grid.SetColumn(img, i % imagesPerRow);
                    Grid.SetRow(img, (int) Math.Floor((double) i / imagesPerRow));
                    DisplayPreview.Children.Add(img);

                } else
                {
                    MediaElement mediaElement = new MediaElement();

                    mediaElement.Source = new Uri(imagePath);
                    mediaElement.Width = Overview.imageX;
                    mediaElement.Height = Overview.imageY;
                    mediaElement.IsMuted = true;
                    // Rewinds the clip when it reaches the end, so it does not stay stuck on its
                    // final frame.
                    mediaElement.MediaEnded += (_sender, _e) =>
                    {
                        mediaElement.Position = TimeSpan.Zero;
                    };

                    // Manual mode means the video only plays when Play is called, which the hover
                    // handlers below do.
                    mediaElement.LoadedBehavior = MediaState.Manual;
                    mediaElement.ScrubbingEnabled = true;
                    // Playing and immediately pausing on load, with scrubbing enabled, renders the
                    // first frame, so the tile shows a still picture instead of a blank area.
                    mediaElement.Loaded += (sender, e) =>
                    {
                        mediaElement.Play();
                        mediaElement.Pause();
                    };

                    // Storing the video on the button lets the shared hover handlers find which
                    // MediaElement to play or pause.
                    selector.DataContext = mediaElement;

                    selector.MouseEnter += (sender, e) =>
                    {
                        e.Handled = true;
                        Button button = sender as Button;
                        MediaElement media = button.DataContext as MediaElement;
                        media.Play();
                    };

                    selector.MouseLeave += (sender, e) =>
                    {
                        e.Handled = true;
                        Button button = sender as Button;
                        MediaElement media = button.DataContext as MediaElement;
                        media.Pause();
                    };

                    Grid.SetColumn(mediaElement, i % imagesPerRow);
                    Grid.SetRow(mediaElement, (int) Math.Floor((double)i / imagesPerRow));
                    DisplayPreview.Children.Add(mediaElement);
                }

                // Add Textblock to grid with the regarding text
                TextBlock textBlock = new TextBlock();
                // The caption numbers screens from 1 while folders use the zero-based index; i = 0
                // on a 1920x1080 screen reads "Screen 1" and "(1920x1080)".
                textBlock.Text = "Screen " + (i+1) + "\n(" + DisplayInfo.Screens[i].width + "x" + DisplayInfo.Screens[i].height + ")";
                textBlock.VerticalAlignment = VerticalAlignment.Bottom;
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.Background = new SolidColorBrush(Color.FromRgb(58, 58, 58));
                textBlock.Width = Overview.imageX;
                textBlock.FontSize = 15;
                textBlock.FontFamily = new System.Windows.Media.FontFamily("Arial");
                textBlock.Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244));
                textBlock.TextAlignment = TextAlignment.Center;
                // Bottom padding is 12 minus half the font size, so 12 - 7.5 = 4.5 pixels at size
                // 15.
                textBlock.Padding = new Thickness(0, 0, 0, 12 - (textBlock.FontSize / 2));

                Grid.SetColumn(textBlock, i % imagesPerRow);
                Grid.SetRow(textBlock, (int)Math.Floor((double)i / imagesPerRow));
                DisplayPreview.Children.Add(textBlock);


                Grid.SetColumn(selector, i % imagesPerRow);
                Grid.SetRow(selector, (int) Math.Floor((double) i / imagesPerRow));
                DisplayPreview.Children.Add(selector);
            }


            // The update tile goes in the cell right after the last display, so it must be added
            // after imagesPerRow is set.
            AddUpdateButtonToGrid();
        }

        private void SelectElement(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // Recomputed from the same width as in loadGrid, so the index matches the one used to
            // place the tile.
            int imagesPerRow = (int)Math.Floor(DisplayPreview.Width / Overview.imageX);
            // Reverses the placement formula: with 4 per row, row 1 and column 2 give 1 * 4 + 2 =
            // 6, the seventh screen.
            int id = ((int) button.GetValue(Grid.RowProperty) * imagesPerRow) + (int) button.GetValue(Grid.ColumnProperty);


            string screenFile = MainWindow.rootFolder + "/Display Data/Screen " + id + "/Screen" + id + ".json";


            mainWindow.changeContentArea(new ViewSelectedScreen(mainWindow, screenFile), -1);
        }

        /*
         * Adds a Update button to the button Grid.
         */
        private void AddUpdateButtonToGrid()
        {
            //Button in the preview to update the WP Animator
            TextBlock updateSymbol = new TextBlock();
            // The glyph is scaled to fill most of the tile, since its font size is imageY minus
            // 30.
            updateSymbol.Text = "⟳";
            updateSymbol.VerticalAlignment = VerticalAlignment.Center;
            updateSymbol.HorizontalAlignment = HorizontalAlignment.Center;
            updateSymbol.Background = new SolidColorBrush(Color.FromRgb(58, 58, 58));
            updateSymbol.Width = Overview.imageX;
            updateSymbol.Height = Overview.imageY;
            updateSymbol.FontSize = Overview.imageY - 30;
            updateSymbol.FontFamily = new System.Windows.Media.FontFamily("Arial");
            updateSymbol.Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244));
            updateSymbol.TextAlignment = TextAlignment.Center;
            updateSymbol.Name = "UpdateText";

            TextBlock textUpdate = new TextBlock();
            textUpdate.Text = "Update";
            textUpdate.VerticalAlignment = VerticalAlignment.Bottom;
            textUpdate.HorizontalAlignment = HorizontalAlignment.Center;
            textUpdate.TextWrapping = TextWrapping.Wrap;
            textUpdate.Background = new SolidColorBrush(Color.FromRgb(58, 58, 58));
            textUpdate.Width = Overview.imageX;
            textUpdate.Height = 30;
            textUpdate.FontSize = 15;
            textUpdate.FontFamily = new System.Windows.Media.FontFamily("Arial");
            textUpdate.Foreground = new SolidColorBrush(Color.FromRgb(89, 176, 244));
            textUpdate.TextAlignment = TextAlignment.Center;
            // Uses the same 4.5-pixel bottom padding as the display captions at font size 15.
            textUpdate.Padding = new Thickness(0, 0, 0, 12 - (textUpdate.FontSize / 2));

            Button button = new Button();
            button.Width = Overview.imageX;
            button.Height = Overview.imageY + Overview.textSpaceSize;
            button.Click += Update;
            // Invisible like the display selectors, and added last so it sits above the symbol and
            // label.
            button.Opacity = 0;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.HorizontalAlignment = HorizontalAlignment.Center;


            // Index numberOfDisplays is the slot just past the last display; with 4 displays and 3
            // per row it falls in row 1, column 1.
            int id = DisplayInfo.numberOfDisplays; // this is the proper position because arrays start at 0

            // set correct spot in grid
            Grid.SetColumn(updateSymbol, id % imagesPerRow);
            Grid.SetRow(updateSymbol, (int)Math.Floor((double)id / imagesPerRow));
            DisplayPreview.Children.Add(updateSymbol);


            Grid.SetColumn(textUpdate, id % imagesPerRow);
            Grid.SetRow(textUpdate, (int)Math.Floor((double)id / imagesPerRow));
            DisplayPreview.Children.Add(textUpdate);

            Grid.SetColumn(button, id % imagesPerRow);
            Grid.SetRow(button, (int)Math.Floor((double)id / imagesPerRow));
            DisplayPreview.Children.Add(button);
        }

        private void Update(object sender, RoutedEventArgs e)
        {
            // Stop, start and both sleeps run on the UI thread, so the window is blocked for about
            // 1.2 seconds. Setting the wait cursor directly shows this while it happens, and clearing
            // it gives each control its own cursor back.
            Mouse.OverrideCursor = Cursors.Wait;
            // The 200 ms pause separates the stop from the start; the 1000 ms after Start keeps
            // the wait cursor shown while the restart settles.
            Settings.Stop();
            System.Threading.Thread.Sleep(200);
            Settings.Start();
            System.Threading.Thread.Sleep(1000);
            Mouse.OverrideCursor = null;
        }
    }
}
