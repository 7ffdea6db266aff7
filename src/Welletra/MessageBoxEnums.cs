using System.Windows.Forms;

namespace Welletra
{
    /// <summary>
    /// The image CMessageBox shows beside its text.
    /// </summary>
    public enum enumMessageIcon
    {
        Error,
        Information,
        Question,
        Warning
    }

    /// <summary>
    /// The set of buttons CMessageBox shows.
    /// </summary>
    public enum enumMessageButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// Raised by TextBoxPrompt when Enter is pressed in it.
    /// </summary>
    public delegate void KeyEnterPressedEventHandler(object sender, KeyPressEventArgs e);
}
