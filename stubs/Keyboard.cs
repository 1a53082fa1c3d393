// Stand-in for WPF's keyboard (PresentationCore) on systems without WPF: Modifiers reads the modifier
// keys that the X server holds down, through libX11, and answers None where no display opens.
using System;
using System.Runtime.InteropServices;

namespace System.Windows.Input
{
    public static class Keyboard
    {
        public static ModifierKeys Modifiers
        {
            get
            {
                IntPtr display = XOpenDisplay(null);
                if (display == IntPtr.Zero) return ModifierKeys.None;
                XQueryPointer(display, XDefaultRootWindow(display), out _, out _, out _, out _, out _, out _, out uint mask);
                XCloseDisplay(display);
                // Only Shift, Control and Alt are reported here. The Windows flag is never set,
                // unlike WPF, whose Keyboard.Modifiers also reports a held Windows key.
                ModifierKeys modifiers = ModifierKeys.None;
                if ((mask & ShiftMask) != 0) modifiers |= ModifierKeys.Shift;
                if ((mask & ControlMask) != 0) modifiers |= ModifierKeys.Control;
                if ((mask & Mod1Mask) != 0) modifiers |= ModifierKeys.Alt;
                return modifiers;
            }
        }

        private const uint ShiftMask = 1, ControlMask = 4, Mod1Mask = 8;

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string displayName);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
            out int rootX, out int rootY, out int winX, out int winY, out uint mask);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
