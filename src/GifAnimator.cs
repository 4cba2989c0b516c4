using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Timers;

namespace Wallpaper_Animator
{
    /// <summary>
    /// Plays a GIF in a WPF Image by stepping through frames on a timer and converting each frame
    /// to a frozen BitmapSource.
    /// </summary>
    public class GifAnimator
    {
        private System.Drawing.Image gifImg;
        private FrameDimension dimension;
        private BitmapSource src;
        private int frameCount;
        private int frame;
        private System.Windows.Controls.Image imageRef;

        private float delay;

        /// <summary>
        /// Each animator has its own timer, so Dispose stops only this animator's frames.
        /// </summary>
        private System.Timers.Timer timer;

        public GifAnimator(string pathToGifFile, System.Windows.Controls.Image imageRef,bool startAnimationAsap = true)
        {

            this.imageRef = imageRef;

            gifImg = System.Drawing.Image.FromFile(pathToGifFile);

            //get dimension
            dimension = new FrameDimension(gifImg.FrameDimensionsList[0]);

            //number of frame
            frameCount = gifImg.GetFrameCount(dimension);


            // 0x5100 is the GDI+ FrameDelay property. Its first two bytes are the first frame's
            // delay in hundredths of a second, so bytes 5 and 0 give 50 ms. That one delay is used
            // for every frame.
            PropertyItem propItem = gifImg.GetPropertyItem(0x5100);
            delay = ((propItem.Value[0] + propItem.Value[1] * 256))*10;


            //first frame
            gifImg.SelectActiveFrame(dimension, 0);

            if(startAnimationAsap)
                startAnimationThread();
        }


        /// <summary>
        /// This runs on a timer thread, so the frame is picked here and the Image source is set
        /// through its dispatcher. A tick that comes while the last frame is still being drawn is
        /// skipped, so two pool threads never step the same image at once.
        /// </summary>
        private void animate(object sender, EventArgs e)
        {
            if (!Monitor.TryEnter(gifImg))
                return;
            try
            {
                if (frameCount == 0)
                    return;

                //show the next frame
                frame++;
                if (frame >= frameCount)
                {
                    frame = 0;
                }
                gifImg.SelectActiveFrame(dimension, frame);
                bool shouldInterrupt=false;
                imageRef.Dispatcher.Invoke(new Action(()=> {
                    try
                    {
                        imageRef.Source = ToBitmapImage(gifImg);
                    }
                    catch
                    {
                        Console.WriteLine("Animator ran into an Exception");
                        shouldInterrupt = true;
                    }
                }));

                if(shouldInterrupt)
                {
                    Dispose();
                }
            }catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Dispose();
            }
            finally
            {
                Monitor.Exit(gifImg);
            }

        }

        private BitmapImage ToBitmapImage(System.Drawing.Image image)
        {
            using (var memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                memoryStream.Seek(0, SeekOrigin.Begin);
                var bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.StreamSource = memoryStream;
                bitmapimage.EndInit();
                // Freezing lets the bitmap be used on the UI thread even though it was made on the
                // timer thread; OnLoad reads it fully before the stream is closed.
                bitmapimage.Freeze();
                return bitmapimage;
            }
        }

        public void startAnimationThread()
        {
            // A timer from an earlier start is disposed, so it can't keep running unreachable.
            timer?.Dispose();
            timer = new System.Timers.Timer();
            timer.Elapsed+=new System.Timers.ElapsedEventHandler(animate);
            // Timer does not accept an interval of 0, so a GIF with a delay of 0 is played at 100 ms a frame.
            timer.Interval = delay > 0 ? delay : 100;
            timer.Start();

        }

        public void Dispose()
        {
            // Disposing the timer also stops it; an animator made without auto-start has none.
            timer?.Dispose();
            gifImg.Dispose();
        }
    }
}
