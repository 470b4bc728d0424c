using System.ComponentModel;

namespace SytaRel.Models
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged for a property name.
    /// </summary>
    public abstract class BindBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A bindable choice with a name that can be selected.
    /// </summary>
    public abstract class SelectedBindBase : BindBase
    {
        private bool _isSelected;
        private string _name;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }
    }
}
