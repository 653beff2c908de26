/*
 * Code-behind for the messages view; the constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.SDK.ChatsSample
{
    public partial class MessagesView : UserControl
    {
        public MessagesView()
        {
            InitializeComponent();
        }
    }
}
