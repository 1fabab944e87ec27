/*
 * Defines a ribbon button, built on RepeatButton, whose appearance comes from a theme style. It
 * exposes a base and an accent brush-and-style pair, plus AccentToBack and IsActive flags, as
 * dependency properties so that templates can bind and trigger on them. The static constructor
 * registers every property and redirects the default style key, and the class itself stores values
 * without acting on them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Dordetec.ModernUI.Ribbon.Windows.Controls
{
    public class ModernRibbonButton : RepeatButton
    {
        /// <summary>
        /// These fields are assigned in the static constructor, which runs before any instance
        /// exists, so the wrappers below never see an unregistered property.
        /// </summary>
        public static readonly DependencyProperty BaseFillProperty;
        public static readonly DependencyProperty BaseImageProperty;
        public static readonly DependencyProperty AccentFillProperty;
        public static readonly DependencyProperty AccentImageProperty;
        public static readonly DependencyProperty AccentToBackProperty;
        public static readonly DependencyProperty IsActiveProperty;

        public SolidColorBrush BaseFill
        {
            // BaseFill was registered without metadata, so an unset value is null, and this cast
            // then returns null instead of throwing.
            get { return (SolidColorBrush)GetValue(BaseFillProperty); }
            set { SetValue(BaseFillProperty, value); }
        }
        public Style BaseImage
        {
            get { return (Style)GetValue(BaseImageProperty); }
            set { SetValue(BaseImageProperty, value); }
        }
        public SolidColorBrush AccentFill
        {
            get { return (SolidColorBrush)GetValue(AccentFillProperty); }
            set { SetValue(AccentFillProperty, value); }
        }
        public Style AccentImage
        {
            get { return (Style)GetValue(AccentImageProperty); }
            set { SetValue(AccentImageProperty, value); }
        }
        public bool AccentToBack
        {
            // Unboxing needs a non-null value, so the registration supplies
            // PropertyMetadata(false) to make an unset flag read as false.
            get { return (bool)GetValue(AccentToBackProperty); }
            set { SetValue(AccentToBackProperty, value); }
        }
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        static ModernRibbonButton()
        {
            BaseFillProperty = DependencyProperty.Register("BaseFill", typeof(SolidColorBrush), typeof(ModernRibbonButton));
            BaseImageProperty = DependencyProperty.Register("BaseImage", typeof(Style), typeof(ModernRibbonButton));

            AccentFillProperty = DependencyProperty.Register("AccentFill", typeof(SolidColorBrush), typeof(ModernRibbonButton));
            AccentImageProperty = DependencyProperty.Register("AccentImage", typeof(Style), typeof(ModernRibbonButton));
            AccentToBackProperty = DependencyProperty.Register("AccentToBack", typeof(bool), typeof(ModernRibbonButton), new PropertyMetadata(false));

            IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(ModernRibbonButton), new PropertyMetadata(false));

            // Makes WPF look up the implicit theme style keyed by this type instead of the
            // RepeatButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernRibbonButton), new FrameworkPropertyMetadata(typeof(ModernRibbonButton)));
        }
    }
}
