/*
 * Contract for objects advanced by a parameterless Tick call that returns nothing.
 */
namespace Zenlanix.Tools
{
    public interface ITickable
    {
        void Tick();
    }
}
