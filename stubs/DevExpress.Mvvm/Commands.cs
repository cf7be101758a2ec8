// Stand-in for an unserved library, written from its callers: delegate-backed commands.
using System.Reflection;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    /// <summary>
    /// With useCommandManager, CanExecuteChanged is hooked to the WPF command manager's requery
    /// event when that assembly is loaded (found by name, so this library stays free of WPF).
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private static readonly EventInfo RequerySuggested =
            Type.GetType("System.Windows.Input.CommandManager, PresentationCore")?.GetEvent("RequerySuggested");

        private readonly bool _useCommandManager;
        private EventHandler _canExecuteChanged;

        protected DelegateCommandBase(bool useCommandManager)
        {
            _useCommandManager = useCommandManager && RequerySuggested != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_useCommandManager) RequerySuggested.AddEventHandler(null, value);
                else _canExecuteChanged += value;
            }
            remove
            {
                if (_useCommandManager) RequerySuggested.RemoveEventHandler(null, value);
                else _canExecuteChanged -= value;
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);

        void ICommand.Execute(object parameter)
        {
            if (CanExecuteCore(parameter))
                ExecuteCore(parameter);
        }

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, null, true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool useCommandManager = true) : base(useCommandManager)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod;
        }

        protected override bool CanExecuteCore(object parameter) => _canExecute == null || _canExecute();

        protected override void ExecuteCore(object parameter) => _execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool useCommandManager = true) : base(useCommandManager)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod;
        }

        private bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        protected override bool CanExecuteCore(object parameter) => CanExecute(Convert(parameter));

        protected override void ExecuteCore(object parameter) => _execute(Convert(parameter));

        /// <summary>
        /// A plain cast, so a parameter of another type (such as a string for an int) throws here,
        /// whereas DevExpress first tries to convert it to T.
        /// </summary>
        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }
    /// <summary>
    /// Command over an asynchronous method; IsExecuting is true while its task runs.
    /// </summary>
    public class AsyncCommand : DelegateCommandBase
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public AsyncCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod = null, bool useCommandManager = true) : base(useCommandManager)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod;
        }

        /// <summary>
        /// Changes to IsExecuting raise no PropertyChanged here, unlike the DevExpress
        /// AsyncCommand, whose IsExecuting can be bound.
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// IsExecuting is not consulted, so the command stays enabled while its task runs; the
        /// DevExpress AsyncCommand reports false then unless AllowMultipleExecution is set.
        /// </summary>
        protected override bool CanExecuteCore(object parameter) => _canExecute == null || _canExecute();

        protected override async void ExecuteCore(object parameter)
        {
            IsExecuting = true;
            try { await _execute(); }
            finally { IsExecuting = false; }
        }
    }

    public class AsyncCommand<T> : DelegateCommandBase
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public AsyncCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod = null, bool useCommandManager = true) : base(useCommandManager)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod;
        }

        public bool IsExecuting { get; private set; }

        /// <summary>
        /// As in AsyncCommand, a running task does not disable the command here, unlike DevExpress.
        /// </summary>
        protected override bool CanExecuteCore(object parameter) => _canExecute == null || _canExecute(Convert(parameter));

        protected override async void ExecuteCore(object parameter)
        {
            IsExecuting = true;
            try { await _execute(Convert(parameter)); }
            finally { IsExecuting = false; }
        }

        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }
}
