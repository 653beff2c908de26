using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the property named by an expression such as () => Value.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
