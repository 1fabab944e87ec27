/*
 * An ItemsControl that wraps each item in a generated container and gives that container the
 * control's ItemTemplate, styled by a theme style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.ModernUI.Ribbon.Windows.Controls
{
    public class ModernRibbonTab : ItemsControl
    {
        static ModernRibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernRibbonTab), new FrameworkPropertyMetadata(typeof(ModernRibbonTab)));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Returning false forces a generated container even for UIElement items, so the
            // ContentPresenter cast below always applies.
            return false;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ((ContentPresenter)element).ContentTemplate = this.ItemTemplate;
        }
    }
}
