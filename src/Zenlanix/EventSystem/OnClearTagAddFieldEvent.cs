namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to clear the tag entry field. It carries no payload.
	/// </summary>
	public class OnClearTagAddFieldEvent : BaseEvent
	{
		//No Data
	}
}
