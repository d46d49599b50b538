/*
 * ViewModelBase实现了一些常规功能，如产生PropertyChanged事件用于通知绑定器调整绑定属性的值
 */

using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DriverInstaller.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        protected ViewModelBase()
        {
        }

        #region 公共属性

        /// <summary>
        /// 用于在界面上显示当前对象的字符串，由派生类重写
        /// </summary>
        public virtual string DisplayName { get; protected set; }
        #endregion // 公共属性

        #region Debugging
        /// <summary>
        /// 检查属性的合法性
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown when an invalid property name
        /// is passed to the VerifyPropertyName method.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        #endregion // Debugging

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 产生属性的变化事件属性
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion // INotifyPropertyChanged成员

        #region IDisposable成员

        /// <summary>
        /// 供派生类重写
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// 在owner对象不在需要绑定时，调用此函数解除事件关系，以避免引用泄漏
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        #endregion // IDisposable成员
    }
}
