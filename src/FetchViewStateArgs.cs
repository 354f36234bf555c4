using System;
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Stingray.PropertyEditor
{
    /// <summary>
    /// This EventArgs is used when custom undo view state functionality is needed.
    /// The event is raised on each property edit, and one can save whatever view state
    /// one may have with the given selected objects, passing the state back through the event args.
    /// When an undo action occurs PropertyEditor will raise the update view state event to allow
    /// one to restore the desired view state.
    /// </summary>
    /// <see cref="PropertyConsensus"/>
    public class FetchViewStateArgs : EventArgs
    {
        /// <summary>
        /// The objects currently selected in the property editor,
        /// whose properties will be updated. Use this to form a
        /// key for whatever view state you need to map.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<object> SelectedObjects { get; set; }

        /// <summary>
        /// The state to save for a given set of selected objects.
        /// </summary>
        public object State { get; set; }
    }
}
