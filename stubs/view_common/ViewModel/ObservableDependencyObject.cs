// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Stingray.ViewModel
{
    public abstract class ObservableDependencyObject : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ObservableObject.NameOf(property)));

        /// <summary>
        /// Stores the value and returns true, unless it equals the old one: then it returns false
        /// and leaves the field. Two sequences with the same items in the same order are equal.
        /// A value that fails validate throws.
        /// </summary>
        protected bool Set<T>(ref T field, Expression<Func<T>> property, T value, Func<object, bool> validate)
        {
            if (validate != null && !validate(value))
            {
                throw new ArgumentException("Invalid value.", ObservableObject.NameOf(property));
            }
            if (Equals(field, value) ||
                (field is IEnumerable old_items && value is IEnumerable new_items &&
                 old_items.Cast<object>().SequenceEqual(new_items.Cast<object>())))
            {
                return false;
            }
            field = value;
            return true;
        }

        protected bool SetAndRaisePropertyChanged<T>(ref T field, Expression<Func<T>> property, T value, Func<object, bool> validate)
        {
            if (!Set(ref field, property, value, validate))
            {
                return false;
            }
            RaisePropertyChanged(property);
            return true;
        }
    }
}
