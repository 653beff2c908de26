/*
 * Lets a page control navigation, the next-button caption and cancellation.
 */
using System;

namespace ProjectCloneWizard
{
    interface IWizardNavigationService
    {
        bool CanGoNext();
        bool CanGoBack();
        string NextButtonCaption();
        void Cancel();

        event EventHandler UpdateState;
        event EventHandler NavigateNext;
    }
}
