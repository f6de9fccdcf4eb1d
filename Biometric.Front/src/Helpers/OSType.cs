namespace Biometric.Front.Helpers
{
    /// <summary>
    /// Информация об разрядности ОС
    /// </summary>
    public enum OSType
    {
        /// <summary>
        /// 64-разрядная
        /// </summary>
        x64,

        /// <summary>
        /// 32-разрядная
        /// </summary>
        x32,
    }
}
