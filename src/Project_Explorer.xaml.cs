/*
 * A window that browses the folders under the projects folder as a grid of tiles, each made of a
 * preview image, a name and an invisible button. loadPreviews rebuilds the grid for one folder and
 * keeps that folder and its subfolders in path and folders. SelectElement maps a clicked button
 * back to folders through its grid cell and either opens a folder of folders or closes the dialog
 * with result set to a folder that holds config.json. The Back button keeps the shown folder in
 * its Tag, and Back shows the parent scrolled to the folder just left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Threading;

namespace Wallpaper_Animator
{
    /// <summary>
    /// Interaktionslogik für Project_Explorer.xaml
    /// </summary>
    public partial class Project_Explorer : Window
    {
        /// <summary>
        /// Absolute path of the chosen project folder; it stays empty unless the dialog ends with
        /// DialogResult true.
        /// </summary>
        public string result = "";
        /// <summary>
        /// Subfolders of the shown folder in GetDirectories order. Tile i belongs to folders[i],
        /// which SelectElement relies on.
        /// </summary>
        private string[] folders;
        private string path;

        private Button backButton;

        private int imagesPerRow, numberOfRows;

        /// <summary>
        /// Sets the shared tile size to 150 by 150 before the first layout, because loadPreviews
        /// sizes the grid from Overview.imageX and imageY. An empty path starts at the projects
        /// folder.
        /// </summary>
        public Project_Explorer(string scrollIntoView = "", string path = "")
        {
            InitializeComponent();
            Overview.imageX = 150;
            Overview.imageY = 150;

            if(path=="")
                path = MainWindow.rootFolder + MainWindow.projectFolder;
            loadPreviews(scrollIntoView, path);
        }

        private void loadPreviews(string scrollIntoView, string path)
        {
            List<string> imagePaths = new List<string>();

            ImagePreview.Children.Clear();
            ImagePreview.RowDefinitions.Clear();
            ImagePreview.ColumnDefinitions.Clear();

            this.path = path;
            folders = Directory.GetDirectories(path);

            if (scrollIntoView == "")
                Scroller.ScrollToVerticalOffset(0);

            // For example, a grid 800 wide with 150-pixel tiles holds 5 tiles per row.
            imagesPerRow = (int)Math.Floor(ImagePreview.Width / Overview.imageX);
            // Each row takes the tile height plus 50, less 12 overall; for example 12 folders in
            // rows of 5 make 3 rows, so 3 * 200 - 12 = 588. With no folders the height is 0.
            ImagePreview.Height = Math.Max(Math.Ceiling((double)folders.Length / imagesPerRow) * (Overview.imageY + Overview.textSpaceSize) - 12, 0);
            // With the height of 588 from the example above and imageY 150, this gives 3 rows.
            numberOfRows = (int)Math.Floor(ImagePreview.Height / Overview.imageY);
            Overview.addGridRowsAndColumns(ImagePreview, imagesPerRow, numberOfRows, true);


            //Loading Preview + Name + configframe
            for (int i = 0; i < folders.Length; i++)
            {
                string imagePath = "";
                // A project folder shows the preview named in its config.json, and a folder that
                // is empty or has subfolders shows the folder symbol. Any other folder gets an
                // empty image path.
                if (FileManager.checkForFile(folders[i] + "/config.json"))
                {
                    var data = FileManager.readJsonFile(folders[i] + "/config.json");
                    // The stored preview is relative to the root, so the root is put back in
                    // front.
                    imagePath = MainWindow.rootFolder + data["Preview"];
                }
                else
                {
                    if(Directory.GetFiles(folders[i]).Length==0||Directory.GetDirectories(folders[i]).Length!=0)
                        imagePath = MainWindow.rootFolder + "/src/FolderSymbol.png";
                }
                imagePaths.Add(imagePath);


                Image preview = new Image();
                preview.Width = Overview.imageX;
                preview.Height = Overview.imageY;
                preview.VerticalAlignment = VerticalAlignment.Center;
                preview.HorizontalAlignment = HorizontalAlignment.Center;


                // The name is the text after the last backslash, so C:\App\Projects\Rain gives
                // Rain.
                string name = folders[i].Substring(folders[i].LastIndexOf("\\") + 1, folders[i].Length - folders[i].LastIndexOf("\\") - 1);
                TextBlock projectName = Overview.CreateStandardTextBlock(Overview.imageX, 0, name, VerticalAlignment.Bottom, HorizontalAlignment.Center,null,new Thickness(0,0,0,5),15);
                projectName.MaxHeight = Overview.imageY / 3;

                // The button covers the whole tile and is made invisible, so clicks on the picture
                // reach SelectElement; a right click goes to Overview.OpenInExplorer.
                Button highlight = Overview.CreateStandardButton(Overview.imageX, Overview.imageY, SelectElement, "",VerticalAlignment.Center,HorizontalAlignment.Center,null,imagePath,20);
                highlight.Opacity = 0;
                highlight.PreviewMouseRightButtonUp += Overview.OpenInExplorer;


                // Tile i goes to column i % imagesPerRow and row i / imagesPerRow, so with 5 per
                // row tile 7 lands in row 1, column 2; SelectElement reverses this.
                Grid.SetColumn(preview, i % imagesPerRow);
                Grid.SetRow(preview, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(preview);

                Grid.SetColumn(projectName, i % imagesPerRow);
                Grid.SetRow(projectName, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(projectName);

                Grid.SetColumn(highlight, i % imagesPerRow);
                Grid.SetRow(highlight, (int)Math.Floor((double)i / imagesPerRow));
                ImagePreview.Children.Add(highlight);


                // Scrolls to the row of the folder that was just left, with the same row height of
                // imageY + textSpaceSize as above.
                if (scrollIntoView!="" && projectName.Text.Equals(scrollIntoView))
                    Scroller.ScrollToVerticalOffset((i/imagesPerRow)*(Overview.imageY+Overview.textSpaceSize));
            }

            //BackButton
            if(MainWindow.rootFolder+MainWindow.projectFolder!=path)
            {
                // Outside the projects folder a single Back button is kept and only its Tag is
                // moved to the shown folder; at the projects folder the button is removed.
                if(backButton==null)
                {
                    backButton=Overview.CreateStandardButton(80,32, Back, "Back",VerticalAlignment.Bottom,HorizontalAlignment.Center,new Thickness(0,0,0,10),path,20);
                    MainOverviewGrid.Children.Add(backButton);
                }
                else
                {
                    backButton.Tag = path;
                }
            }
            else
            {
                if(backButton!=null)
                {
                    MainOverviewGrid.Children.Remove(backButton);
                    backButton = null;
                }
            }

            // The image paths are passed in tile order together with the row width.
            ImageLoader.Start(ImagePreview, imagePaths.ToArray(), imagesPerRow);
        }


        private void SelectElement(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // row * imagesPerRow + column gives back the index i used when the tile was placed, as
            // long as the grid width hasn't changed since.
            int imagesPerRow = (int)Math.Floor(ImagePreview.Width / Overview.imageX);
            string clickedProjectFolder = folders[(int)button.GetValue(Grid.RowProperty) * imagesPerRow + (int)button.GetValue(Grid.ColumnProperty)];
            // Called before the grid may be rebuilt or the window closes.
            ImageLoader.StopAnimatedPreview(null, null);
            CompletePath.Text = TrimPath(FileManager.getRelativePath(clickedProjectFolder));

            // A folder with subfolders and no files is opened, and a folder with config.json is
            // returned as the result. A click on any other folder only updates the shown path.
            if (Directory.GetDirectories(clickedProjectFolder).Length != 0 && Directory.GetFiles(clickedProjectFolder).Length==0)
            {
                loadPreviews("", clickedProjectFolder);
            }
            else if (File.Exists(clickedProjectFolder + "\\config.json"))
            {
                DialogResult = true;
                result = clickedProjectFolder;
                Close();
            }
        }

        private void Back(object sender, RoutedEventArgs e)
        {
            // Tag holds the folder being left. Its last segment becomes the name to scroll to, and
            // the part before the last backslash becomes the folder to show. If that folder no
            // longer contains the projects folder name, the projects folder is shown instead.
            string path = (sender as Button).Tag as string;
            string scrollIntoView = path.Substring(path.LastIndexOf("\\")+1,path.Length-path.LastIndexOf("\\")-1);
            path = path.Substring(0,path.LastIndexOf("\\"));
            CompletePath.Text = FileManager.getRelativePath(path);
            if(!path.Contains(MainWindow.projectFolder))
                path = MainWindow.rootFolder + MainWindow.projectFolder;
            loadPreviews(scrollIntoView, path);
        }

        /// <summary>
        /// Drops characters from the front of the hidden InvisibleBox text until it fits the box's
        /// width. It then swaps the first two remaining characters for "...", so a long path keeps
        /// its end and the dots take the place of its start.
        /// </summary>
        private string TrimPath(string path)
        {
            InvisibleBox.Text = path;
            if (!IsTextTrimmed(InvisibleBox))
                return path;

            while (IsTextTrimmed(InvisibleBox))
            {
                InvisibleBox.Text = InvisibleBox.Text.Substring(1, InvisibleBox.Text.Length - 1);
            }

            return "..." + InvisibleBox.Text.Substring(2, InvisibleBox.Text.Length - 2);
        }

        /// <summary>
        /// Measures the full text with the block's font and compares it with the width left after
        /// padding. Width has to be set, since an unset Width is NaN and the comparison is then
        /// false.
        /// </summary>
        private static bool IsTextTrimmed(TextBlock textBlock)
        {
            // Create typeface from original textblock
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

            // Create formattedtext (notice that we substract the left and right paddings of original textblock).
            var formattedText = new FormattedText(
                textBlock.Text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);

            // At last return true if calculated formattedtext is wider than textblock
            return (formattedText.Width > textBlock.Width - textBlock.Padding.Left - textBlock.Padding.Right);
        }
    }
}
