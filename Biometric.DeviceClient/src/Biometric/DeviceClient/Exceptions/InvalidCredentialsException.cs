/*
 * Signals a rejected login. The primary-constructor values are copied into properties that only
 * the class can set. The message embeds those values together with the raw response body, which is
 * kept only in the message text.
 */
using System;

namespace Biometric.DeviceClient.Exceptions
{
    public class InvalidCredentialsException(int remainingAttempts, bool isLocked, int secondsUntilNextAttempt, string details) : Exception($"Invalid username or password. Attempts left: {remainingAttempts}, Is locked: {isLocked}, Unlocking via: {secondsUntilNextAttempt} seconds. Response body: {details}")
    {
        public int RemainingAttempts { get; private set; } = remainingAttempts;
        public bool IsLocked { get; private set; } = isLocked;
        public int SecondsUntilNextAttempt { get; private set; } = secondsUntilNextAttempt;
    }
}
