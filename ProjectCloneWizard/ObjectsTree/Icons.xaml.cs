/*
 * A resource dictionary of toolbar icons, loaded once from its XAML into a static instance and
 * read through typed properties. Each property looks up its key in the dictionary and casts the
 * result to ImageSource, so a resource of another type under that key throws.
 */
using System.Windows;
using System.Windows.Media;

namespace ProjectCloneWizard.ObjectsTree
{
	public partial class Icons : ResourceDictionary
	{
		private static readonly Icons _instance = new Icons();

		public Icons()
		{
			InitializeComponent();
		}

		public static Icons Instance
		{
			get { return _instance; }
		}

		public ImageSource CollapseAllIcon
		{
			get { return (ImageSource)this["CollapseAllIcon"]; }
		}

		public ImageSource ExpandAllIcon
		{
			get { return (ImageSource)this["ExpandAllIcon"]; }
		}

		public ImageSource UncheckAllIcon
		{
			get { return (ImageSource)this["UncheckAllIcon"]; }
		}

		public ImageSource CheckAllIcon
		{
			get { return (ImageSource)this["CheckAllIcon"]; }
		}

        public ImageSource CheckFoldersIcon
        {
            get { return (ImageSource)this["CheckFoldersIcon"]; }
        }
	}
}
