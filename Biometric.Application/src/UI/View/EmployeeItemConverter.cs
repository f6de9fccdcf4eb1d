using System.Globalization;
using System.Windows.Data;
using Biometric.Application.UI.Model;
using Biometric.Core.Models;

namespace Biometric.Application.UI.View;

/// <summary>
/// Gives each row of the employees list its EmployeeItemModel.
/// </summary>
public sealed class EmployeeItemConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new EmployeeItemModel((Employee)value);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ((EmployeeItemModel)value).Employee;
}

/// <summary>
/// Gives each row of the controllers list its ControllerItemModel.
/// </summary>
public sealed class ControllerItemConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new ControllerItemModel((Controller)value);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ((ControllerItemModel)value).Controller;
}
