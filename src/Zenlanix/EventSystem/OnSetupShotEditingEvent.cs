namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to set up shot editing. It carries no payload.
	/// </summary>
	public class OnSetupShotEditingEvent : BaseEvent
	{
		//No Data
	}
}
