using System.Windows;

namespace StoriesApplication.GUI.Message;

/// <summary>
/// The program's message box: the message with an OK button, owned by the window that shows it.
/// </summary>
public static class fMessageOk
{
    public static void Show(Window owner, string message)
    {
        MessageBox.Show(owner, message, owner.Title, MessageBoxButton.OK);
    }
}
