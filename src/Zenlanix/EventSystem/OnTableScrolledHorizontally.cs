namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised when a table scrolls horizontally. It carries no payload.
	/// </summary>
	public class OnTableScrolledHorizontally : BaseEvent
	{
		//No Data
	}
}
