namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to open the session browser. It carries no payload.
	/// </summary>
	public class OnOpenSessionBrowserEvent : BaseEvent
	{
		//No Data
	}
}
