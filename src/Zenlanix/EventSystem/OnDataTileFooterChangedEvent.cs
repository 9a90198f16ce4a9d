namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised when a data tile footer changes. It carries no payload.
	/// </summary>
	public class OnDataTileFooterChangedEvent : BaseEvent
	{
		//No Data
	}
}
