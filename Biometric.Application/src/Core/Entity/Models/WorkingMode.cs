/*
 * Controller working modes; Default is zero here, unlike BiometricMode, where Default is four.
 */
using Biometric.ApiClient.Models;

namespace Biometric.Application.Core.Entity.Models
{
    public enum WorkingMode
    {
        Default = 0,

        TimeControl = 1,

        Main = 2,

        MultiControl = 3
    }
}
