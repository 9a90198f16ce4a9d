namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to set up a new shot group. It carries no payload.
	/// </summary>
	public class OnSetupNewShotGroupEvent : BaseEvent
	{
		//No Data
	}
}
