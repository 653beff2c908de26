/*
 * Supplies the wizard title and the chosen template name as text.
 */
namespace ProjectCloneWizard.Wizard
{
    interface IWizardCaptionProvider
    {
        string GetTitle();
        string GetTemplateName();
    }
}
