// Stand-in for Xceed.Wpf.Toolkit.SingleUpDown: a text box holding a nullable float Value, which follows
// the text when it parses and is written back as text when set.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class SingleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(float?), typeof(SingleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public float? Value
        {
            get => (float?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (SingleUpDown)d;
            // Text is parsed and written in the invariant culture. Xceed's control uses its
            // CultureInfo property, which defaults to the current culture.
            var text = ((float?)e.NewValue)?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            if (box.Text != text && !(float.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var current) && current == (float?)e.NewValue))
                box.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (float.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) Value = value;
        }
    }
}
