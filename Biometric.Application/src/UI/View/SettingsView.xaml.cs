/*
 * Code-behind for the settings user control; it only loads the XAML-defined layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using MediatR;
using Biometric.Application.UI.ViewModel;
using Biometric.Core.Interfaces;
using Biometric.Core.Enums;
using Biometric.UI.Common.ViewModel;

namespace Biometric.Application.UI.View;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
