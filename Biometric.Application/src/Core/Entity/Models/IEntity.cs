/*
 * Entity contract: an integer Id, plus comparing and applying changes from another entity.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public interface IEntity
    {
        public int Id { get; set; }

        public IEntity ApplyChanges(IEntity entity);
        public bool HasChanges(IEntity entity);
    }
}
