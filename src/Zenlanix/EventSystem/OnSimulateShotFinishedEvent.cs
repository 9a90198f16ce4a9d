namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised when a simulated shot finishes. It carries no payload.
	/// </summary>
	public class OnSimulateShotFinishedEvent : BaseEvent
	{
		//No Data
	}
}
