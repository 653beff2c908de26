using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// What the wizard's pages choose and the process page creates from: shared by all pages of one
    /// wizard.
    /// </summary>
    public class CreationInfo
    {
        /// <summary>
        /// The selected element: the copy goes under it, or for a project the structure goes into it.
        /// </summary>
        public IDataObject Parent { get; set; }

        public IDataObject Template { get; set; }

        /// <summary>
        /// The object card's values for the new element.
        /// </summary>
        public Dictionary<string, DValue> Attributes { get; set; } = new Dictionary<string, DValue>();

        public ReadOnlyObservableCollection<NodeViewModel> ObjectsNodes { get; set; }

        public ReadOnlyObservableCollection<NodeViewModel> StorageNodes { get; set; }

        public bool CopyAccessForObjects { get; set; }

        public bool CopyAccessForFiles { get; set; }

        public Guid ObjectIdToShow { get; set; }

        public Exception Exception { get; set; }
    }
}
