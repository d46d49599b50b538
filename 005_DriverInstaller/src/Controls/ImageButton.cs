using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriverInstaller.Controls
{
    /// <summary>
    /// A button drawn by its image.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, OnImageChanged));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageButton)d).Content = e.NewValue == null ? null : new Image { Source = (ImageSource)e.NewValue };
        }
    }
}
