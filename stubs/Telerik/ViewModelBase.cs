// Stand-in for Telerik UI for WPF: the view-model base class, written from its callers in this tree.
// It holds no WPF type, so view models and settings built on it run without WPF.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var body = propertyExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));
            OnPropertyChanged(body.Member.Name);
        }
    }
}
