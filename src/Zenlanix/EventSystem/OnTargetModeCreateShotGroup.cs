namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to create a shot group in target mode. It carries no payload.
	/// </summary>
	public class OnTargetModeCreateShotGroup : BaseEvent
	{
		//No Data
	}
}
