/*
 * A single handler that saves an employee's fingerprint template and, by its contract, reloads
 * controller data.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;

public interface IFingerprintTemplateHandler
{
    /// <summary>
    /// Сохранить отпечаток в базу данных
    /// и перезагрузить данные контроллеров
    /// </summary>
    /// <param name="template">Отпечаток сотрудника</param>
    void Handle(FingerprintTemplate template);
}
