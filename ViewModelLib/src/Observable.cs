using System.ComponentModel;

namespace ViewModelLib
{
    /// <summary>
    /// The lightest bindable base: an item that offers property-change notification and keeps
    /// no other state.
    /// </summary>
    public abstract class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
