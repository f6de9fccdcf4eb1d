/*
 * Reports the bitness of Windows and whether an executable file is a 32-bit Windows binary, the
 * latter through the kernel32 GetBinaryType call.
 */
using System;
using Biometric.Back;
using System.Runtime.InteropServices;

namespace Biometric.Back.Helpers
{
    public class OSHelper
    {
        // Получить разрядность операционной системы
        public enum OSType
        {
            x64,
            x32
        }

        [DllImport("kernel32.dll")]
        public static extern bool GetBinaryType(string lpApplicationName, out OSHelper.BinaryType lpBinaryType);

        /// <summary>
        /// Only the two values this helper tests are named. Other kinds the API reports arrive as
        /// unnamed numbers.
        /// </summary>
        public enum BinaryType : uint
        {
            SCS_32BIT_BINARY = 0,
            SCS_64BIT_BINARY = 6
        }

        /// <summary>
        /// Returns null only if reading the process or environment information throws.
        /// </summary>
        public static OSType? Check()
        {
            try
            {
                // A 64-bit process implies 64-bit Windows; this variable exists only in a 32-bit
                // process on 64-bit Windows, so x64 is reported in either case.
                var is64 = IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));

                if (is64)
                   return OSType.x64;
                else
                   return OSType.x32;
            }
            catch (Exception e)
            {
                NLogger.Log.Error(e);
                return null;
            }
        }

        // Проверить разрядность дллки

        public static bool ExeType(string ExeFilePath)
        {
            BinaryType tpScanResult;
            bool result = GetBinaryType(ExeFilePath, out tpScanResult);
            if (result == false)
            {
                return false;
            }

            switch (tpScanResult)
            {
                case BinaryType.SCS_32BIT_BINARY:
                    return true;
                case BinaryType.SCS_64BIT_BINARY:
                    return false;

            }

            return false;
        }

    }
}
