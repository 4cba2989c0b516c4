using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace Wallpaper_Animator
{
    /// <summary>
    /// Loads preview images into a grid a few at a time on a dispatcher timer so the UI stays
    /// responsive; all state is static, so only one load runs at once.
    /// </summary>
    public static class ImageLoader
    {
        public static string[] paths;
        public static Grid grid;
        public static DispatcherTimer timer;
        private static int counter;

        /// <summary>
        /// Child count captured at start; a different count later means the grid was rebuilt, and
        /// loading restarts with the new count.
        /// </summary>
        public static int numberOfChildren;
        public static int imagesPerRow;

        public static void Start(Grid _grid, string[] _paths, int _imagesPerRow)
        {
            // A new start replaces any running load, so the old timer is stopped first and the
            // new load begins at the first path.
            if (timer != null)
            {
                timer.Stop();
                System.Threading.Thread.Sleep(100);
            }
            counter = 0;

            grid = _grid;
            // The grid is expected to hold three children per path, with the image at index
            // counter * 3 and its button at counter * 3 + 2.
            numberOfChildren = grid.Children.Count;
            paths = _paths;
            imagesPerRow = _imagesPerRow;
            // With no paths there is nothing to load, so no timer is started.
            if (paths.Length == 0)
                return;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(50);
            // Runs on the UI thread, so children can be touched directly.
            timer.Tick += LoadAsync;
            timer.Start();
        }

        /// <summary>
        /// Each tick loads up to imagesPerRow images, then returns until the next 50 ms tick.
        /// </summary>
        public static void LoadAsync(object sender, EventArgs e)
        {
            //try catch because sometimes child is remove during loop
            try
            {
                for (int i = 0; i < imagesPerRow; i++)
                {
                    // Restarts from the first image with the grid's new count when the grid
                    // changed; stops when the path list no longer holds three children per path.
                    if (grid.Children.Count != numberOfChildren || paths.Length != numberOfChildren / 3)
                    {
                        numberOfChildren = grid.Children.Count;
                        Stop(restart: paths.Length == numberOfChildren / 3);
                        return;
                    }

                    if (grid.Children[counter * 3].GetType() == typeof(Image))
                    {
                        LoadImageAsync(grid, paths[counter], counter * 3);
                        counter++;
                    }
                    else
                    {
                        // The slot is skipped before the error is shown, so the load goes on with
                        // the next one.
                        counter++;
                        User32Dll.error("Preview image could not be loaded", endProgram: false);
                    }

                    if (counter >= paths.Length)
                    {
                        Stop();
                        return;
                    }

                }
            }
            catch (ArgumentOutOfRangeException)
            {
                Stop(restart: true);
            }

        }

        private static void LoadImageAsync(Grid grid, string imagePath, int index)
        {
            Image image = grid.Children[index] as Image;
            // An empty path leaves only this image blank; the load goes on with the next one.
            if (imagePath == "")
            {
                return;
            }
            if (!File.Exists(imagePath))
            {
                imagePath = MainWindow.rootFolder + "\\src\\PreviewMissing.png";
            }

            try
            {
                // Videos get no bitmap; the image keeps whatever source it had.
                if (!imagePath.EndsWith(".mp4"))
                {
                    image.Source = new BitmapImage(new Uri(imagePath));
                }
                // Only GIFs animate on hover; the path and image index travel in the button's
                // DataContext.
                if (imagePath.EndsWith(".gif"))
                {
                    Button button = grid.Children[index + 2] as Button;
                    button.DataContext = new object[] { imagePath, index };
                    // A restarted load loads the same button again, so the handlers are removed
                    // first and never run twice.
                    button.MouseEnter -= AnimatePreview;
                    button.MouseLeave -= StopAnimatedPreview;
                    button.MouseEnter += AnimatePreview;
                    button.MouseLeave += StopAnimatedPreview;
                }

            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine("Exception in loadImageAsync");
            }
        }

        /// <summary>
        /// With restart the timer keeps its handlers and begins again from the first image;
        /// otherwise the timer and any running preview are dropped.
        /// </summary>
        private static void Stop(bool restart = false)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.IsEnabled = false;
                if (!restart)
                {
                    if (animator != null)
                    {
                        animator.Dispose();
                        animator = null;
                    }
                    timer = null;
                }
                else
                {
                    timer.Start();
                }

            }
            // Reset in both cases so the next pass starts at the first path.
            counter = 0;
        }

        #region animated preview images
        /// <summary>
        /// Only one preview animates at a time.
        /// </summary>
        private static GifAnimator animator = null;
        private static void AnimatePreview(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Button button = sender as Button;
            string gifPath = (button.DataContext as object[])[0] as string;
            // Index 1 of the DataContext is the grid index of the preview image.
            animator = new GifAnimator(gifPath, grid.Children[(int)(button.DataContext as object[])[1]] as Image, true);
            // Stops the animation if the button leaves the tree while hovered.
            button.Unloaded += StopAnimatedPreview;
        }

        /// <summary>
        /// Accepts null sender and args so it can be called directly; does nothing when no preview
        /// is running.
        /// </summary>
        public static void StopAnimatedPreview(object sender, RoutedEventArgs e)
        {
            if (animator == null)
            {
                return;
            }
            if (e != null)
            {
                e.Handled = true;
            }

            animator.Dispose();
            animator = null;

            if (sender == null)
            {
                return;
            }
            (sender as Button).Unloaded -= StopAnimatedPreview;
        }
        #endregion

    }
}
