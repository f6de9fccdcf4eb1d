/*
 * Contract exposing a settable KeyPressed callback plus explicit calls to start and stop
 * listening.
 */
using System;
using System.Windows.Input;

namespace Biometric.Application.Interfaces
{
    public interface IKeyboardInputListener
    {
        public Action<Key> KeyPressed { get; set; }
        public void StartListen();
        public void StopListen();
    }
}
