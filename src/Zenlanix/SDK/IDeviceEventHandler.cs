/*
 * Receiver contract for device events. Each handler takes the standard .NET sender-plus-arguments
 * pair, so it can be attached to events of the matching handler shape.
 */
using System;
using UnityEngine;
using FSS;

namespace Zenlanix.SDK
{
    /// <summary>
    /// Interface for device events
    /// </summary>
    public interface IDeviceEventHandler
    {
        void HandleOnImpact(object sender, ImpactArgs impactArgs);
        void HandleOnBallLaunch(object sender, BallLaunchArgs args);
        void HandleOnSpinData(object sender, SpinDataArgs args);
        void HandleOnClubData(object sender, ClubDataArgs args);
        void HandleOnPuttBallData(object sender, PuttBallDataArgs args);
        /// <summary>
        /// Putting has its own three handlers for ball data, launch and down swing, kept apart from
        /// the full-swing impact, launch, spin and club handlers.
        /// </summary>
        void HandleOnPutBallLaunch(object sender, PuttBallLaunchArgs args);
        void HandleOnPuttDownSwingData(object sender, PuttDownSwingDataArgs args);
        /// <summary>
        /// Connect and disconnect carry only plain EventArgs, so no device details come with them.
        /// </summary>
        void HandleOnConnect(object sender, EventArgs args);
        void HandleOnDeviceAssertData(object sender, DeviceAssertDataArgs args);
        void HandleOnDisconnect(object sender, EventArgs args);
        void HandleOnStatusData(object sender, StatusDataArgs e);

    }
}
