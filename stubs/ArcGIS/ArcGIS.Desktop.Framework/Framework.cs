// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Framework, .Framework.Contracts, .Framework.Dialogs,
// .Framework.Threading.Tasks): only the types and members the add-in uses. The host's work is done plainly: the
// application keeps the current tool and the modules; QueuedTask.Run runs the delegate; MessageBox.Show writes to
// standard output.
// The plug-in bases hold no WPF fields and derive from no WPF type, so they load without WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Framework
{
    /// <summary>The host application: the current tool and the loaded modules.</summary>
    public static class FrameworkApplication
    {
        private static readonly List<Module> _modules = new List<Module>();

        /// <summary>DAML id of the current tool (null when none).</summary>
        public static string CurrentTool { get; private set; }

        public static Task SetCurrentToolAsync(string id)
        {
            CurrentTool = id;
            return Task.CompletedTask;
        }

        /// <summary>The module with this DAML id (Module.ID); it is initialised the first time it is found, as the host does when it loads it.</summary>
        public static Module FindModule(string id)
        {
            Module module;
            lock (_modules)
                module = _modules.Find(m => m.ID == id);
            module?.Load();
            return module;
        }

        internal static void Register(Module module)
        {
            lock (_modules)
                _modules.Add(module);
        }
    }

}

namespace ArcGIS.Desktop.Framework.Contracts
{
    /// <summary>Base of an add-in module. Every module made is kept by FrameworkApplication; FindModule finds it by its DAML id.</summary>
    public abstract class Module
    {
        private bool _loaded;

        protected Module()
        {
            FrameworkApplication.Register(this);
        }

        /// <summary>The DAML id of the module (insertModule id); the host, or a caller standing in for it, sets it.</summary>
        public string ID { get; set; }

        protected virtual bool Initialize()
        {
            return true;
        }

        internal void Load()
        {
            lock (this)
            {
                if (_loaded)
                    return;
                _loaded = true;
            }
            Initialize();
        }
    }

    /// <summary>Implemented by a module that is an extension with a licence state.</summary>
    public interface IExtensionConfig
    {
        string Message { get; set; }
        string ProductName { get; set; }
        ExtensionState State { get; set; }
    }

    public enum ExtensionState
    {
        Disabled,
        Enabled
    }

    /// <summary>Common part of buttons, combo boxes and tools.</summary>
    public abstract class PlugIn
    {
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public abstract class Button : PlugIn
    {
        protected virtual void OnClick()
        {
        }
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public abstract class ComboBox : PlugIn
    {
        private object _selectedItem;

        public ObservableCollection<object> ItemCollection { get; } = new ObservableCollection<object>();

        /// <summary>Setting another item raises OnSelectionChange, as a choice in the host's drop-down does.</summary>
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                OnSelectionChange(value as ComboBoxItem);
            }
        }

        public void Add(ComboBoxItem item)
        {
            ItemCollection.Add(item);
        }

        public void Clear()
        {
            ItemCollection.Clear();
            _selectedItem = null;
        }

        protected virtual void OnSelectionChange(ComboBoxItem item)
        {
        }
    }

    /// <summary>Base of the map and layout tools.</summary>
    public abstract class Tool : PlugIn
    {
        public System.Windows.Input.Cursor Cursor { get; set; }

        protected virtual Task OnToolActivateAsync(bool active)
        {
            return Task.CompletedTask;
        }
    }
}

namespace ArcGIS.Desktop.Framework.Dialogs
{
    using System.Windows;

    /// <summary>Writes the caption and the text to standard output and returns the default button.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return Show(messageText, "", MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageText, string caption)
        {
            return Show(messageText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(messageText, caption, button, icon, DefaultResult(button));
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            Console.WriteLine(caption);
            Console.WriteLine(messageText);
            return defaultResult;
        }

        private static MessageBoxResult DefaultResult(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    return MessageBoxResult.Yes;
                default:
                    return MessageBoxResult.OK;
            }
        }
    }
}

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    /// <summary>Runs the delegate at once on the calling thread; its result or exception is in the returned task.</summary>
    public static class QueuedTask
    {
        public static Task Run(Action action, TaskCreationOptions creationFlags = TaskCreationOptions.None) => Run(action, null, creationFlags);
        public static Task<T> Run<T>(Func<T> function, TaskCreationOptions creationFlags = TaskCreationOptions.None) => Run(function, null, creationFlags);
        public static Task Run(Func<Task> function, TaskCreationOptions creationFlags = TaskCreationOptions.None) => Run(function, null, creationFlags);

        public static Task Run(Action action, Progressor progressor, TaskCreationOptions creationFlags = TaskCreationOptions.None)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        internal static Task<T> Run<T>(Func<T> function, Progressor progressor, TaskCreationOptions creationFlags = TaskCreationOptions.None)
        {
            try
            {
                return Task.FromResult(function());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        internal static Task Run(Func<Task> function, Progressor progressor, TaskCreationOptions creationFlags = TaskCreationOptions.None)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }

    /// <summary>A progress dialog: keeps its message and maximum; nothing is drawn.</summary>
    public class ProgressDialog : IDisposable
    {
        public ProgressDialog(string message, string cancelMessage, bool delayedShow)
            : this(message, cancelMessage, 0, delayedShow)
        {
        }

        public ProgressDialog(string message, string cancelMessage, uint maxValue, bool delayedShow)
        {
            Message = message;
            Max = maxValue;
        }

        internal string Message { get; }
        internal uint Max { get; }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Progressor
    {
        public uint Max { get; set; }
        public uint Value { get; set; }
        public string Message { get; set; }
        public string Status { get; set; }
    }

    public class CancelableProgressor : Progressor
    {
        internal CancelableProgressor(CancellationToken token)
        {
            CancellationToken = token;
        }

        public CancellationToken CancellationToken { get; }
    }

    /// <summary>Progress of a cancelable job shown in a ProgressDialog; Max, Value and Message are those of its Progressor.</summary>
    public class CancelableProgressorSource
    {
        public CancelableProgressorSource(ProgressDialog progressDialog)
        {
            CancellationTokenSource = new CancellationTokenSource();
            Progressor = new CancelableProgressor(CancellationTokenSource.Token)
            {
                Max = progressDialog?.Max ?? 0,
                Message = progressDialog?.Message
            };
        }

        public CancellationTokenSource CancellationTokenSource { get; }
        public CancelableProgressor Progressor { get; }

        public uint Max
        {
            get => Progressor.Max;
            set => Progressor.Max = value;
        }

        public uint Value
        {
            get => Progressor.Value;
            set => Progressor.Value = value;
        }

        public string Message
        {
            get => Progressor.Message;
            set => Progressor.Message = value;
        }
    }
}
