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
            Loaded += InstallingControl_Loaded;
        }

        /// <summary>
        /// Once shown with its InstallingViewModel, hands it this view and the progress bar's width, and starts the install.
        /// </summary>
        private void InstallingControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InstallingViewModel viewModel = DataContext as InstallingViewModel;
            if (viewModel == null || viewModel.ViewControl == this)
            {
                return;
            }
            viewModel.ViewControl = this;
            viewModel.ProgressWidth = ProgressBarGrid.Width;
            viewModel.InitInstallEnvironmental();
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
