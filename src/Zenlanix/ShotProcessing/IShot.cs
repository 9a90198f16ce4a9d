using SQLite;
using System;
using System.Collections.Generic;
using Zenlanix.Extensions;
using FSS;
using FSXLiveClient.Models;
using BallData = FSXLiveClient.Models.BallData;
using ClubData = FSXLiveClient.Models.ClubData;
using AltimeterData = FSS.AltimeterData;

namespace Zenlanix.ShotProcessing
{
    public interface IShot
    {
        /// <summary>
        /// UUID shot key identifier
        /// </summary>
        [Ignore]
        Guid Guid { get; set; }

        /// <summary>
        /// Ball data result from Device API
        /// </summary>
        BallData BallData { get; set; }

        /// <summary>
        /// Club data result Device API
        /// </summary>
        ClubData ClubData { get; set; }

        /// <summary>
        /// Altimeter data result Device API
        /// </summary>
        AltimeterData AltimeterData { get; set; }

        /// <summary>
        /// List of position per frame in the trajectory
        /// </summary>
        List<SerializableVector3> ProjectilePositions { get; set; }

        /// <summary>
        /// List of velocities per frame in the trajectory
        /// </summary>
        List<SerializableVector3> ProjectileVelocities { get; set; }

        /// <summary>
        /// TTotal offset from ImapctZoneReported - All values are in Unity space
        /// </summary>
        SerializableVector3 ImpactOffset { get; set; }

        /// <summary>
        /// Endpoint of the shot after rolling processing
        /// </summary>
        SerializableVector3 EndpointAfterRolling { get; set; }

        /// <summary>
        /// Spin axis on the tags
        /// </summary>
        float SpinAxisDegrees { get; set; }

        /// <summary>
        /// FaceToPath on the HUD for alignment
        /// </summary>
        float FaceToPath { get; set; }

        /// <summary>
        /// Flag if the shot has spin data or not
        /// </summary>
        bool SpinProcessed { get; set; }

        /// <summary>
        /// Flag if the shot has club data or not
        /// </summary>
        bool ClubProcessed { get; set; }

        /// <summary>
        /// Device number of the device used to launch this shot
        /// </summary>
        uint ShotDeviceNumber { get; set; }

        /// <summary>
        /// Flag to see if the shot is in the target
        /// </summary>
        bool TargetHit { get; set; }
    }
}
