using Biometric.Application.Core.Entity.Models;
using System.Collections.Generic;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllerItemCreationModel
    {
        /// <summary>
        /// Unknown is left out of the choices, so the picker offers only concrete device models.
        /// </summary>
        public IEnumerable<ControllerModelEnum> ControllerModels => ((ControllerModelEnum[])Enum.GetValues(typeof(ControllerModelEnum)))
            .Where(c => c != ControllerModelEnum.Unknown);
        public ControllerModelEnum ControllerModel { get; set; }
        public string ControllerTitle { get; set; }

        public ControllerItemCreationModel()
        {
            // Starts on ZK so the picker opens with a model already selected.
            ControllerModel = ControllerModelEnum.ZK;
        }
    }
}
