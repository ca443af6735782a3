using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace FenraRia.UI
{
    /// <summary>
    /// Helper class with useful methods for getting 
    /// location of mouse.
    /// </summary>
    public class MouseUtilities
    {
        // Represents the Win32 structure that stores information about
        // a point. This is used by GetCursorPos.
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            /// <summary>
            /// Two sequential ints match the Win32 POINT layout that GetCursorPos fills.
            /// </summary>
            public int X;
            public int Y;
        };

        // Retrieves the cursor's position, in screen coordinates.
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        // Converts the screen coordinates of a specified point to the
        // client coordinates.
        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Returns the current position of the mouse pointer relative to the 
        /// specified visual object.
        /// </summary>
        /// <param name="relativeTo">Visual object used to establish 
        /// co-ordinate space for the mouse pointer position.</param>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point pt = new Win32Point();
            GetCursorPos(ref pt);
            // PointFromScreen maps screen pixels into relativeTo's space, including DPI scaling
            // and transforms. relativeTo must be attached to a PresentationSource, or WPF throws
            // InvalidOperationException.
            return relativeTo.PointFromScreen(new Point(pt.X, pt.Y));
        }
    }
}
