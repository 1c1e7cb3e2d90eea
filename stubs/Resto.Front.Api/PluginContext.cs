// Stand-in for iiko Front's plugin SDK (namespace Resto.Front.Api), written from the plugin's calls only.
// iiko Front itself sets these services before it creates a plugin; here FrontHost (stubs/FrontHost) does.
using System;
using System.Collections.Generic;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>The services that the host hands to its plugins.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    /// <summary>The marker a host looks for in a plugin assembly.</summary>
    public interface IFrontPlugin
    {
    }

    /// <summary>A receipt printer; the plugin calls none of its members.</summary>
    public interface IReceiptPrinter
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        /// <summary>Adds a button to the plugins menu; disposing the result removes it.</summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        void AddErrorMessage(string message, string source);
        void AddNotificationMessage(string message, string source);
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module a plugin needs; the host starts it only when that module is licensed.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public enum ButtonWidth
    {
        Average,
        Wide
    }

    public interface IViewManager
    {
        /// <summary>Returns the index of the chosen item, or -1 when the popup is closed.</summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth);

        /// <summary>Returns the chosen date, or null when the calendar is cancelled.</summary>
        DateTime? ShowCalendarPopup(DateTime initialDate, string title, DateTime minDate, DateTime maxDate);
    }
}
