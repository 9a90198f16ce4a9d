namespace Zenlanix.EventSystem
{
	/// <summary>
	/// Raised to fill the shot data fields. It carries no payload.
	/// </summary>
	public class OnFillShotDataFieldsEvent : BaseEvent
	{
		//No Data
	}
}
