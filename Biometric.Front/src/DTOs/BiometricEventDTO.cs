using System;
using Biometric.ApiClient.Models;

namespace Biometric.Front.DTOs {
    /// <summary>  
    ///   Datra Transfer Object для события(ЗУ-складывание, считывание карты и тд).  
    /// </summary>  
    public class BiometricEventDTO {
        /// <summary>  
        ///  Сотрудник для которого  проивозошло  события.
        /// </summary>  
        public Employee Employee { get; set; }

        /// <summary>  
        ///  Открытие смены или закрытие.
        /// </summary>  
        public bool? IsOpenAction { get; set; }

        /// <summary>  
        ///  Дата и время события
        /// </summary>  
        public DateTime DateTime { get; set; }

        /// <summary>  
        ///  Тип биометрии полученый с  биометрического устройства.
        /// </summary>  
        public BiometricType BiometricType { get; set; }
        
        /// <summary>  
        ///  Режим, который авторизует сотрудника  
        /// </summary>  
        public RoleModel RoleMode { get; set; }  
        
        /// <summary>  
        ///  Контроллер, вызвавший событие.  
        /// </summary>  
        public Controller Controller { get; set; }  
    }
}
