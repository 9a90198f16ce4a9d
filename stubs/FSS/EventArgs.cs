// Stand-in for the launch-monitor SDK (namespace FSS): the event argument types handed to an SDK event
// handler, each carrying its record in Data. Plain data. Devices are not rebuilt.
using System;

namespace FSS
{
    public class BallLaunchArgs : EventArgs
    {
        public BallLaunchArgs(BallLaunch data)
        {
            Data = data;
        }

        public BallLaunch Data { get; }
    }

    public class SpinDataArgs : EventArgs
    {
        public SpinDataArgs(SpinData data)
        {
            Data = data;
        }

        public SpinData Data { get; }
    }

    public class ClubDataArgs : EventArgs
    {
        public ClubDataArgs(ClubData data)
        {
            Data = data;
        }

        public ClubData Data { get; }
    }

    public class StatusDataArgs : EventArgs
    {
        public StatusDataArgs(StatusData data)
        {
            Data = data;
        }

        public StatusData Data { get; }
    }

    public class ImpactArgs : EventArgs
    {
        public ImpactArgs(ImpactData data)
        {
            Data = data;
        }

        public ImpactData Data { get; }
    }

    public class DeviceAssertDataArgs : EventArgs
    {
        public DeviceAssertDataArgs(DeviceAssertData data)
        {
            Data = data;
        }

        public DeviceAssertData Data { get; }
    }

    /// <summary>
    /// Putting events: the stand-in devices report none.
    /// </summary>
    public class PuttBallDataArgs : EventArgs
    {
    }

    public class PuttBallLaunchArgs : EventArgs
    {
    }

    public class PuttDownSwingDataArgs : EventArgs
    {
    }
}
