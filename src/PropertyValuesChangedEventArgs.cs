using System;
using System.Windows;
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Stingray.PropertyEditor
{
    /// <summary>
    /// Carries one edit to a property across the whole selection, with the old and new values
    /// reported together so the edit can be undone or replayed.
    /// </summary>
    public class PropertyValuesChangedEventArgs : EventArgs
    {
        ///<summary>
        /// Property path of the property being edited.
        ///</summary>
        [NotNull] readonly string _property_path;

        ///<summary> Original values of the property. </summary>
        [NotNull] readonly ReadOnlyCollection<object> _old_values;

        ///<summary>
        /// New values for the property being edited, one for each selected object.
        ///</summary>
        [NotNull] readonly ReadOnlyCollection<object> _new_values;

        ///<summary>
        /// The property value has changed.
        /// 
        ///</summary>
        ///<param name="property_path">
        /// Property path of the property being edited. IE, it has the owner property path in
        /// front of it.
        ///</param>
        ///<param name="old_values">The original values of the property.</param>
        ///<param name="new_values">The new values of the property.</param>
        public PropertyValuesChangedEventArgs([NotNull] string property_path, [NotNull] ReadOnlyCollection<object> old_values, [NotNull] ReadOnlyCollection<object> new_values)
        {
            // All three arguments are required, so a null throws here rather than failing later in
            // a handler or in ToString.
            _property_path = property_path ?? throw new ArgumentNullException(nameof(property_path));
            _old_values = old_values ?? throw new ArgumentNullException(nameof(old_values));
            _new_values = new_values ?? throw new ArgumentNullException(nameof(new_values));
        }

        /// <summary>
        /// A count other than one shows the shared value from OnlyOrDefault when there is one, and
        /// "(many)" otherwise. A single null value prints as "null".
        /// </summary>
        public override string ToString()
            => $"{this._property_path} = {(this._new_values.Count != 1 ? this._new_values.OnlyOrDefault() ?? "(many)" : (this._new_values[0] ?? "null"))}";

        /// <summary>
        /// Property path of the property being edited. IE, it has the owner property path in
        /// front of it.
        /// </summary>
        [NotNull]
        public string PropertyPath
            => this._property_path;

        ///<summary> Original values of the properties. </summary>
        [NotNull]
        public ReadOnlyCollection<object> OldValues
            => this._old_values;

        /// <summary>
        /// New values for the property being edited, one for each selected object.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<object> NewValues
            => this._new_values;
    }
}
