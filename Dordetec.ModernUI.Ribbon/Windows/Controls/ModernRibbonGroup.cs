/*
 * A ribbon group control that holds child items as an ItemsControl and carries a string Header;
 * its look comes from a theme style keyed by the type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.ModernUI.Ribbon.Windows.Controls
{
    public class ModernRibbonGroup : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty;

        static ModernRibbonGroup()
        {
            // Header defaults to an empty string rather than null, so templates can show it
            // without a null check.
            HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(ModernRibbonGroup),
                new PropertyMetadata(""));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ModernRibbonGroup), new FrameworkPropertyMetadata(typeof(ModernRibbonGroup)));
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
