/*
 * Base for objects the view observes: RaisePropertyChanged raises PropertyChanged with the given
 * name, and does nothing while no handler is attached.
 */
using System.ComponentModel;

namespace Obrotro.LTSRAssistant.UI.Common
{
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
