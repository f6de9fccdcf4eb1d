namespace Biometric.Front.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически с помощью StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Biometric.Front.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance was already closed.
        /// </summary>
        public static string AttendanceAlreadyClose {
            get {
                return ResourceManager.GetString("AttendanceAlreadyClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance is already opened.
        /// </summary>
        public static string AttendanceAlreadyOpen {
            get {
                return ResourceManager.GetString("AttendanceAlreadyOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance close was registered.
        /// </summary>
        public static string AttendanceClose {
            get {
                return ResourceManager.GetString("AttendanceClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance open was registered.
        /// </summary>
        public static string AttendanceOpen {
            get {
                return ResourceManager.GetString("AttendanceOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance open was registered using scanner.
        /// </summary>
        public static string AttendanceOpenWithScanner {
            get {
                return ResourceManager.GetString("AttendanceOpenWithScanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Attendance has been registered.
        /// </summary>
        public static string AttendanceSend {
            get {
                return ResourceManager.GetString("AttendanceSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Put your card to reader or press &quot;Enter&quot;.
        /// </summary>
        public static string CardText {
            get {
                return ResourceManager.GetString("CardText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close.
        /// </summary>
        public static string CloseBtnTitle {
            get {
                return ResourceManager.GetString("CloseBtnTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close.
        /// </summary>
        public static string CloseOpenAttendance {
            get {
                return ResourceManager.GetString("CloseOpenAttendance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось подключиться к Pipe.
        /// </summary>
        public static string CouldNotConnectPipe {
            get {
                return ResourceManager.GetString("CouldNotConnectPipe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Could not find the user.
        /// </summary>
        public static string CouldNotFindUser {
            get {
                return ResourceManager.GetString("CouldNotFindUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось отправить смену.
        /// </summary>
        public static string CouldnotSendAttendence {
            get {
                return ResourceManager.GetString("CouldnotSendAttendence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        public static string DateTitle {
            get {
                return ResourceManager.GetString("DateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete.
        /// </summary>
        public static string DeleteText {
            get {
                return ResourceManager.GetString("DeleteText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Device connected!.
        /// </summary>
        public static string DeviceConnected {
            get {
                return ResourceManager.GetString("DeviceConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Device hasn&apos;t been connected.
        /// </summary>
        public static string DeviceNo {
            get {
                return ResourceManager.GetString("DeviceNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Already enrolled.
        /// </summary>
        public static string Enrolled {
            get {
                return ResourceManager.GetString("Enrolled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Enroll successful..
        /// </summary>
        public static string EnrollSuc {
            get {
                return ResourceManager.GetString("EnrollSuc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Employee does not match!.
        /// </summary>
        public static string ErrorRole {
            get {
                return ResourceManager.GetString("ErrorRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed FP Init.
        /// </summary>
        public static string FailedFPInit {
            get {
                return ResourceManager.GetString("FailedFPInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Fingerprint.
        /// </summary>
        public static string Fingerprint {
            get {
                return ResourceManager.GetString("Fingerprint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Verification by fingerprint or card.
        /// </summary>
        public static string FingersText {
            get {
                return ResourceManager.GetString("FingersText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Front administrator.
        /// </summary>
        public static string FrontAdmin {
            get {
                return ResourceManager.GetString("FrontAdmin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Initialized.
        /// </summary>
        public static string Init {
            get {
                return ResourceManager.GetString("Init", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Launched.
        /// </summary>
        public static string Launched {
            get {
                return ResourceManager.GetString("Launched", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Loading settings....
        /// </summary>
        public static string LoadingSettings {
            get {
                return ResourceManager.GetString("LoadingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на min.
        /// </summary>
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Name.
        /// </summary>
        public static string NameTitle {
            get {
                return ResourceManager.GetString("NameTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No Connections.
        /// </summary>
        public static string NoConection {
            get {
                return ResourceManager.GetString("NoConection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not recognized.
        /// </summary>
        public static string NotRecognized {
            get {
                return ResourceManager.GetString("NotRecognized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на In progress since {0}.
        /// </summary>
        public static string OpenedAttendanceTitle {
            get {
                return ResourceManager.GetString("OpenedAttendanceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Biometric iiko plugin not started! Contact the plugin developer!.
        /// </summary>
        public static string PluginNotStarted {
            get {
                return ResourceManager.GetString("PluginNotStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Plug-in version.
        /// </summary>
        public static string PluginVers {
            get {
                return ResourceManager.GetString("PluginVers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Press 1 finger.
        /// </summary>
        public static string Press1 {
            get {
                return ResourceManager.GetString("Press1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Press 2 finger.
        /// </summary>
        public static string Press2 {
            get {
                return ResourceManager.GetString("Press2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Press 3 finger again.
        /// </summary>
        public static string Press3 {
            get {
                return ResourceManager.GetString("Press3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Biometric Plugin.
        /// </summary>
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Put your finger on scaner.
        /// </summary>
        public static string PutFingerTitle {
            get {
                return ResourceManager.GetString("PutFingerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Employee registration.
        /// </summary>
        public static string RegEmp {
            get {
                return ResourceManager.GetString("RegEmp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Scan.
        /// </summary>
        public static string Scan {
            get {
                return ResourceManager.GetString("Scan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sensor offline!.
        /// </summary>
        public static string ScannerOffline {
            get {
                return ResourceManager.GetString("ScannerOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sending the request.
        /// </summary>
        public static string SendReqest {
            get {
                return ResourceManager.GetString("SendReqest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Started.
        /// </summary>
        public static string Started {
            get {
                return ResourceManager.GetString("Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Synchronize devices.
        /// </summary>
        public static string SyncDevices {
            get {
                return ResourceManager.GetString("SyncDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit Biometric settings.
        /// </summary>
        public static string TitleWpf {
            get {
                return ResourceManager.GetString("TitleWpf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Try again.
        /// </summary>
        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Sorry! Something went wrong... Please try again later.
        /// </summary>
        public static string WentWrong {
            get {
                return ResourceManager.GetString("WentWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Incorrect Finger-scanner selected!(.
        /// </summary>
        public static string WrongPlugin {
            get {
                return ResourceManager.GetString("WrongPlugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Incorrect fingerprint scanner selected!.
        /// </summary>
        public static string WrongPluginFp {
            get {
                return ResourceManager.GetString("WrongPluginFp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Install drives!.
        /// </summary>
        public static string ZkInst {
            get {
                return ResourceManager.GetString("ZkInst", resourceCulture);
            }
        }
    }
}
