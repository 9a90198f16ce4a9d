namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to delete a session. It carries no payload.
	/// </summary>
	public class OnDeleteSessionEvent : BaseEvent
	{
		//No Data
	}
}
