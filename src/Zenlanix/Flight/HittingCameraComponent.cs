/*
 * Sets up the hitting-view camera from the SDK screen dimensions and hands it to the shot
 * processing system. The hand-off happens at initialization and again whenever a device connects
 * or hit-zone data arrives. A bool resizer event toggles between this camera and BGCamera over two
 * frames. Getters and setters expose sensor size, lens shift and near plane; the setters are
 * routed through the main-thread dispatcher. InitializeAsync must run before anything else,
 * because it assigns the camera every other method uses.
 */
using Zenlanix.EventSystem;
using Zenlanix.SDK;
using static Zenlanix.SDK.SDKDataModel;
using Zenlanix.Tools;
using System.Collections;
using UnityEngine;

namespace Zenlanix.Flight
{
	[RequireComponent(typeof(Camera))]
	public class HittingCameraComponent : MonoBehaviour, IInitializable
	{
		/// <summary>
		/// Background camera that is activated in place of the hitting camera when the resizer
		/// event passes true.
		/// </summary>
		[SerializeField] private Camera BGCamera;
		/// <summary>
		/// Near plane that DisableChaseCamera restores; it differs from the 0.1 that
		/// EnableChaseCamera applies.
		/// </summary>
		private float _cameraNearPlane = 0.01f;

		#region PRIVATE FIELDS
		private ISDKDataSource _dataSource;
		private Camera _hittingViewCamera;
		#endregion

		#region CONSTANTS
		private const float DefaultCameraNearClipPlane = 0.1f;
		private const float DefaultCameraNearPlane = 0.01f;

		/// <summary>
		/// The conversion rate for display to camera sensor
		/// </summary>
		private const float ConvertToCameraUnits = 10.0f;
		#endregion

		#region PUBLIC METHODS
		public void InitializeAsync()
		{
			_dataSource = CoreServiceLocator.Instance.SDKDataSource;
			// GetComponentInChildren searches this object first, so the Camera required on this
			// object is the one found.
			_hittingViewCamera = GetComponentInChildren<Camera>();
			// Centres the camera vertically on the screen and keeps its x and z. For example, a
			// ScreenHeight of 2.4 puts it at y 1.2.
			_hittingViewCamera.transform.position = new Vector3(_hittingViewCamera.transform.position.x, _dataSource.ScreenHeight / 2f, _hittingViewCamera.transform.position.z);
			// Removed first so that a second initialization does not subscribe twice.
			EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent -= HandleCamera;
			EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent += HandleCamera;
			CoreServiceLocator.Instance.ShotProcessingSystem.SetCameraData(_hittingViewCamera);

			var width = _dataSource.ScreenWidth;
			var height = _dataSource.ScreenHeight;
			// Scales the screen size by ConvertToCameraUnits, so 3 by 2 gives a sensor of 30 by
			// 20. SetSensorSize, unlike this line, applies its values unscaled.
			_hittingViewCamera.sensorSize = new Vector2(width, height) * ConvertToCameraUnits;
		}

		/// <summary>
		/// Setters queue the change on the main-thread dispatcher, so it applies only when the
		/// dispatcher runs it. A getter called straight afterwards may still return the old value.
		/// </summary>
		public void SetSensorSize(float w, float h)
		{
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
			{
				_hittingViewCamera.sensorSize = new Vector2(w, h);
			});
		}

		public Vector2 GetSensorSize()
		{
			return _hittingViewCamera.sensorSize;
		}

		public void SetLensShift(float w, float h)
		{
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
			{
				_hittingViewCamera.lensShift = new Vector2(w, h);
			});
			
		}
					
		public Vector2 GetLensShift()
		{
			return _hittingViewCamera.lensShift;
		}

		public void SetNearPlane(float p)
		{
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
			{
				_hittingViewCamera.nearClipPlane = p;
			});
			
		}

		public float GetNearPlane()
		{
			return _hittingViewCamera.nearClipPlane;
		}

		/// <summary>
		/// Unlike the setters above, this writes the near plane directly rather than through the
		/// dispatcher.
		/// </summary>
		public void EnableChaseCamera()
		{
			_hittingViewCamera.nearClipPlane = DefaultCameraNearClipPlane;
		}

		public void DisableChaseCamera()
		{
			_hittingViewCamera.nearClipPlane = _cameraNearPlane;
		}
		#endregion

		#region EVENT HANDLERS / CALLBACKS
		private void HandleCamera(bool state)
		{
			StartCoroutine(UpdateCameras(state));
		}
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// True cuts the far plane to 4 and clears to solid black; after two end-of-frame waits,
		/// the hitting camera is disabled and BGCamera activated. False restores a far plane of
		/// 10000 with the skybox, enables the hitting camera and deactivates BGCamera.
		/// </summary>
		private IEnumerator UpdateCameras(bool state)
		{
			_hittingViewCamera.farClipPlane = state ? 4f : 10000;
			_hittingViewCamera.backgroundColor = Color.black;
			_hittingViewCamera.clearFlags = state ? CameraClearFlags.Color : CameraClearFlags.Skybox;

			yield return new WaitForEndOfFrame();

			yield return new WaitForEndOfFrame();

			_hittingViewCamera.enabled = !state;
			BGCamera.gameObject.SetActive(state);
		}

		/// <summary>
		/// Device events are subscribed only while the component is enabled. The resizer
		/// subscription lasts from initialization until destruction.
		/// </summary>
		private void OnEnable()
		{
			CoreServiceLocator.Instance.DeviceEvents.OnDeviceConnected += HandleOnDeviceConnected;
			CoreServiceLocator.Instance.DeviceEvents.OnHitZoneDataRecieved += HandleOnHitZoneDataRecieved;
		}

		private void OnDisable()
		{
			CoreServiceLocator.Instance.DeviceEvents.OnDeviceConnected -= HandleOnDeviceConnected;
			CoreServiceLocator.Instance.DeviceEvents.OnHitZoneDataRecieved -= HandleOnHitZoneDataRecieved;
		}

		private void OnDestroy()
		{
			EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent -= HandleCamera;
		}

		private void HandleOnHitZoneDataRecieved(FSS.HitZoneData.PixelPoint obj)
		{
			// Re-sends the camera to SetCameraData through the dispatcher, so that call runs on
			// the main thread whichever thread raised the device event.
			UnityMainThreadDispatcher.Instance().Enqueue(()=> CoreServiceLocator.Instance.ShotProcessingSystem.SetCameraData(_hittingViewCamera));
		}

		private void HandleOnDeviceConnected(FSSDeviceInfo info)
		{
			UnityMainThreadDispatcher.Instance().Enqueue(() => CoreServiceLocator.Instance.ShotProcessingSystem.SetCameraData(_hittingViewCamera));
		}
		#endregion
	}
}
