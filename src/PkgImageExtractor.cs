namespace Wallpaper_Animator
{
    public static class PkgImageExtractor
    {
        public static MainWindow mainWindow;
    }
}
