using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Modal colour picker. It opens at CurrentColor; after ShowDialog returns true,
    /// SelectedColor holds the chosen colour with CurrentColor's alpha.
    /// </summary>
    public class ColorSelectionDialog
    {
        public Window Owner { get; set; }
        public Color CurrentColor { get; set; } = Colors.White;
        public Color SelectedColor { get; private set; }

        public bool? ShowDialog()
        {
            using var dlg = new System.Windows.Forms.ColorDialog
            {
                FullOpen = true,
                Color = System.Drawing.Color.FromArgb(CurrentColor.R, CurrentColor.G, CurrentColor.B)
            };
            // The owner window's handle keeps the picker modal to it.
            var owner = new OwnerHandle(Owner == null ? System.IntPtr.Zero : new WindowInteropHelper(Owner).Handle);
            if (dlg.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK) return false;
            SelectedColor = Color.FromArgb(CurrentColor.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
            return true;
        }

        private sealed class OwnerHandle(System.IntPtr handle) : System.Windows.Forms.IWin32Window
        {
            public System.IntPtr Handle => handle;
        }
    }
}
