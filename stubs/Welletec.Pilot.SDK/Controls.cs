// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK.Controls): base class of view models.
using System.ComponentModel;

namespace Welletec.Pilot.SDK.Controls
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
