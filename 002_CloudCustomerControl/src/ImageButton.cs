/*
 * A Button subclass that adds two bindable image properties, a normal image and a mouse-over
 * image, which a style can bind to; the class itself does not switch between them.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace Cloud.CustomerControl
{
    public class ImageButton : Button
    {
        /// <summary>
        /// Makes the button look up a default style keyed by ImageButton instead of taking on
        /// Button's look.
        /// </summary>
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(ImageButton),
                    new
                    FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        /// <summary>
        /// Both properties default to null and have no change callback, so setting one only stores
        /// its value.
        /// </summary>
        public static readonly DependencyProperty MouseOverImgSourceProperty = DependencyProperty.Register(
            "MouseOverImgSource", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));


        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }

            set
            {
                this.SetValue(ImageSourceProperty, value);
            }
        }

        public ImageSource MouseOverImgSource
        {
            get
            {
                return (ImageSource)GetValue(MouseOverImgSourceProperty);
            }

            set
            {
                this.SetValue(MouseOverImgSourceProperty, value);
            }
        }
    }
}
