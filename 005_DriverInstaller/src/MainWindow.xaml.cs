/*
 * Code-behind for the installer's borderless window: the header drags the window, a button
 * minimizes it, and load and close are forwarded to the MainWindowViewModel set as DataContext. It
 * also switches the drop shadow on MainPanel between a stronger style while the window is active
 * and a fainter one while it is inactive.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DriverInstaller.ViewModel;

namespace DriverInstaller
{
    /// <summary>
    /// 用于安装驱动的辅助程序
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 发送者进程标识
        /// </summary>
        private long SenderWindowIntper;

        public bool InstallOk;

        // constructor.
        public MainWindow(long windowIntper)
        {
            // Keeps the handle given by the caller.
            this.SenderWindowIntper = windowIntper;
            InitializeComponent();
        }

        #region UI事件

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is down, which this handler ensures.
            DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent when the DataContext is not a MainWindowViewModel.
            MainWindowViewModel tmp = this.DataContext as MainWindowViewModel;
            //如果不能确保下载成功或者安装成功 则视为未成功
            if (tmp != null)
            {
                tmp.SendErrorMsg();
            }
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel tmp = this.DataContext as MainWindowViewModel;
            if (tmp != null)
            {
                // Switches the content to the installing screen; the DataContext must be set
                // before the window loads for this to happen.
                tmp.ShowInstalling();
            }
        }

        /// <summary>
        /// 设置阴影
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // In the normal state a zero margin is raised to 10 so the shadow has room to draw
            // around MainPanel.
            if (this.WindowState == WindowState.Normal && this.MainPanel.Margin == new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            this.MainPanel.Effect = CreateDropShadowEffect(true);
        }

        /// <summary>
        /// 设置阴影
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Normal && this.MainPanel.Margin == new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            this.MainPanel.Effect = CreateDropShadowEffect(false);
        }

        /// <summary>
        /// 创建窗口阴影的Effect
        /// </summary>
        public DropShadowEffect CreateDropShadowEffect(bool isActivated)
        {
            DropShadowEffect dropShadowEffect = new DropShadowEffect();
            dropShadowEffect.Color = Colors.Black;
            if (isActivated)
            {
                dropShadowEffect.BlurRadius = 8;
                dropShadowEffect.Opacity = 0.8;
            }
            else
            {
                dropShadowEffect.BlurRadius = 6;
                dropShadowEffect.Opacity = 0.6;
            }
            // A depth of 0 centers the shadow so it spreads evenly on all sides; only blur and
            // opacity differ between the two states.
            dropShadowEffect.ShadowDepth = 0;

            return dropShadowEffect;
        }

        #endregion UI事件
    }
}
