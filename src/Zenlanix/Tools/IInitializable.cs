/*
 * Contract for types that expose a single initialization entry point.
 */
namespace Zenlanix.Tools
{
    public interface IInitializable
    {
        void InitializeAsync();
    }
}
