using System.Windows.Input;

namespace Biometric.UI.Common
{
    /// <summary>
    /// A command that runs the given action with the command parameter; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute) => _execute = execute;

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute(parameter!);
    }

    /// <summary>
    /// A command that runs the given asynchronous action with the command parameter; ExecuteAsync
    /// lets a caller wait for it.
    /// </summary>
    public class AsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;

        public AsyncRelayCommand(Func<T, Task> execute) => _execute = execute;

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public async void Execute(object? parameter) => await ExecuteAsync((T)parameter!);

        public Task ExecuteAsync(T parameter) => _execute(parameter);
    }
}
