// Stand-in for the desktop client's theme library (Welletec.Pilot.Theme.Controls.TreeView): the base
// view model of a node in the client's element tree.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Welletec.Pilot.Theme.Controls.TreeView
{
    public class ElementNodeViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<ElementNodeViewModel> Children { get; } = new ObservableCollection<ElementNodeViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
