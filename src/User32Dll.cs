/*
 * Wraps the Win32 MessageBox call. The msg overloads all lead to the native call, and error and
 * input_yes_no add the main window as owner and keep the box topmost.
 */
using System;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Wallpaper_Animator
{
    static class User32Dll
    {
        /// <summary>
        /// The flags combine with bitwise OR; for example, MB_OK | MB_ICONERROR | MB_TOPMOST gives
        /// 0x00040010.
        /// </summary>
        const uint MB_OK = 0x00000000;
        const uint MB_YESNO = 0x00000004;
        const uint MB_ICONERROR = 0x00000010;
        const uint MB_TOPMOST = 0x00040000;
        const int IDYES = 6;
        const int IDNO = 7;

        [DllImport("user32.dll")]
        private static extern int MessageBox(IntPtr hWnd, String message, string caption, uint type);

        public static int msg(IntPtr hWnd, String message, string caption, uint type)
        {
            return MessageBox(hWnd, message, caption, type);
        }

        public static void msg(string message)
        {
            // IntPtr.Zero shows the box with no owner window.
            msg(IntPtr.Zero, message, "Message", MB_OK);
        }

        public static void msg(int message)
        {
            msg(message.ToString());
        }

        public static void msg(double message)
        {
            msg(message.ToString());
        }

        public static void error(string message, bool endProgram = true, string exception = "The program run into an exception")
        {
            msg(MainWindow.mainWindowHandle, message, "Error", (MB_OK | MB_ICONERROR | MB_TOPMOST));
            // MessageBox blocks, so the exception is thrown only after the user closes the box.
            if (endProgram) throw new Exception(exception);
        }

        public static bool input_yes_no(string message, string caption = "Are you sure?")
        {
            int result = msg(MainWindow.mainWindowHandle, message, caption, (MB_YESNO | MB_TOPMOST));
            // Any other return, such as IDNO, or 0 when the call fails, yields false.
            if (result == IDYES)
            {
                return true;
            } else
            {
                return false;
            }
        }


    }
}
