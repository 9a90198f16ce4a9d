/*
 * Marker event declaring no members beyond those inherited from BaseEvent.
 */
namespace Zenlanix.EventSystem
{
	public class OnSetupNewShotGroupInActiveSessionEvent : BaseEvent
	{
		//No Data
	}
}
