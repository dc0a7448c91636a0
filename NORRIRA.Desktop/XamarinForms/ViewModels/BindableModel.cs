using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    /// <summary>
    /// Base for the view models and systems: change notification for bindings, either one property
    /// at a time through SetProperty or for all public properties through UpdateProperties.
    /// </summary>
    public class BindableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, only when the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for every public property; those marked [ManualUpdate] only when
        /// includeManualUpdates is true.
        /// </summary>
        public void UpdateProperties(bool includeManualUpdates)
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!includeManualUpdates && property.IsDefined(typeof(ManualUpdateAttribute), true)) continue;

                OnPropertyChanged(property.Name);
            }
        }
    }
}
