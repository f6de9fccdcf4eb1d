using System;

namespace Biometric.Front.Helpers {
    public static class OSHelper {
        /// <summary>
        /// PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows. A 64-bit
        /// process implies 64-bit Windows, so both get x64.
        /// </summary>
        public static OSType Check() {
            try {
                bool is64Bit = IntPtr.Size == 8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
                if (is64Bit) return OSType.x64;
                return OSType.x32;
            }
            catch (Exception) {
                // The original exception and its message are dropped.
                throw new Exception();
            }
        }
    }
}
