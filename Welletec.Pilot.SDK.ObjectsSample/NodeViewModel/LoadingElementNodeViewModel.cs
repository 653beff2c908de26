/*
 * Subclasses ElementNodeViewModel without adding any members.
 */
using Welletec.Pilot.Theme.Controls.TreeView;

namespace Welletec.Pilot.SDK.ObjectsSample.NodeViewModel
{
    class LoadingElementNodeViewModel:ElementNodeViewModel
    {
        /// <summary>
        /// Only calls the base parameterless constructor.
        /// </summary>
        public LoadingElementNodeViewModel() 
        {
            
        }
    }
}
