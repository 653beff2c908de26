// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK): the new-tab page and the tab service.
using System;

namespace Welletec.Pilot.SDK
{
    public interface INewTabPageHost
    {
        void AddButton(string title, string name, string tooltip, byte[] icon);
    }

    public interface INewTabPage
    {
        void BuildNewTabPage(INewTabPageHost host);
        void OnButtonClick(string name);
    }

    public interface ITabServiceProvider
    {
        string GetActiveTabPageTitle();
        void UpdateTabPageContent(string oldTitle, string newTitle, object content);
        void ShowElement(Guid id);
    }
}
