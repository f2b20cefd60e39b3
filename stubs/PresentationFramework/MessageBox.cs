// Stand-in for WPF's System.Windows.MessageBox (no WPF outside Windows): prints the message to
// standard error and answers the default button, OK, or No for a Yes/No question.
using System;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.Error.WriteLine("[MessageBox] " + caption + ": " + messageBoxText);
            return button == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.OK;
        }
    }
}
