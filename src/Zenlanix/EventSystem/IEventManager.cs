namespace Zenlanix.EventSystem
{
    public interface IEventManager
    {
        T GetEvent<T>();
    }
}
