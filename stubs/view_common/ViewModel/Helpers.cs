// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stingray.ViewModel
{
    public static class Make
    {
        public static class ReadOnlyCollection
        {
            public static System.Collections.ObjectModel.ReadOnlyCollection<T> Empty<T>()
                => new System.Collections.ObjectModel.ReadOnlyCollection<T>(new T[0]);
        }
    }

    /// <summary>
    /// Checks that serve both as a DependencyProperty's ValidateValueCallback and as the validate
    /// argument of ObservableDependencyObject.Set.
    /// </summary>
    public static class Validation
    {
        public static bool IsNotNull(object value) => value != null;

        public static class Enumerable<T>
        {
            /// <summary>
            /// A null collection fails too.
            /// </summary>
            public static bool DoesNotContainNull(object value)
                => value is IEnumerable<T> items && items.All(item => item != null);
        }
    }

    public class EventArg<T> : EventArgs
    {
        public EventArg(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class EventArg
    {
        public static EventArg<T> Of<T>(T value) => new EventArg<T>(value);
    }
}
