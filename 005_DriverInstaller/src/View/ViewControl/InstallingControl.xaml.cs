using System.Windows.Controls;
using System.Windows.Input;
using DriverInstaller.ViewModel;

namespace DriverInstaller.View.ViewControl
{
    /// <summary>
    /// Shows the download and install progress of an InstallingViewModel.
    /// </summary>
    public partial class InstallingControl : UserControl
    {
        public InstallingControl()
        {
            InitializeComponent();
        }

        private void AdPicture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            InstallingViewModel viewModel = DataContext as InstallingViewModel;
            if (viewModel != null)
            {
                viewModel.AdClick();
            }
        }
    }
}
