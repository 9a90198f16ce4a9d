// Stand-in for the launch-monitor SDK (namespace FSS): the SDK object that finds, connects and disconnects
// the devices a host has plugged in, and hands their events to the event handler it was made with.
// Plain, synchronous, on the caller's thread. Devices are not rebuilt.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace FSS
{
    public class SDK
    {
        private static readonly object PlugLock = new object();
        private static readonly List<Device> PluggedDevices = new List<Device>();

        private readonly object _eventHandler;

        /// <summary>
        /// The handler receives the events of every device connected through this SDK. Events go to its
        /// methods by name, each taking (object sender, the args type): HandleOnConnect and
        /// HandleOnDisconnect (EventArgs), HandleOnStatusData (StatusDataArgs), HandleOnBallLaunch
        /// (BallLaunchArgs), HandleOnSpinData (SpinDataArgs), HandleOnClubData (ClubDataArgs),
        /// HandleOnImpact (ImpactArgs), HandleOnDeviceAssertData (DeviceAssertDataArgs). A handler
        /// without one of them does not receive that event.
        /// </summary>
        public SDK(object eventHandler)
        {
            _eventHandler = eventHandler;
            ScreenAPI = new ScreenAPI(this);
        }

        public ScreenAPI ScreenAPI { get; }

        #region Host side

        /// <summary>
        /// Host side: plugs a device in, so searches find it. Plugging it in twice changes nothing.
        /// </summary>
        public static void PlugIn(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            lock (PlugLock)
            {
                if (!PluggedDevices.Contains(device))
                {
                    PluggedDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// A connected device is disconnected first, which raises HandleOnDisconnect on the handler of
        /// the SDK it was connected through.
        /// </summary>
        private static void Unplug(Device device)
        {
            lock (PlugLock)
            {
                PluggedDevices.Remove(device);
            }

            SDK connectedThrough = device.ConnectedSdk;
            if (connectedThrough != null)
            {
                connectedThrough.DisconnectDevice(device);
            }
        }

        /// <summary>
        /// Host side: unplugs every device.
        /// </summary>
        public static void UnplugAll()
        {
            Device[] devices;
            lock (PlugLock)
            {
                devices = PluggedDevices.ToArray();
            }

            foreach (Device device in devices)
            {
                Unplug(device);
            }
        }

        internal static bool IsPluggedIn(Device device)
        {
            lock (PlugLock)
            {
                return PluggedDevices.Contains(device);
            }
        }

        #endregion Host side

        /// <summary>
        /// The devices plugged in now, in the order they were plugged in, in a new list.
        /// </summary>
        public Task<List<Device>> SearchForDevices(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromCanceled<List<Device>>(cancellationToken);
            }

            lock (PlugLock)
            {
                return Task.FromResult(new List<Device>(PluggedDevices));
            }
        }

        /// <summary>
        /// Connects a plugged-in device through this SDK and raises HandleOnConnect(device, EventArgs)
        /// before the task completes. True when the device is connected through this SDK afterwards;
        /// false for anything that is not a plugged-in Device, or one connected through another SDK.
        /// </summary>
        public Task<bool> ConnectDeviceAsync(object deviceObject)
        {
            Device device = deviceObject as Device;
            if (device == null || !IsPluggedIn(device))
            {
                return Task.FromResult(false);
            }

            if (device.ConnectedSdk == this)
            {
                return Task.FromResult(true);
            }

            if (!device.TryConnect(this))
            {
                return Task.FromResult(false);
            }

            Raise("HandleOnConnect", device, EventArgs.Empty);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Disconnects a device connected through this SDK and raises HandleOnDisconnect(device,
        /// EventArgs). Anything else is left alone.
        /// </summary>
        public void DisconnectDevice(object deviceObject)
        {
            Device device = deviceObject as Device;
            if (device == null || !device.TryDisconnect(this))
            {
                return;
            }

            Raise("HandleOnDisconnect", device, EventArgs.Empty);
        }

        /// <summary>
        /// The stand-in devices keep no logs, so there is nothing to send.
        /// </summary>
        public void SendDeviceLogs()
        {
        }

        /// <summary>
        /// Calls the handler's method of that name taking (object, TArgs), on the caller's thread. An
        /// exception the handler throws reaches the caller as thrown.
        /// </summary>
        internal void Raise<TArgs>(string methodName, object sender, TArgs args) where TArgs : EventArgs
        {
            if (_eventHandler == null)
            {
                return;
            }

            MethodInfo method = FindHandlerMethod(_eventHandler.GetType(), methodName, typeof(TArgs));
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(_eventHandler, new object[] { sender, args });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindHandlerMethod(Type handlerType, string methodName, Type argsType)
        {
            Type[] parameterTypes = new[] { typeof(object), argsType };
            MethodInfo method = handlerType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, parameterTypes, null);
            if (method != null)
            {
                return method;
            }

            // Explicit interface implementations are reached through their interface.
            foreach (Type interfaceType in handlerType.GetInterfaces())
            {
                method = interfaceType.GetMethod(methodName, parameterTypes);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }
    }
}
