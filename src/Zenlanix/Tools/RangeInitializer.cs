using System.Linq;
using UniRx;
using UnityEngine;
using Zenlanix.Flight;
using Zenlanix.ShotProcessing;

namespace Zenlanix.Tools
{
    /// <summary>
    /// The range scene's initializer: publishes the services, feeds the flight simulation with the
    /// shot events and sets the cameras going. It also gives the tracer its colour.
    /// </summary>
    public class RangeInitializer : Initializer, IColorProvider
    {
        [SerializeField] private HittingCameraComponent _hittingCamera;
        [SerializeField] private Color32 _tracerColor = new Color32(255, 255, 255, 255);

        public Color32 Color => _tracerColor;

        protected override void Awake()
        {
            base.Awake();
            Logger.Initialize();

            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            FlightSimulation.OnBallLaunchObservable = Observable.FromEvent<IShot>(h => shots.OnShotTaken += h, h => shots.OnShotTaken -= h);
            FlightSimulation.OnSpinProcessedObservable = Observable.FromEvent<IShot>(h => shots.OnSpinProcessed += h, h => shots.OnSpinProcessed -= h);
            FlightSimulation.OnClubProcessedObservable = Observable.FromEvent<IShot>(h => shots.OnClubProcessed += h, h => shots.OnClubProcessed -= h);
        }

        private void Start()
        {
            foreach (var initializable in FindObjectsOfType<MonoBehaviour>().OfType<IInitializable>())
            {
                initializable.InitializeAsync();
            }

            FlightSimulation.Instance.Initialize(this);
            FlightSimulation.Instance.SetFlightCamera(_hittingCamera.GetComponent<Camera>());
        }
    }
}
