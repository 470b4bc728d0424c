// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: the bindable
// bases the program's view models derive from.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using TS.MvvmLight.Messaging;

namespace TS.MvvmLight
{
    public abstract class BindBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression?.Body is MemberExpression member)
            {
                RaisePropertyChanged(member.Member.Name);
            }
        }
    }

    public abstract class ViewModelBase : BindBase
    {
        private static bool? _isInDesignMode;

        /// <summary>
        /// True while a designer hosts the view model, not in the running program.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get
            {
                if (_isInDesignMode == null)
                {
                    _isInDesignMode = ReadDesignMode();
                }
                return _isInDesignMode.Value;
            }
        }

        /// <summary>
        /// Asks WPF once; kept out of the getter so that only this method needs WPF loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool ReadDesignMode()
        {
            return (bool)DependencyPropertyDescriptor
                .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                .Metadata.DefaultValue;
        }

        public bool IsInDesignMode => IsInDesignModeStatic;

        /// <summary>
        /// Unregisters this instance from the messenger.
        /// </summary>
        public virtual void Cleanup()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
