/*
 * Holds the selection being edited and derives from it what a property editor displays. A chain of
 * recomputations runs on change: EditedObjects yields a set of runtime types, those types plus
 * PropertyDescriptors yield the descriptors all types share, and those plus the objects and
 * UndoManager yield one PropertyConsensus per shared descriptor, alongside a text description of
 * the selection. The view model subscribes to each consensus's PropertyValuesChanged and reports
 * edits through PropertiesEdited, prefixed with PropertyOwnerPath and forwarded along the
 * PropertyEditedDelegate chain. View state is fetched and restored through two events that
 * consensus objects reach via stored delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Stingray.View;
using Stingray.ViewModel;
using Stingray.ViewModel.Undo;
using JetBrains.Annotations;
using Stingray.PropertyDescriptors;

namespace Stingray.PropertyEditor
{
    public class PropertyEditorViewModel : ObservableDependencyObject
    {
        /// <summary>
        /// Empty default for EditedObjects; from it the constructor derives an empty type set, no
        /// shared properties and the text "Nothing selected.".
        /// </summary>
        [NotNull]
        public static readonly ReadOnlyCollection<object> NoEditedObjects = Make.ReadOnlyCollection.Empty<object>();

        /// <summary>
        /// Fallback for a type with no entry in PropertyDescriptors, so such a type contributes an
        /// empty list and empties the intersection of shared properties.
        /// </summary>
        [NotNull]
        static readonly ReadOnlyCollection<PropertyDescriptor> NoPropertyDescriptors = Make.ReadOnlyCollection.Empty<PropertyDescriptor>();

        /// <summary>
        /// Used when intersecting descriptor lists from different types, so descriptors are matched
        /// with PropertyDescriptor.CompatabilityComparer rather than by reference.
        /// </summary>
        [NotNull]
        static readonly IEqualityComparer<PropertyDescriptor> IgnorePropertyOrder = new PropertyDescriptor.CompatabilityComparer();

        /// <summary>
        /// Prefix joined to each edited property path before PropertiesEdited is raised; defaults
        /// to empty and the validator rejects null.
        /// </summary>
        public static readonly DependencyProperty PropertyOwnerPathProperty = DependencyProperty.Register("PropertyOwnerPath", typeof(string), typeof(PropertyEditorViewModel), new PropertyMetadata(String.Empty), Validation.IsNotNull);

        /// <summary>
        /// Keyed by exact runtime type: lookups use GetType() of each edited object, so an entry
        /// for a base type does not match a derived object. Changing the map recomputes the shared
        /// properties.
        /// </summary>
        public static readonly DependencyProperty PropertyDescriptorsProperty = DependencyProperty.Register("PropertyDescriptors", typeof(Dictionary<Type, ReadOnlyCollection<PropertyDescriptor>>), typeof(PropertyEditorViewModel), new PropertyMetadata(new Dictionary<Type, ReadOnlyCollection<PropertyDescriptor>>(0), PropertyDescriptorsChanged), Validation.IsNotNull);

        public event EventHandler<PropertiesEditedEventArgs> PropertiesEdited;

        /// <summary>
        /// When set, edits reported by this view model are raised on the view model at the end of
        /// the delegate chain instead of on this one.
        /// </summary>
        public static readonly DependencyProperty PropertyEditedDelegateProperty = DependencyProperty.Register("PropertyEditedDelegate", typeof(PropertyEditorViewModel), typeof(PropertyEditorViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Changing the manager rebuilds every consensus so the new consensus objects receive it;
        /// null is allowed.
        /// </summary>
        public static readonly DependencyProperty UndoManagerProperty = DependencyProperty.Register("UndoManager", typeof(UndoManager), typeof(PropertyEditorViewModel), new PropertyMetadata(null, UndoManagerChanged));

        public static readonly DependencyProperty ThumbnailImageProviderProperty = DependencyProperty.Register("ThumbnailImageProvider", typeof(ThumbnailImageProvider), typeof(PropertyEditorViewModel), new PropertyMetadata(null));

        /// <summary>
        /// The validator rejects collections containing null, which GetEditedObjectsTypes relies on
        /// when it calls GetType() on each element.
        /// </summary>
        public static readonly DependencyProperty EditedObjectsProperty = DependencyProperty.Register("EditedObjects", typeof(ReadOnlyCollection<object>), typeof(PropertyEditorViewModel), new PropertyMetadata(NoEditedObjects, EditedObjectsChanged), Validation.Enumerable<object>.DoesNotContainNull);

        public event EventHandler<FetchViewStateArgs> FetchViewStateEventHandler;

        /// <summary>
        /// Invoked by the stored _fetch_view_state delegate; handlers fill in the args' State.
        /// </summary>
        protected virtual void RaiseFetchViewState(FetchViewStateArgs args)
            => this.FetchViewStateEventHandler?.Invoke(this, args);

        public event EventHandler<EventArg<object>> RestoreViewStateEventHandler;

        protected virtual void RaiseRestoreViewState(EventArg<object> args)
            => this.RestoreViewStateEventHandler?.Invoke(this, args);

        [NotNull]
        public string PropertyOwnerPath {
            get => (string) this.GetValue(PropertyOwnerPathProperty);
            set => this.SetValue(PropertyOwnerPathProperty, value);
        }

        [NotNull]
        public Dictionary<Type, ReadOnlyCollection<PropertyDescriptor>> PropertyDescriptors {
            get => (Dictionary<Type, ReadOnlyCollection<PropertyDescriptor>>) this.GetValue(PropertyDescriptorsProperty);
            // SetCurrentValue changes the value without removing a binding set on the property.
            set => this.SetCurrentValue(PropertyDescriptorsProperty, value);
        }

        /// <summary>
        /// WPF calls this only when a different dictionary is assigned; editing the current
        /// dictionary in place triggers no recomputation.
        /// </summary>
        static void PropertyDescriptorsChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var sender = (PropertyEditorViewModel) owner;
            var property_descriptors = (Dictionary<Type, ReadOnlyCollection<PropertyDescriptor>>) args.NewValue;

            sender.EditedObjectsProperties = PropertyEditorViewModel.GetEditedObjectsProperties
            (
                property_descriptors,
                sender.EditedObjectsTypes
            );
        }

        [CanBeNull]
        public PropertyEditorViewModel PropertyEditedDelegate {
            get => (PropertyEditorViewModel) this.GetValue(PropertyEditedDelegateProperty);
            set => this.SetValue(PropertyEditedDelegateProperty, value);
        }

        [CanBeNull]
        public UndoManager UndoManager
        {
            get => (UndoManager) this.GetValue(UndoManagerProperty);
            set => this.SetValue(UndoManagerProperty, value);
        }

        static void UndoManagerChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var sender = (PropertyEditorViewModel) owner;
            var undo_manager = (UndoManager) args.NewValue;

            // Rebuilds the consensus from the current properties and objects with the new manager;
            // the consensus setter moves the event handlers.
            sender.EditedObjectsPropertyConsensus = PropertyEditorViewModel.GetEditedObjectsPropertyConsensus
            (
                undo_manager,
                sender.EditedObjectsProperties,
                sender.EditedObjects,
                sender._fetch_view_state,
                sender._restore_view_state
            );
        }

        [CanBeNull]
        public ThumbnailImageProvider ThumbnailImageProvider {
            get => (ThumbnailImageProvider) this.GetValue(ThumbnailImageProviderProperty);
            set => this.SetValue(ThumbnailImageProviderProperty, value);
        }

        /// <summary>
        /// Types are set first, and their setter may already refresh description and properties.
        /// Description and consensus are then computed again here because the objects can change
        /// while the type set is reported unchanged, in which case that setter returns early.
        /// </summary>
        static void EditedObjectsChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var sender = (PropertyEditorViewModel) owner;
            var edited_objects = (ReadOnlyCollection<object>) args.NewValue;

            sender.EditedObjectsTypes = GetEditedObjectsTypes(edited_objects);

            sender.EditedObjectsDescription = PropertyEditorViewModel.GetEditedObjectsDescription
            (
                sender.EditedObjectsTypes,
                edited_objects
            );

            sender.EditedObjectsPropertyConsensus = PropertyEditorViewModel.GetEditedObjectsPropertyConsensus
            (
                sender.UndoManager,
                sender.EditedObjectsProperties,
                edited_objects,
                sender._fetch_view_state,
                sender._restore_view_state
            );
        }

        /// <summary>
        /// Built once in the constructor and passed to each PropertyConsensus.Make so consensus
        /// objects can raise this view model's view-state events.
        /// </summary>
        [NotNull] Func<ReadOnlyCollection<object>, object> _fetch_view_state;
        [NotNull] Action<object> _restore_view_state;

        [NotNull]
        public ReadOnlyCollection<object> EditedObjects {
            get => (ReadOnlyCollection<object>) this.GetValue(EditedObjectsProperty);
            set => this.SetCurrentValue(EditedObjectsProperty, value);
        }

        /// <summary>
        /// Dependency property callbacks do not run for default values, so the constructor computes
        /// the derived fields itself.
        /// </summary>
        public PropertyEditorViewModel()
        {
            // Raises FetchViewStateEventHandler with the given objects and returns whatever State
            // the handlers left in the args.
            _fetch_view_state = (objects) =>
            {
                var args = new FetchViewStateArgs {SelectedObjects = objects};

                RaiseFetchViewState(args);

                return args.State;
            };

            _restore_view_state = object_state => RaiseRestoreViewState(EventArg.Of(object_state));

            // Order matters: the delegates must exist before the consensus is built, types come
            // before properties, and properties before consensus. The backing fields are written
            // directly, so no change notifications are raised here.
            _edited_objects_types    = GetEditedObjectsTypes(this.EditedObjects);
            _edited_objects_properties    = GetEditedObjectsProperties(this.PropertyDescriptors, _edited_objects_types);
            _edited_objects_property_consensus = GetEditedObjectsPropertyConsensus(this.UndoManager, _edited_objects_properties, this.EditedObjects, this._fetch_view_state, this._restore_view_state);
            _edited_objects_description       = GetEditedObjectsDescription(_edited_objects_types, this.EditedObjects);
        }

        /// <summary>
        /// WPF skips the change callback when the same collection instance is assigned, so this
        /// reruns it directly to rebuild types, description and consensus without assigning a new
        /// collection.
        /// </summary>
        public void RaiseEditedObjectsChanged()
            => EditedObjectsChanged(this, new DependencyPropertyChangedEventArgs(EditedObjectsProperty, this.EditedObjects, this.EditedObjects));

        [NotNull] string _edited_objects_description;

        [NotNull]
        public string EditedObjectsDescription {
            get => _edited_objects_description;
            private set => SetAndRaisePropertyChanged(ref _edited_objects_description, () => this.EditedObjectsDescription, value, Validation.IsNotNull);
        }

        [NotNull] ReadOnlyCollection<PropertyConsensus> _edited_objects_property_consensus;

        [NotNull]
        public ReadOnlyCollection<PropertyConsensus> EditedObjectsPropertyConsensus
        {
            get => _edited_objects_property_consensus;

            // Uses Set rather than SetAndRaisePropertyChanged so handlers move from the old
            // consensus objects to the new ones before listeners are notified; when the value is
            // reported unchanged, nothing is rewired or raised.
            private set
            {
                var old = _edited_objects_property_consensus;

                if (!Set(ref _edited_objects_property_consensus, () => this.EditedObjectsPropertyConsensus, value, Validation.IsNotNull))
                    return;

                foreach (var property_consensus in old)
                    property_consensus.PropertyValuesChanged -= this.PropertyConsensusOnPropertyValuesChanged;

                foreach (var property_consensus in value)
                    property_consensus.PropertyValuesChanged += this.PropertyConsensusOnPropertyValuesChanged;

                this.RaisePropertyChanged(() => this.EditedObjectsPropertyConsensus);
            }
        }

        /// <summary>
        /// Prefixes the consensus's path with this instance's PropertyOwnerPath, then raises the
        /// edit on the view model at the end of the delegate chain.
        /// </summary>
        private void PropertyConsensusOnPropertyValuesChanged(object sender, PropertyValuesChangedEventArgs args)
        {
            var property_path = PropertyPathUtils.CombinePropertyPath(this.PropertyOwnerPath, args.PropertyPath);
            this.PropertyEditedSender.RaisePropertiesEdited(property_path, args.OldValues, args.NewValues);
        }

        /// <summary>
        /// Follows PropertyEditedDelegate recursively: if A delegates to B and B has no delegate,
        /// A's sender is B.
        /// </summary>
        private PropertyEditorViewModel PropertyEditedSender
            => this.PropertyEditedDelegate != null
                ? this.PropertyEditedDelegate.PropertyEditedSender
                : this;

        /// <summary>
        /// Runs on the chain's final view model, so the event carries that instance's EditedObjects
        /// together with the old and new values.
        /// </summary>
        private void RaisePropertiesEdited(string property_path, ReadOnlyCollection<object> old_values, ReadOnlyCollection<object> new_values)
        {
            this.PropertiesEdited?.Invoke(this, new PropertiesEditedEventArgs(property_path, this.EditedObjects, old_values, new_values));
        }

        [NotNull] HashSet<Type> _edited_objects_types;

        [NotNull]
        HashSet<Type> EditedObjectsTypes {
            get => _edited_objects_types;
            set
            {
                // When the set is reported unchanged, description and properties are left as they
                // are.
                if (!SetAndRaisePropertyChanged(ref _edited_objects_types, () => this.EditedObjectsTypes, value, Validation.IsNotNull))
                    return;

                this.EditedObjectsDescription   = GetEditedObjectsDescription(_edited_objects_types, this.EditedObjects);
                this.EditedObjectsProperties    = GetEditedObjectsProperties(this.PropertyDescriptors, _edited_objects_types);
            }
        }

        [NotNull] ReadOnlyCollection<PropertyDescriptor> _edited_objects_properties;

        [NotNull]
        private ReadOnlyCollection<PropertyDescriptor> EditedObjectsProperties {
            get => _edited_objects_properties;

            set 
            {
                // The consensus is rebuilt only when the shared descriptor list is reported
                // changed.
                if (!SetAndRaisePropertyChanged(ref _edited_objects_properties, () => this.EditedObjectsProperties, value, Validation.IsNotNull))
                    return;

                this.EditedObjectsPropertyConsensus = GetEditedObjectsPropertyConsensus
                (
                    this.UndoManager,
                    _edited_objects_properties,
                    this.EditedObjects,
                    this._fetch_view_state,
                    this._restore_view_state
                );
            }
        }

        /// <summary>
        /// Repeated types collapse, e.g. two objects of one type and one of another give a set of
        /// two types.
        /// </summary>
        [NotNull]
        static HashSet<Type> GetEditedObjectsTypes([NotNull] IEnumerable<object> edited_objects)
            => edited_objects.Select(x => x.GetType()).ToSet();

        [NotNull]
        static ReadOnlyCollection<PropertyDescriptor> GetEditedObjectsProperties
        (
            [NotNull] IDictionary<Type, ReadOnlyCollection<PropertyDescriptor>> property_descriptors,
            [NotNull] ICollection<Type> edited_objects_types
        )
        {
            // An empty type set yields no properties. Otherwise each type's descriptors, sorted by
            // Category, are intersected in turn; e.g. type A with x and y and type B with y and z
            // leave only y. Intersect keeps the first sequence's order and drops duplicates, so
            // the result follows the category order of whichever type the set enumerates first.
            return edited_objects_types.Count < 1
                ? Make.ReadOnlyCollection.Empty<PropertyDescriptor>()
                : edited_objects_types
                  .Select<Type, IEnumerable<PropertyDescriptor>>(type => property_descriptors.GetValueOrDefault(type, NoPropertyDescriptors).OrderBy(p => p.Category))
                  .Aggregate((common, properties) => common.Intersect(properties, IgnorePropertyOrder))
                  .ToReadOnlyList();
        }

        [NotNull]
        static ReadOnlyCollection<PropertyConsensus> GetEditedObjectsPropertyConsensus
        (
            [CanBeNull] UndoManager undo_manager,
            [NotNull] IEnumerable<PropertyDescriptor> edited_objects_properties,
            [NotNull] ReadOnlyCollection<object> edited_objects,
            [NotNull] Func<ReadOnlyCollection<object>, object> fetch_view_state,
            [NotNull] Action<object> restore_view_state
        )
        {
            // One consensus per shared descriptor, each built over all edited objects; the list is
            // empty when no properties are shared.
            return edited_objects_properties.Select
            (
                (PropertyDescriptor property_descriptor) =>  PropertyConsensus.Make(undo_manager, property_descriptor, edited_objects, fetch_view_state, restore_view_state)
            )
            .ToReadOnlyList();
        }

        [NotNull]
        static string GetEditedObjectsDescription([NotNull] ICollection<Type> edited_objects_types, [NotNull] ICollection<object> edited_objects)
        {
            var count = edited_objects.Count;
            // Zero objects give "Nothing selected." regardless of the type set.
            if (count == 0) return "Nothing selected.";

            // A selection of mixed types is described with the name of object.
            var type =  edited_objects_types.Count == 1
                     ? edited_objects_types.First()
                     : typeof(object);

            var name = type.Name.SpaceCamelCase().ToLower(System.Globalization.CultureInfo.CurrentUICulture);
            // One object gives "Editing name."; three objects give "Editing 3 names.", with s
            // appended to the spaced, lowercased type name.
            return count != 1
                    ? $"Editing {count} {name}s."
                    : $"Editing {name}.";
        }
    }
}
