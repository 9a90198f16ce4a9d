namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to create a shot group. It carries no payload.
	/// </summary>
	public class OnCreateShotGroupEvent : BaseEvent
	{
		//No Data
	}
}
