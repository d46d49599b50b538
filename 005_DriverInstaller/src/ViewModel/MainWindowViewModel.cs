/*
 * View model behind MainWindow. It keeps the install data and the sender's handle, and it shows
 * the installing screen by placing a new InstallingControl in CurrVM. It also reports failure back
 * to the sender through ContactWithSender.
 */
namespace DriverInstaller.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using DriverInstaller.Model;
    using DriverInstaller.Utilities;
    using DriverInstaller.View.ViewControl;
    using ToolsHelper.SysLog;

    public class MainWindowViewModel : ViewModelBase
    {
        public MainWindow WindowObject;//MainWindow对象

        private InstallModel _driverData;//驱动数据模型

        private UserControl _currVM;

        private long _senderWindowIntper;
        /// <summary>
        /// 当前ViewModel类
        /// </summary>
        public UserControl CurrVM
        {
            get
            {
                return this._currVM;
            }
            set
            {
                this._currVM = value;
                // Raising the change lets the window's binding swap in the new control.
                this.OnPropertyChanged("CurrVM");
            }
        }

        /// <summary>
        /// 安装调用程序的信号标识
        /// </summary>
        public long SenderWindowIntper
        {
            set { _senderWindowIntper = value; }
            get { return _senderWindowIntper; }
        }




        #region constructor
        /// <summary>
        /// 创建主窗口的ViewModel
        /// </summary>
        /// <param name="window"></param>
        /// <param name="installModel"></param>
        public MainWindowViewModel(MainWindow window, InstallModel installModel)
        {
            // The handle comes from the install model, so the failure message goes to the window
            // that started the install.
            this.SenderWindowIntper = installModel.WindowIntper;
            this.WindowObject = window;
            this._driverData = installModel;
            
        }
        #endregion


        /// <summary>
        /// 发送失败信号
        /// </summary>
        public void SendErrorMsg()
        {
            try
            {
                // Sends "install_failed" to the sender handle; a failure to send is only logged
                // and never reaches the caller.
                ContactWithSender.SendMessage("", this.SenderWindowIntper, "install_failed");
            }
            catch (System.Exception ex)
            {

                LogMessager.WriteInfo("Install driver exception:" + ex.Message);
            }

        }
        /// <summary>
        /// 显示安装中界面
        /// </summary>
        public void ShowInstalling()
        {

            // Invoke runs the block on the UI thread and waits for it, so the controls are built
            // on the thread that owns them even when this is called from another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //显示安装中界面
                InstallingViewModel iViewModel = new InstallingViewModel(_driverData);
                InstallingControl installingView = new InstallingControl();
                installingView.DataContext = iViewModel;
                CurrVM = installingView;
            }));
        }
    }
}
