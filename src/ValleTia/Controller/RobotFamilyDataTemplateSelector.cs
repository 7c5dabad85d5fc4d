/*
 * Picks the template for items of a WPF list. RobotFamily items get a horizontal row built in
 * code, holding a 32 by 32 image and the family's DisplayName. Anything else falls back to the
 * default selection. The image binds to the family's Variants, and the nested converter turns that
 * collection into the first variant's ImageSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValleTia.Controller
{
    /// <summary>
    /// Shows a robot family in the family list of ReplaceRobotWindow as the picture of its first
    /// variant beside the family name. Other items get the default template.
    /// </summary>
    public class RobotFamilyDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Built on first use and then reused for every family item.
        /// </summary>
        private DataTemplate _familyTemplate;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is RobotFamily))
            {
                return base.SelectTemplate(item, container);
            }

            return _familyTemplate ?? (_familyTemplate = CreateFamilyTemplate());
        }

        private static DataTemplate CreateFamilyTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var image = new FrameworkElementFactory(typeof(Image));
            // A fixed 32 by 32 size keeps rows the same height whether or not a picture is found.
            image.SetValue(FrameworkElement.WidthProperty, 32.0);
            image.SetValue(FrameworkElement.HeightProperty, 32.0);
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            image.SetBinding(Image.SourceProperty, new Binding("Variants") { Converter = new FirstVariantImageConverter() });
            panel.AppendChild(image);

            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            text.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
            panel.AppendChild(text);

            // Sealing freezes the template so the one cached instance can be shared by every row.
            var template = new DataTemplate(typeof(RobotFamily)) { VisualTree = panel };
            template.Seal();
            return template;
        }

        /// <summary>
        /// Gives the picture of the first variant; a family without variants shows none.
        /// </summary>
        private class FirstVariantImageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A value that is not a RobotVariant sequence, an empty sequence, or a null first
                // variant all give null, which shows an empty image.
                return (value as IEnumerable<RobotVariant>)?.FirstOrDefault()?.ImageSource;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding only reads, so converting back is never supported.
                throw new NotSupportedException();
            }
        }
    }
}
