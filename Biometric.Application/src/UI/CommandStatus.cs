/*
 * Two-state flag telling whether a command is stopped or running.
 */
namespace Biometric.Application.UI
{
    public enum CommandStatus
    {
        Stopped,
        Running
    }
}
