/*
 * User control that hosts the objects tree, exposes an AllowChecking flag that defaults to false,
 * and copies the tree's selection into its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard.ObjectsTree
{
    public partial class ObjectsTreeControl : UserControl
    {
        public static readonly DependencyProperty AllowCheckingProperty
            = DependencyProperty.Register(nameof(AllowChecking), typeof(bool), typeof(ObjectsTreeControl), new PropertyMetadata(false));

        public ObjectsTreeControl()
        {
            InitializeComponent();
        }

        public bool AllowChecking
        {
            get => (bool)GetValue(AllowCheckingProperty);
            set => SetValue(AllowCheckingProperty, value);
        }

        /// <summary>
        /// Selection is pushed by hand from the event. The casts assume DataContext is an
        /// ObjectsTreeViewModel and every item is a NodeViewModel.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((ObjectsTreeViewModel)DataContext).SelectedItem = (NodeViewModel)e.NewValue;
        }
    }
}
