/*
 * Exposes the editor DataTemplates defined in the matching XAML resource dictionary as typed
 * properties, through one shared instance that CardEditorTemplateSelector reads.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard.ObjectCardView
{
    public partial class CardEditorTemplates : ResourceDictionary
    {
        /// <summary>
        /// Created once, when the class is first used. The private constructor keeps it the only
        /// instance, and InitializeComponent loads the XAML resources.
        /// </summary>
        internal static readonly CardEditorTemplates Instance = new CardEditorTemplates();

        private CardEditorTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each property looks up its key on every read. The string must match the resource's key
        /// in the XAML, and a resource of another type makes the cast throw.
        /// </summary>
        public DataTemplate DateEditTemplate => (DataTemplate)this["DateEditTemplate"];
        public DataTemplate LongEditTemplate => (DataTemplate)this["LongEditTemplate"];
        public DataTemplate DoubleEditTemplate => (DataTemplate)this["DoubleEditTemplate"];
        public DataTemplate DecimalEditTemplate => (DataTemplate)this["DecimalEditTemplate"];
        public DataTemplate StringEditTemplate => (DataTemplate)this["StringEditTemplate"];
        public DataTemplate NumeratorEditTemplate => (DataTemplate)this["NumeratorEditTemplate"];
        public DataTemplate NumeratorStringEditTemplate => (DataTemplate)this["NumeratorStringEditTemplate"];
        public DataTemplate ReferenceBookDialogEditTemplate => (DataTemplate)this["ReferenceBookDialogEditTemplate"];
        public DataTemplate ReferenceBookComboBoxEditTemplate => (DataTemplate)this["ReferenceBookComboBoxEditTemplate"];
        public DataTemplate ReferenceBookComboBoxEnumEditTemplate => (DataTemplate)this["ReferenceBookComboBoxEnumEditTemplate"];
        public DataTemplate ReferenceBookComboBoxOrgUnitEditTemplate => (DataTemplate)this["ReferenceBookComboBoxOrgUnitEditTemplate"];
    }
}
