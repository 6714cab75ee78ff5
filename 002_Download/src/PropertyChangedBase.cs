/*
 * Base for change notification: SetValue stores a new value and raises PropertyChanged only when
 * EqualityComparer<T>.Default finds it differs from the old one, so assigning an equal value
 * raises nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Download
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetValue<T>(ref T field, T value, string propertyName = null)
        {
            if (!(EqualityComparer<T>.Default.Equals(field, value)))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
