// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Stingray.ViewModel
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(NameOf(property)));

        internal static string NameOf<T>(Expression<Func<T>> property)
            => ((MemberExpression) property.Body).Member.Name;
    }
}
