using System.Windows;
using DriverInstaller.Model;

namespace DriverInstaller.View.Windows
{
    /// <summary>
    /// Asks the user about a message; Result is true for OK or Retry.
    /// </summary>
    public partial class ConfirmWindow : System.Windows.Window
    {
        public bool Result { get; private set; }

        public ConfirmWindow(ButtonType buttonType, string message)
        {
            InitializeComponent();
            MessageText.Text = message;
            OkBtn.Visibility = buttonType == ButtonType.Ok ? Visibility.Visible : Visibility.Collapsed;
            RetryBtn.Visibility = buttonType == ButtonType.RetryCancel ? Visibility.Visible : Visibility.Collapsed;
            CancelBtn.Visibility = RetryBtn.Visibility;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
