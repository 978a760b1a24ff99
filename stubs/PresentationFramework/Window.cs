// Plain stand-in for WPF (PresentationFramework), which does not run here: it lets Mono load
// GraphService, whose signatures name System.Windows.Window. No window is ever shown.
using System;

namespace System.Windows
{
    public class Window
    {
    }
}

namespace System.Windows.Interop
{
    public class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        public IntPtr Handle { get; } = IntPtr.Zero;
    }
}
