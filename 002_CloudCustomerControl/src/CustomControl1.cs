/*
 * Registers the control's own type as its default style key, so a theme style supplies its
 * template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cloud.CustomerControl
{
    public class CustomControl1 : Control
    {
        static CustomControl1()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomControl1), new FrameworkPropertyMetadata(typeof(CustomControl1)));
        }
    }
}
