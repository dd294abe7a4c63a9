// Stand-in for MvvmLight's ViewModelBase (MvvmLightLibs is not served): CommunityToolkit.Mvvm's
// ObservableObject does the work, with the expression form of RaisePropertyChanged the view-models call.
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : ObservableObject
    {
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A body that is not a member access throws InvalidCastException here, where MvvmLight
            // throws ArgumentException.
            OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
