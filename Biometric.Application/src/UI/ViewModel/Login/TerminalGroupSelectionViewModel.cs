/*
 * Backs a terminal-group selection screen. On construction it starts a refresh that sends an
 * update command and then a data request through MediatR. The returned network name, organization
 * name and groups are copied into bindable properties. Confirming a group sends a select command
 * with the group's id, and going back asks the state manager to switch to the Icon state.
 * RefreshStatus is Running while a refresh is in progress and is reset to Stopped in a finally
 * block.
 */
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using Biometric.Application.Interfaces;
using Biometric.Application.Requests.Login.Command.SelectTerminalGroup;
using Biometric.Application.Requests.Login.Command.UpdateTerminalData;
using Biometric.Application.Requests.Login.Request.GetTerminalData;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;

using MediatR;

namespace Biometric.Application.UI.ViewModel.Login
{
    /// <summary>
    /// Row for one group in the list. Its setters raise no change notification, so a refresh
    /// replaces whole rows instead of editing them.
    /// </summary>
    public class TerminalGroupSelectionItemViewModel : ViewModelBase
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int TerminalsCount { get; set; }     
        public bool IsMainTerminalExist { get; set; }
    }


    public class TerminalGroupSelectionViewModel : ViewModelBase
    {
        private readonly ILogger<TerminalGroupSelectionViewModel> _logger;
        private readonly IMediator _mediator;
        private readonly IApplicationStateManager _stateManager;

        public AsyncRelayCommand<TerminalGroupSelectionItemViewModel> ConfirmCommand { get; set; }
        public AsyncRelayCommand<object> RefreshCommand { get; set; }
        public AsyncRelayCommand<object> BackCommand { get; set; }
        
        private string? _networkName;

        public string? NetworkName
        {
            get => _networkName;
            set
            {
                _networkName = value;
                OnPropertyChanged(nameof(NetworkName));
            }
        }
        
        private string? _organizationName;
        public string? OrganizationName
        {
            get => _organizationName;
            set
            {
                _organizationName = value;
                OnPropertyChanged(nameof(OrganizationName));
            }
        }
        
        /// <summary>
        /// Not set in the constructor, so it is null until the first refresh assigns it, and it
        /// stays null if that refresh fails.
        /// </summary>
        private ObservableCollection<TerminalGroupSelectionItemViewModel> _terminalGroups;
        public ObservableCollection<TerminalGroupSelectionItemViewModel> TerminalGroups
        {
            get => _terminalGroups;
            set
            {
                _terminalGroups = value;
                OnPropertyChanged(nameof(TerminalGroups));
            }
        }
        
        private CommandStatus _refreshStatus;
        public CommandStatus RefreshStatus
        {
            get => _refreshStatus;
            set
            {
                _refreshStatus = value;
                OnPropertyChanged(nameof(RefreshStatus));
            }
        }

        public TerminalGroupSelectionViewModel(ILogger<TerminalGroupSelectionViewModel> logger, 
            IMediator mediator, 
            IApplicationStateManager stateManager) : base()
        {
            _logger = logger;
            _mediator = mediator;
            _stateManager = stateManager;
            Height = 450;
            Width = 600;
            ConfirmCommand = new AsyncRelayCommand<TerminalGroupSelectionItemViewModel>
                ((item) => ExecuteConfirmCommand(item));
            RefreshCommand = new AsyncRelayCommand<object>((_) => ExecuteRefreshCommand(_));
            BackCommand = new AsyncRelayCommand<object>((_) => ExecuteBackCommand(_));

            // The returned task is not awaited, so the constructor returns at the first await
            // inside the refresh and the rest runs later. Errors are logged inside the method, and
            // the argument is ignored.
            this.ExecuteRefreshCommand(new object());
        }

        /// <summary>
        /// The Send result is discarded. A null model throws when its Id is read, and that
        /// exception is caught and logged like a failed send.
        /// </summary>
        private async Task ExecuteConfirmCommand(TerminalGroupSelectionItemViewModel model)
        {

            try
            {
                var command = new SelectTerminalGroupCommand
                {
                    TerminalGroupId = model.Id
                };
                await _mediator.Send(command);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to execute confirm command");
            }
        }
        
        private async Task ExecuteBackCommand(object arg)
        {
            // Unlike the other two handlers, this method has no try/catch, so any exception from
            // ChangeState leaves the method.
            await _stateManager.ChangeState(ApplicationState.Icon);
        }

        private async Task ExecuteRefreshCommand(object arg)
        {
            try
            {
                // Set before either send so a bound view can show progress. The finally block
                // resets it even when a send throws.
                RefreshStatus = CommandStatus.Running;
                var updateCommand = new UpdateTerminalDataCommand();
                // Awaited before the read so that the following request returns data produced
                // after this update.
                await _mediator.Send(updateCommand);
                var terminalDataRequest = new GetTerminalDataRequest();
                var result = await _mediator.Send(terminalDataRequest);

                // The awaits resume on the caller's synchronisation context (the UI thread in the
                // window), so the bound collections and names are replaced there.
                NetworkName = result.NetworkName;
                OrganizationName = result.OrganizationName;
                // The collection is replaced, not cleared and refilled, so the setter's single
                // notification rebinds the list. For example, a result with three groups yields a
                // new collection of three rows and the old rows are dropped.
                TerminalGroups = new ObservableCollection<TerminalGroupSelectionItemViewModel>(
                    result.TerminalGroups.Select(item => new TerminalGroupSelectionItemViewModel
                    {
                        Id = item.Id,
                        Name = item.Name,
                        TerminalsCount = item.TerminalsCount,
                        IsMainTerminalExist = item.IsMainTerminalExist
                    }));
    
            }
            catch (Exception e)
            {
                // If either send throws, no property has been assigned yet, so the previously
                // shown names and groups stay in place.
                _logger.LogError(e, "Failed to execute refresh command");
            }
            finally 
            {
                RefreshStatus = CommandStatus.Stopped;
            }
        }
    }
}
