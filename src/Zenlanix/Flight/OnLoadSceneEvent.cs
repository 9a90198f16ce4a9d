namespace Zenlanix.Flight
{
	/// <summary>
	/// Has no fields and does not derive from BaseEvent.
	/// </summary>
	internal class OnLoadSceneEvent
	{
		//No data
	}
}
