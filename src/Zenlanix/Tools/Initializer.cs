/*
 * Base component that wires up the core services on Awake. One SDKFacade serves as data source,
 * event source and event handler, and an UpdateLoop is added to the same GameObject. The locator
 * is published only after the shot-processing system has been initialized.
 */
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;
using UnityEngine;

namespace Zenlanix.Tools
{
    public abstract class Initializer : MonoBehaviour
    {
        protected SDKFacade SDKFacade { get; private set; }

        protected virtual void Awake()
        {
            SDKFacade = new SDKFacade();

            var serviceLocator = new CoreServiceLocator
            {
                Updater = gameObject.AddComponent<UpdateLoop>(),
                SDKDataSource = SDKFacade,
                DeviceEvents = SDKFacade,
                DeviceEventHandler = SDKFacade,
                HitZoneDataProcessor = new HitZoneDataProcessor(SDKFacade),
                ShotProcessingSystem = new ShotProcessingSystem()
            };

            // Runs before Instance is assigned, so anything read from CoreServiceLocator.Instance
            // during this call is still the previous value.
            serviceLocator.ShotProcessingSystem.Initialize(SDKFacade);

            CoreServiceLocator.Instance = serviceLocator;
        }
    }
}
