namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised for the subscription upgrade link. It carries no payload.
	/// </summary>
	public class OnLinkSubscriptionUpgradeEvent : BaseEvent
	{
		//No Data
	}
}
