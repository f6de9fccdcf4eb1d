/*
 * Backs an edit form for a Hikvision controller. SetController loads a controller view and its
 * JSON settings into bindable properties, and the save command packs them back into an
 * EditHikvisionControllerCommand sent through the mediator. The class listens to its own
 * PropertyChanged event, so every assignment to SelectedWorkingMode rebuilds Buttons with two
 * mode-specific defaults. SetController relies on this by setting the mode before it overwrites
 * Buttons from stored settings. The group list is fetched asynchronously after SetController
 * returns, with an extra Id 0 entry for no group that becomes null on save. Buttons are added and
 * removed in pairs, bounded by the commands and the two visibility flags.
 */
using Biometric.Application.Models;
using Biometric.Application.Requests.Controllers.Command.EditHikvisionController;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.Requests.ControllerGroups.Request.GetControllerGropList;
using Biometric.Application.Requests.ControllerGroups.Request;
using Biometric.Application.UI.ViewModel.Controllers;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using MediatR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Biometric.Core.Enums;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Biometric.Core.Models;
using Biometric.Application.UI.Extensions;

namespace Biometric.Application.UI.ViewModel
{
    public sealed class HikvisionControllerEditViewModel : DisposableViewModelBase
    {
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IMediator _mediator;

        private CommandStatus _status;
        private ControllerSettingsFilterType _selectedFilter;
        
        /// <summary>
        /// Stays null until SelectedWorkingMode is first assigned, so anything that reads
        /// Buttons.Count needs SetController or a mode assignment to have run first.
        /// </summary>
        private ObservableCollection<ButtonConfigItemViewModel> _buttons;
        private bool _isCustomButtonsEnabled;

        private bool _isFineTuningEnabled;
        private string _serverAddress;
        private int? _serverPort;
        private int? _timeout;
        
        private bool? _isSuccessful;
        private ControllerGroupView _selectedControllerGroup;
        private WorkingMode _selectedWorkingMode;
        private string _controllerTitle;
        private string _controllerAddress;
        private int _webPort;
        private int _apiPort;
        private string _login;
        private string _password;
        private string _message;
        private IEnumerable<ControllerGroupView> _controllerGroups;
        private HikvisionEventStorageMode _selectedStoregeMode;
        private int _eventStoragePeriod;
        private int _inependentSwipeInterval;
        private int _recognitionInterval;
        private bool _isSendAddressEnabled;
        /// <summary>
        /// Set only by SetController; the save command reads its InternalId, so saving needs
        /// SetController to have run.
        /// </summary>
        public ControllerView Controller { get; private set; }

        public IEnumerable<ControllerGroupView> ControllerGroups
        {
            get => _controllerGroups;
            set
            {
                _controllerGroups = value;
                OnPropertyChanged(nameof(ControllerGroups));
            }
        }

        public ControllerGroupView SelectedControllerGroup
        {
            get => _selectedControllerGroup;
            set
            {
                _selectedControllerGroup = value;
                OnPropertyChanged(nameof(SelectedControllerGroup));
            }
        }

        /// <summary>
        /// Offers only Attendance and Independent, and the query runs again on every read.
        /// SetController can still assign a stored mode outside this list, and for such a mode the
        /// handler leaves Buttons as it was.
        /// </summary>
        public IEnumerable<WorkingMode> WorkingModes => Enum.GetValues(typeof(WorkingMode)).Cast<WorkingMode>()
            .Where(wm => wm == WorkingMode.Attendance || wm == WorkingMode.Independent);


        /// <summary>
        /// The setter has no equality check, so assigning the current value still raises the event
        /// and the handler still resets Buttons.
        /// </summary>
        public WorkingMode SelectedWorkingMode
        {
            get => _selectedWorkingMode;
            set
            {
                _selectedWorkingMode = value;
                OnPropertyChanged(nameof(SelectedWorkingMode));
            }
        }

        /// <summary>
        /// Offers every storage mode except Time, in the order Enum.GetValues returns them.
        /// </summary>
        public IEnumerable<HikvisionEventStorageMode> StorageModes => Enum.GetValues(typeof(HikvisionEventStorageMode)).Cast<HikvisionEventStorageMode>()
            .Where(sm => sm != HikvisionEventStorageMode.Time);

        public HikvisionEventStorageMode SelectedStorageMode
        {
            get => _selectedStoregeMode;
            set
            {
                _selectedStoregeMode = value;
                OnPropertyChanged(nameof(SelectedStorageMode));
            }
        }

        public int EventStoragePeriod
        {
            get => _eventStoragePeriod;
            set
            {
                _eventStoragePeriod = value;
                OnPropertyChanged(nameof(EventStoragePeriod));
            }
        }

        public int InependentSwipeInterval
        {
            get => _inependentSwipeInterval;
            set
            {
                _inependentSwipeInterval = value;
                OnPropertyChanged(nameof(InependentSwipeInterval));
            }
        }

        public int RecognitionInterval
        {
            get => _recognitionInterval;
            set
            {
                _recognitionInterval = value;
                OnPropertyChanged(nameof(RecognitionInterval));
            }
        }

        public string ControllerTitle
        {
            get => _controllerTitle;
            set
            {
                _controllerTitle = value;
                OnPropertyChanged(nameof(ControllerTitle));
            }
        }

        public string ControllerAddress
        {
            get => _controllerAddress;
            set
            {
                _controllerAddress = value;
                OnPropertyChanged(nameof(ControllerAddress));
            }
        }

        public int WebPort
        {
            get => _webPort;
            set
            {
                _webPort = value;
                OnPropertyChanged(nameof(WebPort));
            }
        }

        public int ApiPort
        {
            get => _apiPort;
            set
            {
                _apiPort = value;
                OnPropertyChanged(nameof(ApiPort));
            }
        }

        public string Login
        {
            get => _login;
            set
            {
                _login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                _serverAddress = value;
                OnPropertyChanged(nameof(ServerAddress));
            }
        }

        public int? ServerPort
        {
            get => _serverPort;
            set
            {
                _serverPort = value;
                OnPropertyChanged(nameof(ServerPort));
            }
        }

        public int? Timeout
        {
            get => _timeout;
            set
            {
                _timeout = value;
                OnPropertyChanged(nameof(Timeout));
            }
        }

        public bool IsFineTuningEnabled
        {
            get => _isFineTuningEnabled;
            set
            {
                _isFineTuningEnabled = value;
                OnPropertyChanged(nameof(IsFineTuningEnabled));
            }
        }

        public bool IsSendAddressEnabled
        {
            get => _isSendAddressEnabled;
            set
            {
                _isSendAddressEnabled = value;
                OnPropertyChanged(nameof(IsSendAddressEnabled));
            }
        }

        public bool IsCustomButtonsEnabled
        {
            get => _isCustomButtonsEnabled;
            set
            {
                _isCustomButtonsEnabled = value;
                OnPropertyChanged(nameof(IsCustomButtonsEnabled));
            }
        }
        /// <summary>
        /// These are computed and have no change notification of their own, so the commands and the
        /// mode handler raise them by hand. With pairs the counts go 2, 4, 6: remove shows at 4 and
        /// 6, and add shows at 2 and 4. A stored odd count such as 3 shows both.
        /// </summary>
        public bool IsRemoveButtonVisible => Buttons.Count >= 3;
        public bool IsAddButtonVisible => Buttons.Count <= 4;

        /// <summary>
        /// Replacing the collection raises Buttons only, and the two visibility flags are refreshed
        /// only where a caller raises them explicitly.
        /// </summary>
        public ObservableCollection<ButtonConfigItemViewModel> Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool? IsSuccessful
        {
            get => _isSuccessful;
            set
            {
                _isSuccessful = value;
                OnPropertyChanged(nameof(IsSuccessful));
            }
        }

        public CommandStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public ControllerSettingsFilterType SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        public ICommand SaveCommand { get; }
        public ICommand AddButtonCommand { get; }
        public ICommand RemoveButtonCommand { get; }

        public HikvisionControllerEditViewModel(ILocalizationProvider localizationProvider, IMediator mediator)
        {
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            AddButtonCommand = new RelayCommand(ExecuteAddButtonCommand);
            RemoveButtonCommand = new RelayCommand(ExecuteRemoveButtonCommand);

            _localizationProvider = localizationProvider;
            _mediator = mediator;

            IsFineTuningEnabled = false;

            // Starts as an empty sequence because FillControllerGroups appends to it rather than
            // replacing it.
            ControllerGroups = new List<ControllerGroupView>()
            {
            };

            Status = CommandStatus.Stopped;
            // Subscribed last. From here on, each SelectedWorkingMode assignment fills Buttons
            // through this handler.
            PropertyChanged += OnSelectedWorkingModeChanged;
        }

        private void OnSelectedWorkingModeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs for every property change of this instance, so it filters to
            // SelectedWorkingMode. Any assignment, including the one in SetController, discards
            // the current Buttons along with any user-added pairs.
            if (e.PropertyName != nameof(SelectedWorkingMode))
                return;

            // Both Independent defaults use the same label and open the door.
            if (SelectedWorkingMode == WorkingMode.Independent)
            {
                Buttons = new ObservableCollection<ButtonConfigItemViewModel>()
                {
                    new ButtonConfigItemViewModel { Name = _localizationProvider.GetResourceByName("UnlockFrontButtonLabel"), ActionType = ControllerEventActionType.OpenDoor },
                    new ButtonConfigItemViewModel { Name = _localizationProvider.GetResourceByName("UnlockFrontButtonLabel"), ActionType = ControllerEventActionType.OpenDoor },

                };
            }

            if (SelectedWorkingMode == WorkingMode.Attendance)
            {
                Buttons = new ObservableCollection<ButtonConfigItemViewModel>()
                {
                    new ButtonConfigItemViewModel { Name = _localizationProvider.GetResourceByName("OpenAttendanceButtonLabel"), ActionType = ControllerEventActionType.OpenAttendance },
                    new ButtonConfigItemViewModel { Name = _localizationProvider.GetResourceByName("CloseAttendanceButtonLabel"), ActionType = ControllerEventActionType.CloseAttendance },
                };
            }

            // The visibility flags are derived from Buttons.Count and have no setter, so they must
            // be raised here after the replacement.
            OnPropertyChanged(nameof(Buttons));
            OnPropertyChanged(nameof(IsRemoveButtonVisible));
            OnPropertyChanged(nameof(IsAddButtonVisible));
        }

        /// <summary>
        /// The controller must be non-null and a HikVision model; otherwise an ArgumentException
        /// carries the member name as its message. Settings must also deserialize to an object, so
        /// a JSON literal null is refused.
        /// </summary>
        public void SetController(ControllerView controller)
        {
            if (controller.ControllerModel != ControllerModelEnum.HikVision)
                throw new ArgumentException(nameof(controller.ControllerModel));

            var connectionProperties = JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(controller.Settings);
            if (connectionProperties == null)
                throw new ArgumentException(nameof(controller.Settings));

            Controller = controller;
            ControllerTitle = controller.Title;
            ControllerAddress = connectionProperties.Ip;
            Login = connectionProperties.Login;
            Password = connectionProperties.Password;
            Timeout = connectionProperties.Timeout;

            ServerAddress = connectionProperties.ServerAddress;
            ServerPort = connectionProperties.ServerPort;
            WebPort = connectionProperties.WebPort;
            ApiPort = connectionProperties.ApiPort;
            Timeout = connectionProperties.Timeout;

            // Must come before the Buttons block below, because this assignment fires the handler
            // that loads the mode defaults.
            SelectedWorkingMode = controller.WorkingMode;
            IsFineTuningEnabled = connectionProperties.IsCustomAddressEnabled;
            // A settings document that lacks this value counts as enabled.
            IsSendAddressEnabled = connectionProperties.IsSendAddressEnabled ?? true;
            // When the settings hold Buttons, the list is replaced and the defaults just loaded
            // are dropped. Otherwise the defaults stay.
            if (connectionProperties.Buttons != null)
            {
                Buttons = new ObservableCollection<ButtonConfigItemViewModel>();
                foreach (var button in connectionProperties.Buttons)
                {
                    Buttons.Add(
                        new ButtonConfigItemViewModel
                        {
                            Name = button.Name,
                            ActionType = button.ActionType,
                        });
                }
                // Two stored buttons count as the default layout, and any other count, zero
                // included, turns custom buttons on. When the settings hold no Buttons, the flag
                // keeps its previous value.
                IsCustomButtonsEnabled = Buttons.Count() != 2;
            }

            SelectedStorageMode = connectionProperties.StorageMode;
            EventStoragePeriod = connectionProperties.EventStoragePeriod;
            RecognitionInterval = connectionProperties.RecognitionInterval;
            InependentSwipeInterval = connectionProperties.InependentSwipeInterval;

            // FillControllerGroups is async void and is not awaited, so SetController returns
            // before ControllerGroups and SelectedControllerGroup are filled.
            FillControllerGroups(controller.ControllerGroupId);
        }

        /// <summary>
        /// Each call appends to the current sequence, so a second SetController on the same
        /// instance adds a second Id 0 entry and a second copy of the fetched groups.
        /// ControllerGroups ends up as a deferred Append/Concat chain over the mediator result,
        /// enumerated again on each read.
        /// </summary>
        private async void FillControllerGroups(int? controllerGroupId)
        {
            var controllerGroupsListRequest = new GetControllerGropListRequest();
            var result = await _mediator.Send(controllerGroupsListRequest);
            
            // The Id 0 entry is the no-group choice; the save command turns Id 0 back into a null
            // group id.
            ControllerGroups = ControllerGroups.Append(new ControllerGroupView { Id = 0, IsDeleted = false, Name = _localizationProvider.GetResourceByName("NoControllerGroupLabel") });
            ControllerGroups = ControllerGroups.Concat(result);
            // A controller with no group maps to 0. For example, ControllerGroupId null selects
            // the NoControllerGroupLabel entry.
            controllerGroupId = controllerGroupId ?? 0;
            // The null-conditional tolerates null elements in the fetched list.
            var controllerGroup = ControllerGroups.FirstOrDefault(cg => cg?.Id == controllerGroupId);
            // An id that is not in the list falls back to the first item, which is the no-group
            // entry when the list started empty.
            SelectedControllerGroup = controllerGroup != null ? controllerGroup : ControllerGroups.FirstOrDefault();
        }

        private void ExecuteRemoveButtonCommand(object obj)
        {
            // A pair is the smallest unit, so at 2 or fewer buttons nothing is removed.
            if (Buttons.Count() < 3)
                return;
            
            // An even count drops a whole pair, so 6 becomes 4. An odd count, which only a stored
            // list can have, drops one item to get back to even, so 5 becomes 4 and 3 becomes 2.
            if(Buttons.Count() % 2 == 0)
            {
                Buttons.Remove(Buttons.Last());
            }

            Buttons.Remove(Buttons.Last());

            OnPropertyChanged(nameof(IsRemoveButtonVisible));
            OnPropertyChanged(nameof(IsAddButtonVisible));
        }

        private void ExecuteAddButtonCommand(object obj)
        {
            // The limit is checked on the count before adding, so 4 becomes 6 while 5 or more is
            // refused. From a stored odd 3 the result is 5.
            if (Buttons.Count() >= 5)
                return;

            // Placeholders use the literal Name and ActionType None, not localized text.
            Buttons.Add(new ButtonConfigItemViewModel() { Name = "Name", ActionType = ControllerEventActionType.None });
            Buttons.Add(new ButtonConfigItemViewModel() { Name = "Name", ActionType = ControllerEventActionType.None });

            OnPropertyChanged(nameof(IsRemoveButtonVisible));
            OnPropertyChanged(nameof(IsAddButtonVisible));
        }

        /// <summary>
        /// async void, so exceptions from the mediator are caught here. If Send throws, the save
        /// is marked unsuccessful and Status returns to Stopped.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            Status = CommandStatus.Running;
            try
            {
            // The body runs on a thread-pool thread, so Buttons is read there and IsSuccessful,
            // Message and Status raise PropertyChanged off the calling thread.
            await Task.Run(async () =>
            {
                // The name and action of each item are copied into tuples, so the command holds
                // the values as they were when the save began.
                var buttons = new List<(string Name, ControllerEventActionType ActionType)>
                ();
                
                foreach(var buttonConfig in Buttons)
                {
                    buttons.Add(
                        (
                            buttonConfig.Name,
                            buttonConfig.ActionType
                        ));
                }

                // Both the no-group entry (Id 0) and an empty selection become a null
                // ControllerGroupId. IsCustomButtonsEnabled is sent as the constant true, whatever
                // the property holds.
                var command = new EditHikvisionControllerCommand()
                {
                    ControllerInternalId = Controller.InternalId,
                    Address = ControllerAddress,
                    Title = ControllerTitle,
                    ApiPort = ApiPort,
                    WebPort = WebPort,
                    Login = Login,
                    Password = Password,
                    ControllerGroupId = SelectedControllerGroup?.Id == 0 ? null : SelectedControllerGroup?.Id,
                    WorkingMode = SelectedWorkingMode,
                    Buttons = buttons,
                    IsCustomButtonsEnabled = true,
                    IsFineTuningEnabled = IsFineTuningEnabled,
                    ServerAddress = ServerAddress,
                    ServerPort = ServerPort,
                    Timeout = Timeout,
                    StorageMode = SelectedStorageMode,
                    EventStoragePeriod = EventStoragePeriod,
                    RecognitionInterval = RecognitionInterval,
                    InependentSwipeInterval = InependentSwipeInterval,
                    IsSendAddressEnabled = IsSendAddressEnabled,
                };

                var result = await _mediator.Send(command);
                IsSuccessful = result.IsSuccessful;
                // The result's status code is turned into a localized message for display.
                Message = _localizationProvider.GetResourceByStatusCode(result.Status);
                Status = CommandStatus.Stopped;
            });
            }
            catch (Exception ex)
            {
                // Status is reset here as well, because an exception skips the reset inside the
                // task body.
                IsSuccessful = false;
                Message = ex.Message;
                Status = CommandStatus.Stopped;
            }
        }

        /// <summary>
        /// Nothing is released; the only event subscription in this class is the instance's own
        /// handler on its own PropertyChanged.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
