/*
 * Wraps a ParameterChanged event so models can raise boolean change notices with old and new
 * values. The event field is non-serialized, so handlers are dropped when the object is
 * serialized.
 */
using System;
using System.Windows;

namespace AmpControl.Events
{
    [Serializable]
    public class ModelPropertyChangedEvent
    {
        [field: NonSerialized]
        public event EventHandler<RoutedPropertyChangedEventArgs<bool>> ParameterChanged;
        public virtual void OnParameterChanged(object obj, bool OldValue, bool NewValue)
        {
            ParameterChanged?.Invoke(obj, new RoutedPropertyChangedEventArgs<bool>(OldValue, NewValue));
        }
    }
}
