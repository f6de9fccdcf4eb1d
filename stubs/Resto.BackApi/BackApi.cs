// Stand-in for the POS back-office host's plug-in API (Resto.BackApi.*): navigation-bar plug-in, tab pages, menu, background tasks.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Resto.BackApi.Core.Plugin
{
    /// <summary>
    /// A plug-in that adds a group of tabs to the host's navigation bar.
    /// </summary>
    public interface INavBarPlugin
    {
        MenuGroup MenuGroup { get; }

        void SetAdapter(IPluginAdapter adapter);
    }

    public interface IPluginAdapter
    {
    }

    /// <summary>
    /// The host's licence modules; the plug-in sends its module number to its server.
    /// </summary>
    public enum License
    {
        Biometric = 36029602
    }
}

namespace Resto.BackApi.Core
{
    /// <summary>
    /// A tab of a plug-in: the host creates its control when the tab opens, then loads its data,
    /// and tells it when the tab closes.
    /// </summary>
    public abstract class PluginTabPageBase
    {
        protected PluginTabPageBase(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public abstract UserControl CreateControl();

        public abstract bool LoadData(UserControl control);

        public abstract string GetTabPageId();

        public virtual bool Closed(UserControl control)
        {
            return true;
        }
    }

    public abstract class BaseMenuItem
    {
        protected BaseMenuItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class MenuItem : BaseMenuItem
    {
        public MenuItem(PluginTabPageBase page, string id) : base(id)
        {
            Page = page;
        }

        public PluginTabPageBase Page { get; }
    }

    public class MenuGroup
    {
        public MenuGroup(string title, BaseMenuItem[] items, string id)
        {
            Title = title;
            Items = items;
            Id = id;
        }

        public string Title { get; }

        public BaseMenuItem[] Items { get; }

        public string Id { get; }
    }
}

namespace Resto.BackApi.Core.BackgroundTask.Extensions
{
    /// <summary>
    /// Runs work for a control off the UI thread.
    /// </summary>
    public static class BackgroundTaskExtensions
    {
        public static Task StartBackgroundTask(this Control control, Action<BackgroundTaskContext> action)
        {
            var context = new BackgroundTaskContext();
            return Task.Run(() => action(context));
        }
    }

    public class BackgroundTaskContext
    {
        /// <summary>
        /// Whether the user may cancel the task from the UI.
        /// </summary>
        public bool UiCancellation { get; private set; } = true;

        public void DisableUiCancellation()
        {
            UiCancellation = false;
        }
    }
}
