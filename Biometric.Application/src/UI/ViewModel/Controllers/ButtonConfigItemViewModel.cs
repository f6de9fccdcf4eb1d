using Biometric.Core.Enums;
using Biometric.UI.Common.ViewModel;

namespace Biometric.Application.UI.ViewModel.Controllers
{
    /// <summary>
    /// One button of a Hikvision terminal on its edit screen: its label and the action it starts.
    /// </summary>
    public class ButtonConfigItemViewModel : ViewModelBase
    {
        public string? Name { get; set; }
        public ControllerEventActionType ActionType { get; set; }
    }
}
