using System;
using Biometric.ApiClient.Models;
using Biometric.Front.DTOs;

namespace Biometric.Front.Controllers {
    /// <summary>
    /// Базовый класс для контролеров.
    /// </summary>
    public abstract class BaseController : IDisposable {
        /// <summary>
        /// Слушатель
        /// </summary>
        public BaseControllerListener Listener { get; set; }
        
        /// <summary>
        /// Метод синхронизации
        /// </summary>
        public abstract void TrySynchronize();

        /// <summary>
        /// Метод возвращает контроллер
        /// </summary>
        /// <returns>Возвращает контроллер</returns>
        public abstract Controller GetController();
        
        /// <summary>
        /// Метод освобождения ресурсов.
        /// </summary>
        public abstract void Dispose();
    }

    /// <summary>
    /// Базовый класс для слушателей.
    /// </summary>
    public abstract class BaseControllerListener : IDisposable {
        /// <summary>
        /// Событие обработки карты сотрудника.
        /// </summary>
        public Action<BiometricEventDTO> EmployeeCardRolled;

        /// <summary>
        /// Метод переподключения.
        /// </summary>
        public abstract void Reconnect();

        /// <summary>  
        ///   Реализует интерфейс <see cref="IDisposable"/>.  
        /// </summary>  
        public abstract void Dispose();
    }
}
