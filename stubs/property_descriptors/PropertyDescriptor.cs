// Stand-in for the property descriptors library, written from its callers in the property editor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Stingray.PropertyDescriptors
{
    /// <summary>
    /// A category's order and label. Categories sort by order, then label.
    /// </summary>
    public class PropertyCategory : Tuple<int, string>
    {
        public PropertyCategory(int order, string label) : base(order, label)
        {
        }

        public string Label => Item2;
    }

    /// <summary>
    /// Describes one public property, found by its Name on each object (or on the owner at the
    /// owner path) by reflection.
    /// </summary>
    public class PropertyDescriptor
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public PropertyCategory Category { get; set; } = new PropertyCategory(0, string.Empty);
        public object DefaultValue { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsMultiEditSupported { get; set; } = true;
        public bool ShouldRefreshConsensusWhenUpdated { get; set; }
        public IEnumerable<PropertyDescriptor> ChildProperties { get; set; } = Enumerable.Empty<PropertyDescriptor>();

        public string CombinePath(string owner_path, string name)
            => PropertyPathUtils.CombinePropertyPath(owner_path, name);

        public object GetValue(object obj, string owner_path)
            => PropertyPathUtils.GetValue(obj, CombinePath(owner_path, Name));

        /// <summary>
        /// Converts the value to the property's type and stores it. False when the property
        /// already holds that value.
        /// </summary>
        public bool SetValue(object obj, string owner_path, object value)
        {
            var owner = PropertyPathUtils.GetValue(obj, owner_path);
            var property = owner.GetType().GetProperty(Name);
            var new_value = ConvertTo(property.PropertyType, value);
            if (Equals(property.GetValue(owner), new_value))
            {
                return false;
            }
            property.SetValue(owner, new_value);
            return true;
        }

        /// <summary>
        /// The value that all objects share, else null.
        /// </summary>
        public object GetConsensusValue(IEnumerable<object> objects, string owner_path)
            => objects.Select(o => GetValue(o, owner_path)).OnlyOrDefault();

        public virtual object GetDefaultValue(object obj) => DefaultValue;

        public IEnumerable<PropertyDescriptor> GetChildProperties(IEnumerable<object> objects, string owner_path)
            => ChildProperties;

        public virtual IEnumerable<KeyValuePair<string, object>> GetConsensusOptions(IEnumerable<object> objects)
            => Enumerable.Empty<KeyValuePair<string, object>>();

        /// <summary>
        /// The value when it converts to the property's type on every object that has the
        /// property, else null.
        /// </summary>
        public object GetValidConsensusValue(IEnumerable<object> objects, object value)
        {
            try
            {
                objects.Select(o => o.GetType().GetProperty(Name)).Where(p => p != null)
                    .ForEach(p => ConvertTo(p.PropertyType, value));
                return value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The value as invariant text, so it pastes into other properties and programs.
        /// </summary>
        public DataObject ToClipboardDataObject(object value)
            => new DataObject(DataFormats.UnicodeText, TypeDescriptor.GetConverter(value).ConvertToInvariantString(value));

        public object FromClipboardDataObject(IDataObject data)
            => data.GetData(DataFormats.UnicodeText);

        private static object ConvertTo(Type type, object value)
            => value == null || type.IsInstanceOfType(value)
                ? value
                : TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.InvariantCulture, value);

        /// <summary>
        /// Two descriptors are the same property when they are of the same type and have the same
        /// Name, whatever their order or category.
        /// </summary>
        public class CompatabilityComparer : IEqualityComparer<PropertyDescriptor>
        {
            public bool Equals(PropertyDescriptor x, PropertyDescriptor y)
                => x?.GetType() == y?.GetType() && x?.Name == y?.Name;

            public int GetHashCode(PropertyDescriptor obj)
                => obj.Name?.GetHashCode() ?? 0;
        }
    }
}
