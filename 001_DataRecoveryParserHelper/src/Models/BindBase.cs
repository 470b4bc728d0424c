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
}
