/*
 * Turns a GC2 message, a comma-separated list of KEY=VALUE pairs, into ball launch, spin and club
 * data. GetShotData first parses the text into the shared last_data dictionary, and each builder
 * then reads from it through GetValue. The static have_data flag is reset at the start of each
 * builder and set by GetValue whenever a counted key parses, so a builder returns null when none
 * of its counted keys were present. Because this state is static, the parse must run before the
 * builders, and the builders must not interleave.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Zenlanix.Tools;
using FSS;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.SDK.GC2
{
    public class GC2Parser
    { 
        static private Dictionary<string, string> last_data = new Dictionary<string, string>();

        static bool have_data = false;

        public static bool GetShotData(string message, out BallLaunchArgs ball_launch_args, out SpinDataArgs spin_data_args, out ClubDataArgs club_data_args)
        {
            // Replaces the previous message's data entirely, so the builders below see only keys
            // from this message.
            last_data = Parse(message);
            Log(last_data);

            ball_launch_args = GetBallLaunchArgs();
            spin_data_args = GetSpinData();
            club_data_args = GetClubData();

            // Success depends only on SN: "SN=1234" alone gives true with all three outputs null,
            // while a message without SN gives false whatever else it holds.
            return GetValue("SN", 0, false) > 0;
        }

        /// <summary>
        /// Only AZ, SP and EL count toward have_data; BS, SS, ID and T are read with check_data
        /// false, so a club-only message such as the one from EmulateClubData yields null here.
        /// </summary>
        static BallLaunchArgs GetBallLaunchArgs()
        {
            have_data = false;

            BallLaunch data = new BallLaunch();
            data.AzimuthDeg = GetValue("AZ");
            data.BackSpinRPM = GetValue("BS", 0, false);
            data.BallSpeedMPH = GetValue("SP");
            data.LaunchAngleDeg = GetValue("EL");
            data.LaunchFlags = 0;
            data.RifleAxisDeg = 0;
            data.ShotNumber = (uint)GetValue("ID", 0, false);
            data.SideSpinRPM = GetValue("SS", 0, false);
            data.TimeSinceContact_ms = (uint)GetValue("T", 0, false);
            data.WorldStartZmm = 0;
            data.WorldStartYmm = 0;
            data.WorldStartXmm = 0;

            BallLaunchArgs args = new BallLaunchArgs(data);

            if (!have_data)
                return null;

            return args;
        }

        static SpinDataArgs GetSpinData()
        {
            have_data = false;

            SpinData spin_data = new SpinData();
            // Unlike the ball builder, BS and SS count here, so backspin or sidespin on its own is
            // enough to produce spin data.
            spin_data.BackSpinRPM = GetValue("BS");
            spin_data.RifleAxisDeg = 0;
            spin_data.SideSpinRPM = GetValue("SS");
            spin_data.SpinIsValid = 1;
            spin_data.TimeSinceContact_ms = (uint)GetValue("T", 0, false);
            spin_data.ShotNumber = (uint)GetValue("ID", 0, false);

            if (!have_data)
                return null;

            return new SpinDataArgs(spin_data);
        }

        /// <summary>
        /// Every GetClubValue key counts, and missing ones default to MaxFloat rather than 0; a
        /// ball-only message has none of them, so this returns null for it.
        /// </summary>
        static ClubDataArgs GetClubData()
        {
            have_data = false;

            ClubData data = new ClubData();
            data.ClubSpeedMPH = GetClubValue("CS");
            data.VerticalPathDeg = GetClubValue("VP");
            data.HorizontalPathDeg = GetClubValue("HP");
            data.FaceAngleDeg = GetClubValue("FC");
            data.LieDeg = GetClubValue("LI");
            data.LoftDeg = GetClubValue("LF");
            data.HorizontalImpact_mm = GetClubValue("HI");
            data.VerticalImpact_mm = GetClubValue("VI");
            data.FAxisDeg = GetClubValue("FA");
            data.EffectiveLoftDeg = GetClubValue("LE");
            data.ClosingRateDegSec = GetClubValue("CR"); 
            data.ClubSpeedAtImpactMPH = GetClubValue("SI");
            data.ShotNumber = (uint)GetValue("ID", 0, false);
            data.TimeSinceContactMS = (uint)GetValue("T", 0, false);

            ClubDataArgs args = new ClubDataArgs(data);

            if (!have_data)
                return null;

            return args;
        }

        static float GetClubValue(string str, bool check_data = true)
        {
            return GetValue(str, CoreServiceLocator.Instance.SDKDataSource.MaxFloat, check_data);
        }

        /// <summary>
        /// A missing label or unparsable text returns default_value and leaves have_data untouched.
        /// Text whose double value is exactly 16777215 returns MaxFloat, also without setting
        /// have_data. Otherwise the float is returned, and have_data is set when check_data is
        /// true. Example: "SP=24.06" gives 24.06f and marks data, while "SW=4.0.0" fails to parse
        /// and gives the default.
        /// </summary>
        static float GetValue(string label, float default_value = 0, bool check_data = true)
        {
            float value = default_value;

            if (last_data.ContainsKey(label))
            {
                double d = 0;

                // The invariant culture makes "." the decimal separator whatever the system locale
                // is.
                if(double.TryParse(last_data[label], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    if(d == 16777215.00)
                        return CoreServiceLocator.Instance.SDKDataSource.MaxFloat;
                }

                bool pass = float.TryParse(last_data[label], NumberStyles.Float, CultureInfo.InvariantCulture, out value);

                if (!pass)
                    return default_value;

                if (check_data)
                    have_data = true;
            }

            return value;
        }

        static Dictionary<string, string> Parse(string message)
        {
            // Example: "SN=1234,ID=2,X" gives {SN:"1234", ID:"2"}; segments without '=' are
            // dropped, text after a second '=' is ignored, and a repeated key makes Dictionary.Add
            // throw.
            string[] arr = message.Split(',');
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            for (int i = 0; i < arr.Length; i++)
            {
                string[] pair = arr[i].Split('=');

                if (pair.Length > 1)
                {
                    dictionary.Add(pair[0], pair[1]);
                }
            }

            return dictionary;
        }

        static void Log(Dictionary<string, string> data)
        {
            Logger.Log(">> Parse GC2 Data:");
            List<string> str = new List<string>();

            foreach (KeyValuePair<string, string> value in data)
            {
                str.Add(value.Key + " = " + value.Value);
            }

            // Uses the indent overload with overrideDebug false, so this line appears only when
            // all logging is enabled.
            Logger.Log(1, "parse: " + string.Join(", ", str.ToArray()), false, Logger.LogPrefixEnum.NONE);
        }
    }
}
