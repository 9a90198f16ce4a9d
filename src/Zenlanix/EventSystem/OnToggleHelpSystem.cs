namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to toggle the help system. It carries no payload.
	/// </summary>
	public class OnToggleHelpSystem : BaseEvent
	{
		//No Data
	}
}
