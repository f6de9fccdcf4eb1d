using Microsoft.Win32;

namespace Biometric.Front.Helpers {
    /// <summary>
    /// Checks the registry for the COM classes and type libraries that the scanner components
    /// register.
    /// </summary>
    internal class Dll {

        /// <summary>
        /// Looks under Wow6432Node first, so the 32-bit registration is found when the view is
        /// 64-bit, then falls back to the plain CLSID key.
        /// </summary>
        public bool СheckZKOnline() {
            string clsid = "{A318A9AC-E75F-424C-9364-6B40A848FC6B}";

            // open base key on HKEY_CLASSES_ROOT (for all users)
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default)) {
                // try to open subkey "Wow6432Node\CLSID\{...}" first
                RegistryKey coclass = root.OpenSubKey($@"Wow6432Node\CLSID\{clsid}");

                // can not find subkey "Wow6432Node\CLSID\{...}",
                // try to open subkey "CLSID\{...}
                if (coclass == null)
                    coclass = root.OpenSubKey($@"CLSID\{clsid}");

                // The key opened here is not covered by the using block, so it is disposed by hand
                // before returning.
                if (coclass != null) {
                    coclass.Dispose();
                    return true;
                }
                return false;
            }
        }

        public bool СheckZKOnline_ocx() {
            string clsid = "{02060A64-B3DC-43C3-A85B-5F5BABAB57BC}";

            // open base key on HKEY_CLASSES_ROOT (for all users)
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default)) {
                // Type libraries are only looked up under TypeLib, with no Wow6432Node fallback as
                // the CLSID checks have.
                RegistryKey coclass = root.OpenSubKey($@"TypeLib\{clsid}");

                if (coclass != null) {
                    coclass.Dispose();
                    return true;
                }
                return false;
            }
        }

        public bool СheckZKOnline_key() {
            string clsid = "{D95CB779-00CB-4B49-97B9-9F0B61CAB3C1}";

            // open base key on HKEY_CLASSES_ROOT (for all users)
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default)) {
                RegistryKey coclass = root.OpenSubKey($@"TypeLib\{clsid}");

                if (coclass != null) {
                    coclass.Dispose();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same two-step CLSID lookup as СheckZKOnline, for a different class.
        /// </summary>
        public bool СheckZKFPEngX_Control() {
            string clsid = "{CA69969C-2F27-41D3-954D-A48B941C3BA7}";

            // open base key on HKEY_CLASSES_ROOT (for all users)
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default)) {
                // try to open subkey "Wow6432Node\CLSID\{...}" first
                RegistryKey coclass = root.OpenSubKey($@"Wow6432Node\CLSID\{clsid}");

                // can not find subkey "Wow6432Node\CLSID\{...}",
                // try to open subkey "CLSID\{...}
                if (coclass == null)
                    coclass = root.OpenSubKey($@"CLSID\{clsid}");

                if (coclass != null) {
                    coclass.Dispose();
                    return true;
                }
                return false;
            }
        }
    }
}
