/*
 * Builds a tree of view models, each showing one property across a set of selected objects and
 * writing values back through a property descriptor. Make builds the children first, recursively,
 * and then the constructor wires a node to change notifications from the objects and to its
 * children's PropertyValuesChanged events, which it re-raises so the root hears every edit in the
 * tree. Every recorded edit passes through SetPropertyValuesWithUndo. That method captures view
 * state, writes the values, registers an undo step that swaps old and new values, and raises
 * PropertyValuesChanged. Calls between OnManipulationStarted and OnManipulationCompleted write
 * directly and are recorded as one undo step. The copy, paste and reset commands reuse these same
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using Stingray.PropertyDescriptors;
using Stingray.ViewModel;
using Stingray.ViewModel.Undo;
using PropertyDescriptor = Stingray.PropertyDescriptors.PropertyDescriptor;

namespace Stingray.PropertyEditor
{
    /// <summary>
    /// A view model for an object or objects that have a property. If multiple objects
    /// are being edited at once, the values of the properties could be different on some
    /// objects, and this class manages this consensus of the objects' values.
    /// </summary>
    public partial class PropertyConsensus : ObservableObject, IManipulationDelegate
    {
        /// <summary>
        /// Called when one or more of the property values changes.
        /// </summary>
        public event EventHandler<PropertyValuesChangedEventArgs> PropertyValuesChanged;

        /// <summary>
        /// Private to enforce transactions.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private PropertyConsensus(
            [CanBeNull] UndoManager undo_manager,
            [NotNull] string property_owner_path,
            [NotNull] PropertyDescriptor property_descriptor,
            [NotNull] ReadOnlyCollection<object> objects,
            [NotNull] Dictionary<string, PropertyConsensus> child_properties,
            [CanBeNull] Func<ReadOnlyCollection<object>, object> raise_fetch_view_state,
            [CanBeNull] Action<object> raise_restore_view_state)
        {
            // Only these four arguments are checked. The undo manager and both view-state
            // callbacks may be null, and the code tests each one before use.
            if (property_owner_path == null) { throw new ArgumentNullException("property_owner_path"); }
            if (property_descriptor == null) { throw new ArgumentNullException("property_descriptor"); }
            if (objects == null) { throw new ArgumentNullException("objects"); }
            if (child_properties == null) { throw new ArgumentNullException("child_properties"); }

            //
            // Setup consensus refresh
            //
            if (property_descriptor.ShouldRefreshConsensusWhenUpdated)
            {
                // For each selected object, the value at the owner path is the owner of this
                // property. Owners that raise PropertyChanged are watched so that the child tree
                // can be rebuilt when this property's value changes on them. The owners are
                // recorded so that StopWatching can detach the handler later, even after the path
                // leads to a different value.
                objects.Select(x => PropertyPathUtils.GetValue(
                    x, property_owner_path)).OfType<INotifyPropertyChanged>().ForEach(
                        x =>
                        {
                            x.PropertyChanged += OnObjectPropertyChanged;
                            _watched_owners.Add(x);
                        });
            }

            //
            // Setup commands
            //
            _copy_command = new DelegateCommand(CopyToClipboard, CanCopyToClipboard);
            // Each command pairs an execute method with a can-execute test. The paste and reset
            // tests also check IsReadOnly.
            _paste_command = new DelegateCommand(PasteFromClipboard, CanPasteFromClipboard);
            _reset_command = new DelegateCommand(ResetToDefaults, CanResetToDefaults);

            _undo_manager = undo_manager;
            _property_owner_path = property_owner_path;
            _property_descriptor = property_descriptor;
            _objects = objects;
            _child_properties = child_properties;
            _raise_fetch_view_state = raise_fetch_view_state;
            _raise_restore_view_state = raise_restore_view_state;

            // The children were built by Make before this node existed. Subscribing here lets
            // their edits bubble up through this node's PropertyValuesChanged event.
            foreach (var child in child_properties)
            {
                child.Value.PropertyValuesChanged += ChildPropertyOnPropertyValuesChanged;
            }

            // These handlers are attached to the selected objects themselves, not to the owners.
            // They only refresh ConsensusValue for bindings, and StopWatching detaches them again.
            foreach (var obj in _objects.OfType<INotifyPropertyChanged>())
            {
                obj.PropertyChanged += ObservableObjectOnPropertyChanged;
            }
        }

        /// <summary>
        /// Rebuilds the child tree when the watched property on an owner changes. The new value may
        /// have a different set of sub-properties. Events for any other property name are ignored.
        /// </summary>
        private void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != PropertyDescriptor.Name)
            {
                return;
            }

            // We need to reset ourselves. The replaced children stop watching the objects, so
            // they no longer handle or rebuild on their changes.
            _child_properties
                .Values
                .ForEach(x =>
                {
                    x.PropertyValuesChanged -= ChildPropertyOnPropertyValuesChanged;
                    x.StopWatching();
                });

            // ToDictionary forces the deferred query, so the new children are created here. Two
            // child descriptors with the same name would make ToDictionary throw an
            // ArgumentException.
            _child_properties = GetChildrenConsensus(
                    _undo_manager,
                    _property_owner_path,
                    _property_descriptor,
                    _objects,
                    _raise_fetch_view_state,
                    _raise_restore_view_state)
                .ToDictionary(x => x.PropertyDescriptor.Name, x => x);

            _child_properties.Values.ForEach(
                x => x.PropertyValuesChanged += ChildPropertyOnPropertyValuesChanged);
            // Bindings to ChildProperties must be told that the dictionary instance has been
            // replaced.
            RaisePropertyChanged(() => ChildProperties);
        }

        /// <summary>
        /// Detaches every handler this node and its descendants attached during construction. The
        /// caller is responsible for unhooking this node's own PropertyValuesChanged subscription.
        /// </summary>
        private void StopWatching()
        {
            // The owners watched at construction are released, even if the owner path now leads
            // to a replaced value.
            _watched_owners.ForEach(x => x.PropertyChanged -= OnObjectPropertyChanged);
            _objects.OfType<INotifyPropertyChanged>().ForEach(
                x => x.PropertyChanged -= ObservableObjectOnPropertyChanged);
            _child_properties.Values.ForEach(x => x.StopWatching());
        }

        /// <summary>
        /// Passes a child's edit upward and keeps the child as the sender. The event data is
        /// rebuilt with the child's path and values, so listeners at the root see the full path of
        /// the property that actually changed.
        /// </summary>
        private void ChildPropertyOnPropertyValuesChanged(
            object sender, PropertyValuesChangedEventArgs args)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyValuesChanged;
            if (handler == null)
            {
                return;
            }

            handler(sender, new PropertyValuesChangedEventArgs(
                args.PropertyPath, args.OldValues, args.NewValues));
        }

        /// <summary>
        /// A name match only raises a change notification. Bindings then re-read ConsensusValue,
        /// which asks the descriptor again.
        /// </summary>
        private void ObservableObjectOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == _property_descriptor.Name)
            {
                RaisePropertyChanged(() => ConsensusValue);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private static IEnumerable<PropertyConsensus> GetChildrenConsensus(
            UndoManager undo_manager,
            string property_owner_path,
            PropertyDescriptor property_descriptor,
            ReadOnlyCollection<object> objects,
            Func<ReadOnlyCollection<object>, object> raise_fetch_view_state,
            Action<object> raise_restore_view_state)
        {
            // Each child's owner path is the parent's owner path combined with the parent's name.
            // For owner path P and name N, every child gets CombinePath(P, N). The Select is
            // deferred, so the children are created only when the result is enumerated.
            return property_descriptor
                .GetChildProperties(objects, property_owner_path)
                .Select(child_property_descriptor =>
                    PropertyConsensus.Make(
                        undo_manager,
                        property_descriptor.CombinePath(
                            property_owner_path, property_descriptor.Name),
                        child_property_descriptor,
                        objects,
                        raise_fetch_view_state,
                        raise_restore_view_state));
        }

        /// <summary>
        /// Sets up the consensus hierarchy.
        /// </summary>
        public static PropertyConsensus Make(
            [CanBeNull] UndoManager undo_manager,
            [NotNull] string property_owner_path,
            [NotNull] PropertyDescriptor property_descriptor,
            [NotNull] ReadOnlyCollection<object> objects,
            [CanBeNull] Func<ReadOnlyCollection<object>, object> raise_fetch_view_state,
            [CanBeNull] Action<object> raise_restore_view_state)
        {
            // Recursion happens here: each child Make builds its own children before its
            // constructor runs. The tree is therefore complete from the bottom up when the root
            // constructor subscribes to its children.
            var child_consensus = property_descriptor
                .GetChildProperties(objects, property_owner_path)
                .ToDictionary(
                    child_property_descriptor => child_property_descriptor.Name,
                    child_property_descriptor => PropertyConsensus.Make(
                        undo_manager,
                        property_descriptor.CombinePath(
                            property_owner_path, property_descriptor.Name),
                        child_property_descriptor,
                        objects,
                        raise_fetch_view_state,
                        raise_restore_view_state));
            return new PropertyConsensus(
                undo_manager,
                property_owner_path,
                property_descriptor,
                objects,
                child_consensus,
                raise_fetch_view_state,
                raise_restore_view_state);
        }

        /// <summary>
        /// Sets up the consensus hierarchy.
        /// </summary>
        public static PropertyConsensus Make(
            [CanBeNull] UndoManager undo_manager,
            [NotNull] PropertyDescriptor property_descriptor,
            [NotNull] ReadOnlyCollection<object> objects,
            [CanBeNull] Func<ReadOnlyCollection<object>, object> raise_fetch_view_state,
            [CanBeNull] Action<object> raise_restore_view_state)
        {
            // The root of a tree has an empty owner path, so descriptors resolve its values
            // directly on the selected objects.
            return Make(
                undo_manager,
                string.Empty,
                property_descriptor,
                objects,
                raise_fetch_view_state,
                raise_restore_view_state);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        public override string ToString()
        {
            // For example, 3 objects at path X with category label Transform and value 5 format as
            // {PropertyConsensus of 3 objects: X (Transform) = 5}. The doubled braces produce the
            // literal outer braces, and a null consensus prints as null.
            var pd = PropertyDescriptor;
            var path = PropertyPath;
            var value = ConsensusValue ?? "null";
            var label = string.IsNullOrEmpty(pd.Category.Label) ? string.Empty : " (" + pd.Category.Label + ")";
            return string.Format(
                "{{PropertyConsensus of {0} objects: {1}{2} = {3}}}",
                _objects.Count, path, label, value);
        }

        /// <summary>
        /// The <b>PropertyDescriptor</b> this <b>PropertyConsensus</b> is managing.
        /// </summary>
        [NotNull]
        public PropertyDescriptor PropertyDescriptor
        {
            get { return _property_descriptor; }
        }

        /// <summary>
        /// The sub-properties of this property, representing child properties of the property
        /// being managed, if any.
        /// </summary>
        [NotNull]
        public Dictionary<string, PropertyConsensus> ChildProperties
        {
            get { return _child_properties; }
        }

        /// <summary>
        /// The specific path in the object hierarchy of this property.
        /// </summary>
        [NotNull]
        public string PropertyPath
        {
            get
            {
                // Each node combines its owner path with its own name, and this result becomes the
                // owner path passed to its children.
                return PropertyDescriptor.CombinePath(
                    _property_owner_path,
                    _property_descriptor.Name);
            }
        }

        /// <summary>
        /// The consensus value of the property if all objects in the multi-select currently have it,
        /// otherwise <b>null</b>. Setting it to DependencyProperty.UnsetValue is not allowed.
        /// </summary>
        [CanBeNull]
        public object ConsensusValue
        {
            get
            {
                // With no objects there is nothing to agree on, so the descriptor is not
                // consulted.
                if (_objects.Count == 0)
                {
                    return null;
                }
                object value = PropertyDescriptor.GetConsensusValue
                    (_objects, _property_owner_path);
                return value;
            }
            // The same value is repeated once per object. For example, 4 selected objects receive
            // a list of 4 identical entries, which SetPropertyValues then applies by index.
            set
            {
                if (value == DependencyProperty.UnsetValue)
                {
                    throw new ArgumentException(
                        "Value cannot be Unset.", "value");
                }

                var new_values = Enumerable.Repeat(value, _objects.Count).ToReadOnlyList();

                // Outside a manipulation the current values are snapshotted as the undo state, so
                // each assignment becomes its own undo step. During a manipulation the values are
                // written without undo, and OnManipulationCompleted records a single step from the
                // values it saved at the start.
                if (_manipulation_undo_values == null) // Manipulation is not in progress
                {
                    SetPropertyValuesWithUndo(CurrentValues, new_values);
                }
                else // A manipulation is in progress, we'll do the undo stuff when it completes
                {
                    SetPropertyValues(new_values);
                }
            }
        }

        /// <summary>
        /// Returns the current value(s) of the underlying property.
        /// </summary>
        [NotNull]
        private ReadOnlyCollection<object> CurrentValues
        {
            get
            {
                // This is a fresh snapshot on every read. Entry i belongs to _objects[i], and the
                // set and undo methods depend on that index alignment.
                return (from o in _objects
                        select PropertyDescriptor.GetValue(o, _property_owner_path)).ToReadOnlyList();
            }
        }

        /// <summary>
        /// <see cref="IManipulationDelegate"/>.
        /// </summary>
        public void OnManipulationStarted()
        {
            // Manipulations do not nest. The values saved here are the undo state for the whole
            // manipulation.
            Trace.Assert(_manipulation_undo_values == null);
            _manipulation_undo_values = CurrentValues;
        }

        /// <summary>
        /// <see cref="IManipulationDelegate"/>.
        /// </summary>
        public void OnManipulationCompleted()
        {
            // Records one undo step from the start snapshot to the values now present. If the
            // manipulation ended where it began, SequenceEqual stops the step from being
            // registered. The finally block ends the manipulation even if registration throws, so
            // a later start does not fail its assert.
            Trace.Assert(_manipulation_undo_values != null);
            try
            {
                SetPropertyValuesWithUndo(_manipulation_undo_values, CurrentValues);
            }
            finally
            {
                _manipulation_undo_values = null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private void SetPropertyValues([NotNull] ReadOnlyCollection<object> new_values)
        {
            if (new_values == null) { throw new ArgumentNullException("new_values"); }
            if (new_values.Count != _objects.Count)
            {
                throw new ArgumentException(
                    "Must supply a new value for each object.", "new_values");
            }
            // UnsetValue is rejected here as well as in the ConsensusValue setter, because reset
            // and undo reach this method without passing through that setter.
            if (new_values.Any(value => value == DependencyProperty.UnsetValue))
            {
                throw new ArgumentException(
                    "The collection cannot contain Unset values.", "new_values");
            }

            // The descriptor setters run while an UndoRegistrationSupressor on _undo_manager is
            // alive. The using block disposes it on the early return and before any notification
            // is raised.
            using (var supressor = new UndoRegistrationSupressor(_undo_manager))
            {
                // Aggregate enumerates the whole Where, so SetValue is called for every object and
                // never stops at the first one. The result is true if any call returned true.
                // Example: calls returning false, true, false give true.
                var did_set_value = _objects.Where(
                    (o, i) =>
                    PropertyDescriptor.SetValue(o, _property_owner_path, new_values[i])).Aggregate(
                        false, (a, b) => true);
                if (!did_set_value)
                {
                    return;
                }
            }

            // Notifications are raised only when at least one object actually changed.
            // IsNonDefaultValue is refreshed too, because the reset command depends on it.
            RaisePropertyChanged(() => ConsensusValue);
            RaisePropertyChanged(() => IsNonDefaultValue);
        }

        /// <summary>
        /// Updates the value of the property for each object in the multi-selection.
        /// Handles undo stuff internally.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private void SetPropertyValuesWithUndo(
            [CanBeNull] ReadOnlyCollection<object> old_values,
            [NotNull] ReadOnlyCollection<object> new_values)
        {
            // The view state is fetched before the edit and captured in the closure. Undoing this
            // step later restores the view as it was when the edit was made.
            object view_state = null;
            if (_raise_fetch_view_state != null)
            {
                view_state = _raise_fetch_view_state(_objects);
            }
            SetPropertyValuesWithUndo(
                old_values,
                new_values,
                () => // restore_view_state
                    {
                        if (_raise_restore_view_state != null)
                        {
                            _raise_restore_view_state(view_state);
                        }
                    });
        }

        /// <summary>
        /// Updates the value of the property for each object in the multi-selection.
        /// Handles undo stuff internally.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private void SetPropertyValuesWithUndo(
            [CanBeNull] ReadOnlyCollection<object> old_values,
            [NotNull] ReadOnlyCollection<object> new_values, 
            [NotNull] Action restore_view_state)
        {
            // Every list must line up with _objects by index.
            if (old_values == null)
            {
                throw new ArgumentNullException("old_values");
            }

            if (old_values.Count != _objects.Count)
            {
                throw new ArgumentException(
                "Must supply an old value for each object.", "old_values");
            }

            if (old_values.Count != new_values.Count)
            {
                throw new ArgumentException(
                    "Must supply an old value for each new value, and vice versa.");
            }

            // SequenceEqual compares element-wise with Equals. A no-op edit writes nothing,
            // registers no undo step and raises no event.
            if (old_values.SequenceEqual(new_values))
            {
                // Nothing has changed.
                return;
            }

            SetPropertyValues(new_values);

            if (_undo_manager != null)
            {
                var undo_action_name = string.Format("Change {0}", PropertyDescriptor.Label);
                // The undo action calls this method with the lists swapped. It therefore writes
                // the old values back, registers the reverse step with the same view-state
                // callback, and only then restores the view state.
                _undo_manager.RegisterUndoAction(
                    undo_action_name,
                    () => //undo_action
                        {
                            SetPropertyValuesWithUndo(new_values, old_values, restore_view_state);
                            restore_view_state();
                        });
            }

            // The sender is this node and the path is its own PropertyPath. Parents forward the
            // event unchanged in content.
            RaisePropertyValuesChanged(old_values, new_values);
        }

        /// <summary>
        /// Returns the valid options for this <see cref="PropertyConsensus"/>.
        /// </summary>
        [NotNull]
        public IEnumerable<KeyValuePair<string, object>> ConsensusOptions
        {
            get
            {
                // An empty result is returned without calling the descriptor when nothing is
                // selected.
                if (_objects.Count == 0)
                {
                    return new Dictionary<string, object>(0);
                }

                // The query is deferred, so the descriptor is asked again and the pairs are
                // re-sorted by key each time the result is enumerated.
                var options = from pair in PropertyDescriptor.GetConsensusOptions(_objects)
                              orderby pair.Key
                              select pair;

                return options;
            }
        }

        /// <summary>
        /// Determines whether or not this property is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // For example, if the descriptor is editable but does not support multi-edit, 2
                // selected objects make the property read-only, while 1 object does not.
                return
                    _property_descriptor.IsReadOnly ||
                    (!_property_descriptor.IsMultiEditSupported && _objects.Count > 1);
            }
        }

        /// <summary>
        /// Copies this property to the clipboard.
        /// </summary>
        [NotNull]
        public ICommand CopyCommand
        {
            get { return _copy_command; }
        }

        /// <summary>
        /// Pastes a property from the clipboard.
        /// </summary>
        [NotNull]
        public ICommand PasteCommand
        {
            get { return _paste_command; }
        }

        /// <summary>
        /// Resets this property group to its default value.
        /// </summary>
        [NotNull]
        public ICommand ResetCommand
        {
            get { return _reset_command; }
        }

        private bool
        CanCopyToClipboard()
        {
            // Copying needs a single value, so it is unavailable whenever the consensus is null.
            // This includes the case where no objects are selected.
            return ConsensusValue != null;
        }

        private
        void CopyToClipboard()
        {
            Trace.Assert(CanCopyToClipboard());

            var value = ConsensusValue;
            Trace.Assert(value != null);

            // The descriptor may decline to produce clipboard data, and then the clipboard is left
            // untouched. Passing true asks WPF to keep the data on the clipboard after the
            // application exits.
            var data = PropertyDescriptor.ToClipboardDataObject(value);
            if (data != null) { Clipboard.SetDataObject(data, true); }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private bool CanPasteFromClipboard()
        {
            // The read-only check comes first, so the clipboard is never read for a property that
            // cannot take the value.
            if (IsReadOnly)
            {
                return false;
            }

            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
            {
                return false;
            }

            object value = PropertyDescriptor.FromClipboardDataObject(data);
            // Paste is offered only when the clipboard converts to a value and the descriptor
            // accepts that value for all selected objects.
            return value != null && PropertyDescriptor.GetValidConsensusValue(_objects, value) != null;
        }

        private void PasteFromClipboard()
        {
            Trace.Assert(CanPasteFromClipboard());

            IDataObject data = Clipboard.GetDataObject();
            Trace.Assert(data != null);

            // Paste repeats the same conversion and validation that CanPasteFromClipboard
            // performed, on the clipboard as it is now.
            object value = PropertyDescriptor.FromClipboardDataObject(data);
            Trace.Assert(value != null);

            value = PropertyDescriptor.GetValidConsensusValue(_objects, value);
            Trace.Assert(value != null);

            // Assigning through ConsensusValue makes a paste one undo step, or part of a
            // manipulation that is in progress.
            ConsensusValue = value;
        }

        private bool CanResetToDefaults()
        {
            // A reset is offered only when the property can be edited and some object is away
            // from its default.
            return !IsReadOnly && IsNonDefaultValue;
        }

        private void ResetToDefaults()
        {
            Trace.Assert(CanResetToDefaults());

            // Each object gets its own default, as IsNonDefaultValue compares, and the reset is
            // one undo step with view-state restore like any other edit.
            var default_values = (from o in _objects
                                  select PropertyDescriptor.GetDefaultValue(o)).ToReadOnlyList();
            // CanResetToDefaults guarantees that at least one value differs, so this step is not
            // dropped as a no-op.
            SetPropertyValuesWithUndo(CurrentValues, default_values);
        }

        /// <summary>
        /// Determines whether or not any object being managed by this property
        /// has a value not equal to its default.
        /// </summary>
        public bool IsNonDefaultValue
        {
            get
            {
                var property_descriptor = PropertyDescriptor;

                // Return true if we find an object that has a non-default value.
                foreach (var o in _objects)
                {
                    // The default depends only on the object, while the current value is read
                    // through the owner path. The static Equals treats two nulls as equal and does
                    // not throw on a null default.
                    var default_value = property_descriptor.GetDefaultValue(o);
                    var current_value = property_descriptor.GetValue(o, _property_owner_path);
                    var is_default_value = Equals(default_value, current_value);

                    if (!is_default_value)
                    {
                        return true;
                    }
                }

                // This is also the result when no objects are selected.
                return false;
            }
        }

        // Not using RaiseEvent because this is called in response to an event.
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Null checked but analyzer doesn't know that.")]
        private void RaisePropertyValuesChanged(
            ReadOnlyCollection<object> old_values, ReadOnlyCollection<object> new_values)
        {
            // The handler is copied to a local, as in the forwarding handler, so a concurrent
            // unsubscribe cannot null it between the check and the call.
            var handler = PropertyValuesChanged;
            if (handler != null)
            {
                handler(
                    this, new PropertyValuesChangedEventArgs(PropertyPath, old_values, new_values));
            }
        }

        [NotNull]
        private readonly ICommand _copy_command;

        [NotNull]
        private readonly ICommand _paste_command;

        [NotNull]
        private readonly ICommand _reset_command;

        [CanBeNull]
        private readonly UndoManager _undo_manager;

        [NotNull]
        private readonly string _property_owner_path;

        [NotNull]
        private readonly PropertyDescriptor _property_descriptor;

        [NotNull]
        private readonly ReadOnlyCollection<object> _objects;

        /// <summary>
        /// These owners were subscribed to OnObjectPropertyChanged at construction. The list is
        /// kept so StopWatching can detach exactly those instances.
        /// </summary>
        [NotNull]
        private readonly List<INotifyPropertyChanged> _watched_owners =
            new List<INotifyPropertyChanged>();

        /// <summary>
        /// This field is not readonly because OnObjectPropertyChanged replaces the whole dictionary
        /// when the property's value changes.
        /// </summary>
        [NotNull]
        private Dictionary<string, PropertyConsensus> _child_properties;

        /// <summary>
        /// This field is non-null only between OnManipulationStarted and OnManipulationCompleted,
        /// and the ConsensusValue setter uses it to choose its path.
        /// </summary>
        [CanBeNull]
        private ReadOnlyCollection<object> _manipulation_undo_values;

        /// <summary>
        /// This callback is handed the selected objects and returns the view state to save with
        /// each recorded edit. Child nodes receive the same callback.
        /// </summary>
        [CanBeNull]
        private Func<ReadOnlyCollection<object>, object> _raise_fetch_view_state;

        [CanBeNull]
        private Action<object> _raise_restore_view_state;
    }
}
