using System.Windows;
using System.Windows.Controls;

namespace Stingray.PropertyEditor
{
    /// <summary>
    /// Class to allow different DataTemplate being used for null and non-null.
    /// </summary>
    public class NullOrEmptyLabelTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The DataTemplate for null value.
        /// </summary>
        public DataTemplate NullOrEmptyTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for non-null value.
        /// </summary>
        public DataTemplate NonNullOrEmptyTemplate { get; set; }

        /// <summary>
        /// Selects the DataTemplate for the property based on whether or not the label is null or empty.
        /// </summary>
        /// <param name="item">The propert to select data template for.</param>
        /// <param name="container">The Dependency container.</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item that is not a PropertyConsensus gets the base choice, so this selector can
            // sit on a mixed list without throwing.
            var property = item as PropertyConsensus;
            if (property == null)
            {
                return base.SelectTemplate(item, container);
            }

            // A null label and an empty label both pick the same template, because
            // string.IsNullOrEmpty treats them alike.
            if (string.IsNullOrEmpty(property.PropertyDescriptor.Label))
            {
                // If a template property was never set, this falls back to the base selector
                // instead of returning null.
                return NullOrEmptyTemplate ?? base.SelectTemplate(item, container);
            }
            else
            {
                return NonNullOrEmptyTemplate ?? base.SelectTemplate(item, container);
            }
        }
    }
}
