/*
 * Hosts the property editor control and exposes a bindable PropertyTemplateSelector for its
 * templates. Its constructor asks SharedResources to load three resource dictionaries (dark
 * styles, editor styles, property templates) before the control is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Stingray.PropertyEditor
{
    public partial class PropertyEditor : UserControl
    {
        public static readonly DependencyProperty PropertyTemplateSelectorProperty = DependencyProperty.Register("PropertyTemplateSelector", typeof(DataTemplateSelector), typeof(PropertyEditor), new PropertyMetadata(null));

        public DataTemplateSelector PropertyTemplateSelector
        {
            get => (DataTemplateSelector) this.GetValue(PropertyTemplateSelectorProperty);
            set => this.SetValue(PropertyTemplateSelectorProperty, value);
        }

        public PropertyEditor()
        {
            // Runs before InitializeComponent so the shared dictionaries are requested before the
            // control's own XAML is parsed.
            LoadSharedResources();
            InitializeComponent();
        }

        private static void LoadSharedResources()
        {
            new Uri[]
                {
                    new Uri("/view_common;component/Styles/DarkStyles.xaml", UriKind.Relative),
                    new Uri("/property_editor;component/PropertyEditorStyles.xaml", UriKind.Relative),
                    new Uri("/property_editor;component/PropertyTemplates/AllTemplates.xaml", UriKind.Relative)
                }.ForEach(
                x => Stingray.View.SharedResources.Load(x)
                );
        }
    }
}
