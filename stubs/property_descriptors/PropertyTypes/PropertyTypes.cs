// Stand-in for the property descriptors library, written from its callers in the property editor:
// the kinds that PropertyTemplateSelector tells apart.
using System.Collections.Generic;
using System.Linq;

namespace Stingray.PropertyDescriptors.PropertyTypes
{
    public interface IBooleanProperty { }
    public interface INumberProperty { }
    public interface IStringProperty { }

    public class ChoiceProperty : PropertyDescriptor
    {
        public IEnumerable<KeyValuePair<string, object>> Options { get; set; } = Enumerable.Empty<KeyValuePair<string, object>>();

        public override IEnumerable<KeyValuePair<string, object>> GetConsensusOptions(IEnumerable<object> objects)
            => Options;
    }

    public class DictProperty : PropertyDescriptor
    {
        public bool IsExpandable { get; set; }
    }

    public class ColorProperty : PropertyDescriptor { }
    public class ListProperty : PropertyDescriptor { }
    public class OffsetProperty : PropertyDescriptor { }
    public class RangeProperty : PropertyDescriptor { }
    public class ResourceProperty : PropertyDescriptor { }
    public class RotationProperty : PropertyDescriptor { }
    public class ScaleProperty : PropertyDescriptor { }
    public class ScriptDataProperty : PropertyDescriptor { }
    public class TextureProperty : PropertyDescriptor { }
    public class WpfColorProperty : PropertyDescriptor { }
    public class HdrColorProperty : PropertyDescriptor { }
    public class NumberSliderProperty : PropertyDescriptor { }
    public class DynamicChildrenProperty : PropertyDescriptor { }
}
