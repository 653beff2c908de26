/*
 * Creates IDataObjectService instances on demand for the wizard pages.
 */
using ProjectCloneWizard.Data;

namespace ProjectCloneWizard.ObjectsTree
{
    public interface IDataObjectServiceFactory
    {
        IDataObjectService GetService();
    }
}
