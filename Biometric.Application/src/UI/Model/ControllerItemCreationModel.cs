using Biometric.Core.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllerItemCreationModel
    {
        /// <summary>
        /// The Pincode keypad is left out of the choices, so the picker offers only device models.
        /// </summary>
        public IEnumerable<ControllerModelEnum> ControllerModels => ((ControllerModelEnum[])Enum.GetValues(typeof(ControllerModelEnum)))
            .Where(c => c != ControllerModelEnum.Pincode);
        public ControllerModelEnum ControllerModel { get; set; }
        public string ControllerTitle { get; set; }

        public ControllerItemCreationModel()
        {
            // Starts on ZK so the picker opens with a model already selected.
            ControllerModel = ControllerModelEnum.ZK;
        }
    }
}
