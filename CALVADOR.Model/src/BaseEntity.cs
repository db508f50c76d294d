/*
 * Base type for entities; Excute is an empty hook that subclasses override.
 */
namespace CALVADOR.Model
{
    public class BaseEntity
    {
        public virtual void Excute() { }
    }
}
