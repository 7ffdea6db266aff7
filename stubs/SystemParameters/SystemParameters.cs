// Stand-in for WPF's System.Windows.SystemParameters (PresentationFramework), which Mono does not
// have. It holds only the two members CMessageBox reads and takes them from the primary screen's
// bounds in pixels, which match WPF's device-independent units at 96 DPI.
namespace System.Windows
{
    public static class SystemParameters
    {
        public static double PrimaryScreenWidth
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width; }
        }

        public static double PrimaryScreenHeight
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height; }
        }
    }
}
