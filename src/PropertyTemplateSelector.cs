/*
 * Chooses the WPF data template for one property row by checking the runtime type of the
 * descriptor carried by a PropertyConsensus item. SelectTemplate runs the descriptor through a
 * fixed chain of type tests, and the first test that matches decides the result. The template
 * properties are assigned by whoever configures the selector. If the matching template is unset,
 * the item is not a PropertyConsensus, or no test matches, the base DataTemplateSelector supplies
 * the result instead.
 */
using System.Windows;
using System.Windows.Controls;

namespace Stingray.PropertyEditor
{
    public class PropertyTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template stays null until it is assigned. A null template does not pass its
        /// descriptor on to a later check. Because of the ?? in SelectTemplate, that property type
        /// falls straight back to the base selector.
        /// </summary>
        public DataTemplate BooleanPropertyTemplate { get; set; }
        public DataTemplate ChoicePropertyTemplate { get; set; }
        public DataTemplate ColorPropertyTemplate { get; set; }
        public DataTemplate ExpandableDictPropertyTemplate { get; set; }
        public DataTemplate DictPropertyTemplate { get; set; }
        public DataTemplate ListPropertyTemplate { get; set; }
        public DataTemplate NumberPropertyTemplate { get; set; }
        public DataTemplate OffsetPropertyTemplate { get; set; }
        public DataTemplate RangePropertyTemplate { get; set; }
        public DataTemplate ResourcePropertyTemplate { get; set; }
        public DataTemplate RotationPropertyTemplate { get; set; }
        public DataTemplate ScalePropertyTemplate { get; set; }
        public DataTemplate ScriptDataPropertyTemplate { get; set; }
        public DataTemplate StringPropertyTemplate { get; set; }
        public DataTemplate TexturePropertyTemplate { get; set; }
        public DataTemplate WpfColorPropertyTemplate { get; set; }
        public DataTemplate HdrColorPropertyTemplate { get; set; }
        public DataTemplate NumberSliderPropertyTemplate { get; set; }
        public DataTemplate DynamicChildrenPropertyTemplate { get; set; }

        /// <summary>
        /// Order matters because the first successful type test returns. A descriptor type matching
        /// two tests, for example both ScaleProperty and IStringProperty, would get
        /// ScalePropertyTemplate, since the scale check comes first.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var vm = item as PropertyConsensus;
            if (vm == null)
            {
                // Let the base class handle this.
                return base.SelectTemplate(item, container);
            }

            // If PropertyDescriptor is null, every is-check below is false. Control then reaches
            // the final base fallback, with no exception raised here.
            var model = vm.PropertyDescriptor;

            if (model is PropertyDescriptors.PropertyTypes.IBooleanProperty)
            {
                return BooleanPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.ChoiceProperty)
            {
                return ChoicePropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.ColorProperty)
            {
                return ColorPropertyTemplate ?? base.SelectTemplate(item, container);
            }

            // The as-cast is kept in a variable because, unlike the other cases, this branch must
            // read IsExpandable from the descriptor.
            var dictProp = model as PropertyDescriptors.PropertyTypes.DictProperty;
            if (dictProp != null)
            {
                // Expandable dictionaries and plain ones get separate templates. Each falls back
                // to the base selector on its own when its template is unset.
                if(dictProp.IsExpandable)
                    return ExpandableDictPropertyTemplate ?? base.SelectTemplate(item, container);
                return DictPropertyTemplate ?? base.SelectTemplate(item, container);
            }

            if (model is PropertyDescriptors.PropertyTypes.ListProperty)
            {
                return ListPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.INumberProperty)
            {
                return NumberPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.OffsetProperty)
            {
                return OffsetPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.RangeProperty)
            {
                return RangePropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.ResourceProperty)
            {
                return ResourcePropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.RotationProperty)
            {
                return RotationPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.ScaleProperty)
            {
                return ScalePropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.ScriptDataProperty)
            {
                return ScriptDataPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.TextureProperty)
            {
                return TexturePropertyTemplate ?? base.SelectTemplate(item, container);
            }
            // This interface check follows the texture, resource and script-data checks. Any of
            // those types that also implemented IStringProperty would still receive its own
            // template.
            if (model is PropertyDescriptors.PropertyTypes.IStringProperty)
            {
                return StringPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.WpfColorProperty)
            {
                return WpfColorPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.HdrColorProperty)
            {
                return HdrColorPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.NumberSliderProperty)
            {
                return NumberSliderPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            if (model is PropertyDescriptors.PropertyTypes.DynamicChildrenProperty)
            {
                return DynamicChildrenPropertyTemplate ?? base.SelectTemplate(item, container);
            }
            // Reached when the descriptor matches none of the checked types, including the case
            // where it is null.
            return base.SelectTemplate(item, container);
        }
    }
}
