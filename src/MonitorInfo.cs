/*
 * Sequential value types holding a monitor's full and work-area rectangles, a size field and
 * flags.
 */
namespace Wallpaper_Animator
{
    struct Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
    struct MonitorInfo
    {
        public uint size;
        public Rect monitor;
        public Rect work;
        public uint flags;
    }
}
