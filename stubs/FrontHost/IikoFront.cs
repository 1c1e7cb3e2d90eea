// Stand-in for iiko Front: the host's services behind the licence check, and its command loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace FrontHost
{
    /// <summary>
    /// The host's part: log, operations, notifications, integration, view manager and receipt printer in one.
    /// Everything it prints goes to the output under lock (output).
    /// </summary>
    public sealed class IikoFront : ILog, IOperationService, INotificationService, IIntegrationService, IViewManager, IReceiptPrinter
    {
        readonly string dataFolder;
        readonly TextReader input;
        readonly TextWriter output;

        public IikoFront(string dataFolder, TextReader input, TextWriter output)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.input = input;
            this.output = output;
        }

        /// <summary>The plugins menu: a button's caption and what pressing it calls.</summary>
        public List<(string Caption, Action<(IViewManager vm, IReceiptPrinter printer)> Press)> PluginsMenu { get; } =
            new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();

        /// <summary>Fired by the host when the cafe session closes.</summary>
        public Subject<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; } =
            new Subject<(IReceiptPrinter, IViewManager)>();

        IObservable<(IReceiptPrinter printer, IViewManager vm)> INotificationService.CafeSessionClosing => CafeSessionClosing;

        /// <summary>The entry behind the licence check: sets PluginContext, creates the plugin and runs host commands until quit.</summary>
        public void Run(Type pluginType)
        {
            // A .NET Framework host always has windows-1251, in which the plugin writes its CSV files.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;

            var plugin = Activator.CreateInstance(pluginType);
            while (true)
            {
                Print("Commands: a button's number presses it, close - close the cafe session, quit. Plugins menu:"
                      + string.Concat(PluginsMenu.Select((b, i) => $" {i + 1}. {b.Caption}")));
                var command = input.ReadLine()?.Trim();
                if (command == null || command == "quit")
                    break;
                if (command == "close")
                    CafeSessionClosing.OnNext((this, this));
                else if (int.TryParse(command, out int number) && number >= 1 && number <= PluginsMenu.Count)
                    PluginsMenu[number - 1].Press((this, this));
                else
                    Print("Unknown command: " + command);
            }
            (plugin as IDisposable)?.Dispose();
        }

        void Print(string line)
        {
            lock (output)
                output.WriteLine(line);
        }

        public void Info(string message) => Print("[INFO] " + message);
        public void Warn(string message) => Print("[WARN] " + message);
        public void Error(string message) => Print("[ERROR] " + message);
        public void Error(string message, Exception exception) => Print($"[ERROR] {message} ({exception.GetType().Name}: {exception.Message})");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = (caption, callback);
            PluginsMenu.Add(button);
            return Disposable.Create(() => PluginsMenu.Remove(button));
        }

        public void AddErrorMessage(string message, string source) => Print($"Error message from {source}: {message}");
        public void AddNotificationMessage(string message, string source) => Print($"Notification from {source}: {message}");

        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(dataFolder).FullName;

        public int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth)
        {
            Print(title + string.Concat(items.Select((item, i) => $"{Environment.NewLine}  {i + 1}. {item}")));
            return int.TryParse(input.ReadLine(), out int number) && number >= 1 && number <= items.Count ? number - 1 : -1;
        }

        public DateTime? ShowCalendarPopup(DateTime initialDate, string title, DateTime minDate, DateTime maxDate)
        {
            Print($"{title}: a date from {minDate:yyyy-MM-dd} to {maxDate:yyyy-MM-dd} (yyyy-MM-dd)");
            if (DateTime.TryParseExact(input.ReadLine()?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                && date >= minDate && date <= maxDate)
                return date;
            return null;
        }
    }
}
