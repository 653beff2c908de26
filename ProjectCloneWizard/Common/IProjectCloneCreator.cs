using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// Opens the template wizard for the selected object.
    /// </summary>
    public interface IProjectCloneCreator
    {
        void ShowWizardDialog(IDataObject selected);
        /// <summary>
        /// Пиктограмма для пункта меню
        /// </summary>
        string Icon { get; }
    }
}
