namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised when the side bar expands. It carries no payload.
	/// </summary>
	public class OnSideBarExpand : BaseEvent
	{
		//No Data
	}
}
