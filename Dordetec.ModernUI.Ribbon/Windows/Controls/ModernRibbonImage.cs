/*
 * A templated ribbon image control with two image slots, a base and an accent, each given as a
 * Style and paired with a solid fill brush, plus an AccentToBack flag. The class holds no logic.
 * Its visual tree, and how these values are used, come from the default style found through the
 * type key set in the static constructor, and that style reads these dependency properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dordetec.ModernUI.Ribbon.Windows.Controls
{
    public class ModernRibbonImage : Control
    {
        public static readonly DependencyProperty BaseFillProperty;
        public static readonly DependencyProperty BaseImageProperty;
        public static readonly DependencyProperty AccentFillProperty;
        public static readonly DependencyProperty AccentImageProperty;
        public static readonly DependencyProperty AccentToBackProperty;

        static ModernRibbonImage()
        {
            // Both fill brushes default to Transparent, so an unset fill paints nothing instead of
            // being null.
            BaseFillProperty = DependencyProperty.Register(nameof(BaseFill), typeof(SolidColorBrush),
                typeof(ModernRibbonImage), new PropertyMetadata(Brushes.Transparent));

            // The image styles have no default metadata, so they stay null until a style or caller
            // sets them.
            BaseImageProperty = DependencyProperty.Register(nameof(BaseImage), typeof(Style), typeof(ModernRibbonImage));

            AccentFillProperty = DependencyProperty.Register(nameof(AccentFill), typeof(SolidColorBrush),
                typeof(ModernRibbonImage), new PropertyMetadata(Brushes.Transparent));

            AccentImageProperty = DependencyProperty.Register(nameof(AccentImage), typeof(Style),
                typeof(ModernRibbonImage));

            AccentToBackProperty = DependencyProperty.Register(nameof(AccentToBack), typeof(bool),
                typeof(ModernRibbonImage), new PropertyMetadata(false));

            // Without this override, WPF would keep using the base Control's default style key
            // instead of looking up a style keyed by ModernRibbonImage.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ModernRibbonImage), new FrameworkPropertyMetadata(typeof(ModernRibbonImage)));
        }

        public SolidColorBrush BaseFill
        {
            get { return (SolidColorBrush) GetValue(BaseFillProperty); }
            set { SetValue(BaseFillProperty, value); }
        }

        public Style BaseImage
        {
            get { return (Style) GetValue(BaseImageProperty); }
            set { SetValue(BaseImageProperty, value); }
        }

        public SolidColorBrush AccentFill
        {
            get { return (SolidColorBrush) GetValue(AccentFillProperty); }
            set { SetValue(AccentFillProperty, value); }
        }

        public Style AccentImage
        {
            get { return (Style) GetValue(AccentImageProperty); }
            set { SetValue(AccentImageProperty, value); }
        }

        public bool AccentToBack
        {
            get { return (bool) GetValue(AccentToBackProperty); }
            set { SetValue(AccentToBackProperty, value); }
        }
    }
}
