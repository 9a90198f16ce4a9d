/*
 * Feeds GC2Parser one fixed shot string at Start so the parse shows in the log; the outputs and
 * the return value are discarded.
 */
using UnityEngine;
using FSS;

namespace Zenlanix.SDK.GC2
{
    public class ParseTest : MonoBehaviour
    {
        private void Start()
        {
            BallLaunchArgs ball_launch_args;
            SpinDataArgs spin_data_args;
            ClubDataArgs club_data_args;

            GC2Parser.GetShotData("T=851004,SN=123123,HW=3,SW=4.0.0,ID=3,TM=762512,SP=24.06,AZ=39.60,EL=8.43,TS=12000.00,SS=-8272.00,BS=8625.00,CY=3.83,TL=2.85,SM=0.00,HMT=1", out ball_launch_args, out spin_data_args, out club_data_args);
        }
    }
}
