/*
 * A write-only repository for access rights; one Save call both creates and updates.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories
{
    public interface IAccessRightRepository
    {
        /// <summary>
        /// Сохранить или создать право доступа в базе
        /// </summary>
        /// <param name="accessRight">Право доступа</param>
        void Save(AccessRight accessRight);
    }
}
