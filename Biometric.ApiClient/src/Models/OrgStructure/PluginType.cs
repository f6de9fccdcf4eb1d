namespace Biometric.ApiClient.Models.OrgStructure
{
    /// <summary>
    /// Тип плагина для сущности "Плагин"
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// Плагин для интеграции с IIKO
        /// </summary>
        Iiko = 1,

        /// <summary>
        /// Плагин для запросов к платежной системе (ЮКасса)
        /// </summary>
        Payment = 2
    }
}
