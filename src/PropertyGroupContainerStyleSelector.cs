/*
 * Picks a style for each group container from the group's Tuple<int, string> name: a blank label
 * gets UnlabeledGroupStyle, otherwise LabeledGroupStyle.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Stingray.PropertyEditor
{
    class PropertyGroupContainerStyleSelector : StyleSelector
    {
        public Style LabeledGroupStyle { get; set; }

        public Style UnlabeledGroupStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var group		= (System.Windows.Data.CollectionViewGroup) item;
		    var label		= (Tuple<int, string>)    group.Name;
		    var group_style = String.IsNullOrWhiteSpace(label.Item2) ? this.UnlabeledGroupStyle  : this.LabeledGroupStyle;

            // When the chosen style is null, the base selector decides.
            return group_style ?? base.SelectStyle(item, container);
        }
    }
}
