// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK.Menu, .Toolbar): context menus and toolbars.
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Menu
{
    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(string header);
        IMenuItemBuilder WithIcon(byte[] icon);
        IMenuItemBuilder WithIsEnabled(bool isEnabled);
    }

    public interface IMenuBuilder
    {
        int Count { get; }
        IEnumerable<string> ItemNames { get; }
        IMenuItemBuilder AddItem(string name, int index);
        IMenuBuilder GetItem(string name);
    }

    public interface IMenu<in TMenuContext>
    {
        void Build(IMenuBuilder builder, TMenuContext context);
        void OnMenuItemClick(string name, TMenuContext context);
    }
}

namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbarButtonItemBuilder
    {
        IToolbarButtonItemBuilder WithHeader(string header);
        IToolbarButtonItemBuilder WithIcon(byte[] icon);
        IToolbarButtonItemBuilder WithIsEnabled(bool isEnabled);
    }

    public interface IToolbarMenuButtonItemBuilder
    {
        IToolbarMenuButtonItemBuilder WithMenu(ToolbarItemSubmenuHandler handler);
    }

    public interface IToolbarBuilder
    {
        IEnumerable<string> ItemNames { get; }
        IToolbarButtonItemBuilder AddButtonItem(string name, int index);
        IToolbarMenuButtonItemBuilder ReplaceMenuButtonItem(string name);
    }

    /// <summary>
    /// Fills a toolbar submenu when the client asks for it.
    /// </summary>
    public abstract class ToolbarItemSubmenuHandler
    {
        public abstract void OnSubmenuRequested(IToolbarBuilder builder);
    }

    public interface IToolbar<in TToolbarContext>
    {
        void Build(IToolbarBuilder builder, TToolbarContext context);
        void OnToolbarItemClick(string name, TToolbarContext context);
    }
}
