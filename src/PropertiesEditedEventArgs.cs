using System;
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Stingray.PropertyEditor
{
    /// <summary>
    /// Data describing an edit of one property on several objects.
    /// </summary>
    public class PropertiesEditedEventArgs : EventArgs
    {
        /// <summary>
        /// Makes sure you get all the arguments right.
        /// </summary>
        public PropertiesEditedEventArgs(
            [NotNull] string property_path,
            [NotNull] ReadOnlyCollection<object> edited_objects,
            [NotNull] ReadOnlyCollection<object> old_values,
            [NotNull] ReadOnlyCollection<object> new_values)
        {
            // The four collections must be non-null and the same length, because entry i of
            // OldValues and NewValues belongs to entry i of EditedObjects.
            if (property_path == null) { throw new ArgumentNullException("property_path"); }
            if (edited_objects == null) { throw new ArgumentNullException("edited_objects"); }
            if (old_values == null) { throw new ArgumentNullException("old_values"); }
            if (new_values == null) { throw new ArgumentNullException("new_values"); }
            // If the counts differ, an ArgumentException is thrown before any field is assigned,
            // so a half-built instance never escapes.
            if (edited_objects.Count != old_values.Count ||
                edited_objects.Count != new_values.Count)
            {
                throw new ArgumentException("Collection size mismatch.");
            }

            // The collections are stored by reference and no copy is made; the read-only wrappers
            // only stop writes made through these arguments.
            _property_path = property_path;
            _edited_objects = edited_objects;
            _old_values = old_values;
            _new_values = new_values;
        }

        /// <summary>
        /// The property path that has changed.
        /// </summary>
        [NotNull]
        public string PropertyPath
        {
            get { return _property_path; }
        }

        /// <summary>
        /// All objects that were edited.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<object> EditedObjects
        {
            get { return _edited_objects; }
        }

        /// <summary>
        /// The value each property had before the edit.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<object> OldValues
        {
            get { return _old_values; }
        }

        /// <summary>
        /// The new value that each property was set to.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<object> NewValues
        {
            get { return _new_values; }
        }

        [NotNull]
        private readonly string _property_path;

        [NotNull]
        private readonly ReadOnlyCollection<object> _edited_objects;

        [NotNull]
        private readonly ReadOnlyCollection<object> _old_values;

        [NotNull]
        private readonly ReadOnlyCollection<object> _new_values;
    }
}
