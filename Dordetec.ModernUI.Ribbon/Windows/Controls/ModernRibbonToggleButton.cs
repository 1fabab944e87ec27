/*
 * A ribbon toggle button that keeps ToggleButton's checked state and click handling and adds the
 * same base and accent image slots, fill brushes and AccentToBack flag as ModernRibbonImage. All
 * five are plain dependency properties for the default style keyed to this type to bind to. The
 * class itself draws nothing.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Dordetec.ModernUI.Ribbon.Windows.Controls
{
    public class ModernRibbonToggleButton : ToggleButton
    {
        public static readonly DependencyProperty BaseFillProperty;
        public static readonly DependencyProperty BaseImageProperty;
        public static readonly DependencyProperty AccentFillProperty;
        public static readonly DependencyProperty AccentImageProperty;
        public static readonly DependencyProperty AccentToBackProperty;

        static ModernRibbonToggleButton()
        {
            // Unlike ModernRibbonImage, the fill brushes get no default value here, so BaseFill
            // and AccentFill read as null until a style or caller sets them.
            BaseFillProperty = DependencyProperty.Register(nameof(BaseFill), typeof(SolidColorBrush),
                typeof(ModernRibbonToggleButton));
            BaseImageProperty = DependencyProperty.Register(nameof(BaseImage), typeof(Style),
                typeof(ModernRibbonToggleButton));
            AccentFillProperty = DependencyProperty.Register(nameof(AccentFill), typeof(SolidColorBrush),
                typeof(ModernRibbonToggleButton));
            AccentImageProperty = DependencyProperty.Register(nameof(AccentImage), typeof(Style),
                typeof(ModernRibbonToggleButton));
            // AccentToBack is the only property with explicit metadata; its false default keeps
            // the getter's unboxing cast valid before any value is set.
            AccentToBackProperty = DependencyProperty.Register(nameof(AccentToBack), typeof(bool),
                typeof(ModernRibbonToggleButton), new PropertyMetadata(false));

            // This points the default style lookup at this type, so the button does not fall back
            // to the plain ToggleButton theme style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ModernRibbonToggleButton), new FrameworkPropertyMetadata(typeof(ModernRibbonToggleButton)));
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
