/*
 * Simulates golf ball flight by integrating a seven-value state (three velocities in ft/s, three
 * positions in ft, path length) with fourth-order Runge-Kutta until the ball comes back to ground
 * height. GetTrajectory converts the launch inputs and hands them to GetTrajectoryData. That
 * method steps RungeKutta, records each position in meters, refines the landing with a quadratic
 * root, rotates every point by the azimuth and trims the array. RungeKutta calls Deriv four times
 * per step, and Deriv builds drag and lift from air density, speed and a decaying spin ratio.
 * _peakPosition is instance state written during integration.
 */
using System;
using UnityEngine;

#region

using FSS;
#endregion


namespace Zenlanix.ShotProcessing
{
	public class GCQuadFlightEquation
	{
        #region CONSTANTS
        private const float Gc = 32.174f;          //Acceleration du a  la gravite
		private const double Gas = 53.34000015258789;		//Gas Constant  (Corrected to 53.34)
		private const float GEarth = 32.174f;      //Acceleration of Gravity  (Corrected to 32.17400)
        private const double BallRadiusnFt = 0.06997200101613998;  //Ball Radius in Feet (Corrected to 0.0699720)
		private const float BallRadiusInM = 0.021336f;		//Ball radius in meter
		private const float PI = 3.14159274f;              //pi
		private const float SpinRateRPM = 4000f;			//default RPM for Start Position
		private const float ConstMaxIntegrationTime = 0.5f;	//Time limit for flight ball continuation
		private const int NEQ = 7;						//Number for variable to integrate from RungKutta
		private const float BallWeight = 0.10125f;
		private const float BallDiameter = 0.14f;
        private const float BallArea = 0.015393805f;       //Area of the cover of the sphere ball
		private const float TeeHeight = 0f;	


		/// <summary>
		/// Kinematic viscosity, used in the Reynolds-type term of the speed-dependent lift fit.
		/// </summary>
		private static double KinematicViscosity = 1.56 * Math.Pow(10.0, -4.0);

		/// <summary>
		/// Time constant in seconds for spin decay in Deriv: spin falls to about 37% of its launch
		/// value after 20 s.
		/// </summary>
		private const float SpinDamp = 20f;
		private const float AirTemperature = 540f;
		private const float WindSpeed = 0f;
		private const float WindDirection = 0f;
        #endregion

        /// <summary>
        /// Highest sample seen in the integration loop of the latest GetTrajectoryData call. A call
        /// whose launch isn't upward skips the loop and leaves it unchanged.
        /// </summary>
        public FSS.BallPosition _peakPosition;
        private const float BallMass = 0.04767f;

		private const int MaxBallPositionsToGenerate = 1000;

		
		private const double METERS_TO_FEET = 3.2808399;
		private const double METERS_TO_YARDS = 1.09361;
		private const double FEET_TO_METERS = 0.3047999995367040;

		/// <summary>
		/// Takes back and side spin from BallLaunch and forwards to the overload below.
		/// </summary>
		public (double carry, double totalDistance, FSS.BallPosition[] positions) GetTrajectory(Zenlanix.SDK.SDKDataModel.ProjectileData projectileData, double pressureInPSI)
		{
			return GetTrajectory(projectileData.BallLaunch, projectileData.BallLaunch.BackSpinRPM, projectileData.BallLaunch.SideSpinRPM, pressureInPSI);
		}
		
		/// <summary>
		/// Calculates ball flight trajectory
		/// </summary>
		/// <param name="launch">Physical vector data for ball initial launch</param>
		/// <param name="backSpin">Back spin in RPM</param>
		/// <param name="sideSpin">Side spin in RPM</param>
		/// <param name="pressureInPSI">Atmospheric pressure at launch in PSI, impacts ball carry</param>
		/// <returns>A tuple of doubles representing carry in meters, total distance in meters, and an array of BallPositions which represent spatial points in an x,y,z dimensional space</returns>
		public (double carry, double totalDistance, FSS.BallPosition[] positions) GetTrajectory(FSS.BallLaunch launch, double backSpin, double sideSpin, double pressureInPSI)
		{
			// Spin magnitude from both components: 3000 back and 400 side gives about 3026.5 rpm.
			// Side spin is still passed on separately so the spin axis tilt can be recovered.
			var total_rpm = GetTotalSpin(backSpin, sideSpin);
            double carryMeters = 0, totalDistanceMeters = 0;

			FSS.BallPosition[] positions = new FSS.BallPosition[MaxBallPositionsToGenerate];

			// Pressure goes in as mbar (psi times 68.947), which GetTrajectoryData divides
			// straight back. The step is 0.1 s, and at most 1000 points fit the buffer. positions
			// comes back through ref as a trimmed array.
			GetTrajectoryData(
				launch.BallSpeedMPH, 
				launch.LaunchAngleDeg,
				total_rpm, 
				sideSpin, 
				launch.AzimuthDeg,
				pressureInPSI * 68.947, 
				0.1, 
				ref positions, 
				1000,
				ref carryMeters, 
				ref totalDistanceMeters);

			return (carryMeters, totalDistanceMeters, positions);
		}	

		private double GetTotalSpin(double backSpinRPM, double sidespinRPM)
		{
			return Math.Sqrt(backSpinRPM * backSpinRPM + sidespinRPM * sidespinRPM);
		}
		
        //iterate the time step for ball flight
        public int GetTrajectoryData(float VelocityMph, float LaunchAngleDeg, double TotalSpinRpm, double SideSpinRpm, float horizontalAngleDeg, double air_pressure_mbar, double timeStep, 
            ref FSS.BallPosition[] pointList, uint maxPoints, ref double carry, ref double totalDistance)
        {
            double[] gY = new double[8];
            double[] aY = new double[8];

	        var j = 0;
	        double tm1 = 0, tm2 = 0, ym = 0, dydt = 0, dydt2 = 0;
	        var air_pressure_psi = air_pressure_mbar / 68.947; 
			// Ideal gas law at a fixed temperature: psi times 144 gives pressure per square foot,
			// so 14.7 psi yields 14.7*144/(53.34*540), about 0.0735.
			var air_density = air_pressure_psi * 144.0 / (Gas * AirTemperature);	//Air density from pressure in PSI

			// Keeping total spin at 1 rpm or more keeps the spin ratio in Deriv nonzero, so the
			// logarithms in the drag and lift fits stay finite.
			if (TotalSpinRpm < 1.0)
			{
				TotalSpinRpm = 1.0;
			}

			// Positive side spin is capped at 90% of total, which limits the tilt to asin(0.9),
			// about 64 degrees.
			if (SideSpinRpm > TotalSpinRpm * 0.9f)
			{
				SideSpinRpm = TotalSpinRpm * 0.9f;
			}

			// Spin axis tilt in degrees, negative for positive side spin: 400 side over 3026.5
			// total gives about -7.6 degrees. Its sine and cosine below split lift between
			// vertical and sideways.
			var spinAxisDeg = Math.Asin(-SideSpinRpm / TotalSpinRpm) * 180.0 / PI;

	        const double ground = 0.0;

	        for (var i = 0; i < 8; i++)
	        {
		        gY[i] = 0.0;
		        aY[i] = 0.0;
	        }

			carry = 0.0;
	        totalDistance = 0.0;
            //tem is the integration time step, taken from timeStep
	        double tem = timeStep;
            //Initial vector velocity of ball, convert from mph to ft/s
	        var ss = VelocityMph * 88f / 60f;
	        var x = 0f;
	        //initial x,y,z velocity for ball
	        var scaledSpinDamp = SpinDamp;
	        // Both wind components evaluate to zero, so Deriv works with still air.
	        var w0 = 0.0 * Math.Cos(x) * 5280.0 / 3600.0;
	        var u0 = 0.0 * Math.Sin(x) * 5280.0 / 3600.0;

			// Revolutions per second, multiplied by PI*BallDiameter to give the spin surface speed
			// that Deriv divides by air speed.
			var SpinVel = (TotalSpinRpm) / 60.0;

			var spinSurfaceVel = PI * BallDiameter * SpinVel;

			var sinPhi = Math.Sin(spinAxisDeg * PI / 180.0);
			var cosPhi = Math.Cos(spinAxisDeg * PI / 180.0);


			// At this stage x is downrange and y is up. z (index 3) starts at zero, so sideways
			// motion comes only from lift. 100 mph at 12 degrees gives about 143.5 ft/s forward
			// and 30.5 ft/s up.
			gY[1] = ss * Math.Cos(LaunchAngleDeg * PI / 180f);
	        gY[2] = ss * Math.Sin(LaunchAngleDeg * PI / 180f);
	        gY[3] = 0;
	        gY[4] = 0.0;
	        gY[5] = 0.0;
	        gY[6] = 0.0;
	        gY[7] = 0.0;

	        var vTot = Math.Sqrt(gY[1] * gY[1] + gY[2] * gY[2] + gY[3] * gY[3]);

	        var RSR = Math.Exp(-2.0 * Math.Pow(10.0, -5) * gY[7] / BallRadiusnFt);

	        j = 0;
	        var currentTime = 0.0;
			// The first sample is the launch point at the origin.
			pointList[j] = new FSS.BallPosition();
			pointList[j].X_meters = Feet2Meters(gY[4]);

			pointList[j].Y_meters = Feet2Meters(gY[5]);
			pointList[j].Z_meters = Feet2Meters(gY[6]);
			j++;

			double highestPosition = -1E09;
			
			// A launch that isn't upward skips integration, so the origin is both the first and
			// the final point and carry is 0.
			if (gY[2] > 0.0)
	        {
				// Steps while the ball is still rising or above ground. It stops after the first
				// step that ends below ground, or once maxPoints samples exist.
				while ((gY[2] > 0.0 || gY[5] > 0.0) && j<maxPoints)
		        {
			        // aY keeps the state before this step, so the landing can be re-integrated
			        // from it after the loop.
			        for (var i = 0; i <= 7; i++)
				        aY[i] = gY[i];

			        // Shifts the last three (time, height) samples. tm1 and dydt hold the oldest,
			        // tm2 and dydt2 the pre-step state, and after the loop currentTime and gY[5]
			        // hold the below-ground state; dydt and dydt2 hold heights from aY[5].
			        tm1 = tm2;
			        tm2 = currentTime;
			        dydt = dydt2;
			        dydt2 = aY[5];
			        ym = currentTime;
			        RungeKutta(BallArea, air_density, spinSurfaceVel, scaledSpinDamp,
			            BallWeight, sinPhi, cosPhi, w0, u0, tem, ref currentTime, ref gY);
			        
			        vTot = Math.Sqrt(gY[1] * gY[1] + gY[2] * gY[2] + gY[3] * gY[3]);
			        RSR = Math.Exp(-2.0 * Math.Pow(10.0, -5) * gY[7] / BallRadiusnFt);

					pointList[j] = new FSS.BallPosition();
			        pointList[j].X_meters = Feet2Meters(gY[4]);
			        pointList[j].Y_meters = Feet2Meters(gY[5]);
			        pointList[j].Z_meters = Feet2Meters(gY[6]);
					
			        // The peak is tracked on height in meters, which the later azimuth rotation
			        // does not change.
			        if(pointList[j].Y_meters > highestPosition)
					{
						this._peakPosition = pointList[j];						
						highestPosition = pointList[j].Y_meters;
					}
					
					j++;
				}

				var ym2 = currentTime;
				var dydt22 = gY[5];
				// Determinant for fitting height = aC + aA*t + aB*t^2 through the three samples.
				// It is zero when only one step ran (times 0, 0 and 0.1), which skips refinement
				// and keeps the below-ground point.
				var divideBy = (tm1 - tm2) * (tm2 * tm2 - ym2 * ym2) - (tm2 - ym2) * (tm1 * tm1 - tm2 * tm2);

		        if (divideBy != 0)
		        {
			        var aA = ((dydt - dydt2) * (tm2 * tm2 - ym2 * ym2) - (dydt2 - dydt22) * (tm1 * tm1 - tm2 * tm2)) / divideBy;
			        var aB = ((dydt2 - dydt22) * (tm1 - tm2) - (dydt - dydt2) * (tm2 - ym2)) / divideBy;
			        var aC = gY[5] - aA * currentTime - aB * currentTime * currentTime;

			        currentTime = ym;

			        // Root of the fitted quadratic in the -2c/(b - sqrt(b^2-4ac)) form, measured
			        // from the pre-step time, so the re-run step ends where the fit reaches zero
			        // height.
			        tem = -2.0 * aC / (aA - Math.Sqrt(aA * aA - 4.0 * aC * aB)) - currentTime;

			        // Restores the pre-step state (index 0 is unused) and integrates only up to
			        // the estimated landing time.
			        for (var i = 1; i <= 7; i++)
				        gY[i] = aY[i];

			        RungeKutta(BallArea, air_density, spinSurfaceVel, scaledSpinDamp, BallWeight,
				        sinPhi, cosPhi, w0, u0, tem, ref currentTime, ref gY);
		        }
	        }

	        vTot = Math.Sqrt(gY[1] * gY[1] + gY[2] * gY[2] + gY[3] * gY[3]);
	        RSR = Math.Exp(-2.0 * Math.Pow(10.0, -5) * gY[7] / BallRadiusnFt);

			// Final sample: the refined landing point, or the below-ground or origin state when no
			// refinement ran.
			pointList[j] = new FSS.BallPosition();
			pointList[j].X_meters = Feet2Meters(gY[4]);
			pointList[j].Y_meters = Feet2Meters(gY[5]);
			pointList[j].Z_meters = Feet2Meters(gY[6]);
	        j++;

			// Carry is the ground distance sqrt(x^2 + z^2) in meters; values outside 0 to 500 are
			// reported as 0.
			carry = Feet2Meters(Math.Sqrt(gY[4] * gY[4] + gY[6] * gY[6]));
	        if (carry < 0 || carry > 500)
	        {
		        carry = 0;
	        }

			// Rotates every point by the azimuth about the vertical axis and also swaps axes. At 0
			// degrees, downrange x becomes output Z and sideways z becomes output X; at 90
			// degrees, Z = -z and X = x.
			for (var i = 0; i < j; i++)
	        {
				var movedTo = horizontalAngleDeg * PI / 180f;
				var initialX = pointList[i].X_meters;
				var initialZ = pointList[i].Z_meters;

				var movedZ = (float)(initialX * Math.Cos(movedTo) - initialZ * Math.Sin(movedTo));
				var movedX = (float)(initialX * Math.Sin(movedTo) + initialZ * Math.Cos(movedTo));

				pointList[i].Z_meters = movedZ;
				pointList[i].X_meters = movedX;
	        }

			// Copies the j used points into an exact-length array and hands it back through ref.
			FSS.BallPosition[] trimedPointList = new FSS.BallPosition[j];
	        for(int i = 0;i < j;i++) 
				trimedPointList[i] = pointList[i];
			
			pointList = trimedPointList;
			
	        // No roll is modelled here, so total distance equals carry.
	        totalDistance = carry;
	        return j;
        }

		/// <summary>
		/// Classic fourth-order Runge-Kutta step over indices 1 to 7, using four Deriv slopes at t,
		/// t+h/2 twice and t+h, combined as (a + 2b + 2d + e)/6. Later stages and the final state
		/// pass through float, and CurrentTime advances by IntTimeStep.
		/// </summary>
		private void RungeKutta(float Area, double Rho, double SpinVel, float SpinDamp, 
            float BallWeight, double SinPhi, double CosPhi, double WindX, double WindZ, double IntTimeStep, 
            ref double CurrentTime, ref double[] Y)
        {
	        double[] a = new double[8], b = new double[8], d = new double[8], e = new double[8], yt = new double[8], dyt = new double[8];
	        Deriv(Area, Rho, SpinVel, SpinDamp, BallWeight, SinPhi, CosPhi, WindX, WindZ, CurrentTime, ref Y, ref dyt);
	        for (var i = 1; i <= 7; i++)
	        {
		        a[i] = IntTimeStep * dyt[i];
		        yt[i] = Y[i] + 0.5 * a[i];
	        }

	        Deriv(Area, Rho, SpinVel, SpinDamp, BallWeight, SinPhi, CosPhi, WindX, WindZ, 
            CurrentTime + 0.5 * IntTimeStep, ref yt, ref dyt);
	        //go to deriv again
	        for (var i = 1; i <= 7; i++)
	        {
		        b[i] = IntTimeStep * dyt[i];
		        yt[i] = (float)(Y[i] + 0.5 * b[i]);
	        }

	        Deriv(Area, Rho, SpinVel, SpinDamp, BallWeight, SinPhi, CosPhi, WindX, WindZ, CurrentTime + 0.5 * IntTimeStep, ref yt, ref dyt);
	        // go to deriv again
	        
	        for (var i = 1; i <= 7; i++)
	        {
		        d[i] = IntTimeStep * dyt[i];
		        yt[i] = (float)(Y[i] + d[i]);
	        }

	        Deriv(Area, Rho, SpinVel, SpinDamp, BallWeight, SinPhi, CosPhi, WindX, WindZ, CurrentTime + IntTimeStep, ref yt, ref dyt);
	        for (var i = 1; i <= 7; i++)
		        e[i] = IntTimeStep * dyt[i];

	        for (int i = 1; i <= 7; i++)
	        {
		        Y[i] = (float)(Y[i] + (a[i] + 2 * (b[i] + d[i]) + e[i]) / 6.0);
	        }
			
			CurrentTime = CurrentTime + IntTimeStep;			
        }

        /// <summary>
        /// There are 7 components of velocity for ball flight, which tells horizontal and vertical velocity of the ball
        /// </summary>
        /// <param name="Area">Area of the ball</param>
        /// <param name="Rho">air density</param>
        /// <param name="SpinVel">"Spin Velocity"</param>
        /// <param name="SpinDamp">Spin Damp factor</param>
        /// <param name="BallWeight">Weight of the ball</param>
        /// <param name="SinPhi">Spin axis angle sine value</param>
        /// <param name="CosPhi">Spin axis angle cosine value</param>
        /// <param name="WindX">Headwind speed</param>
        /// <param name="WindZ">Crosswind Speed</param>
        /// <param name="CurrentTime">Time</param>
        /// <param name="Y">7-component vector input array</param>
        /// <param name="dYdX">7-component vector output array</param>
        private void Deriv(float Area, double Rho, double SpinVel, float SpinDamp, 
            float BallWeight, double SinPhi, double CosPhi, double WindX, double WindZ, double CurrentTime, 
            ref double[] Y, ref double[] dYdX)
        {
	        // Velocity relative to the air; with zero wind this is the ball velocity.
	        var u = Y[1] - WindX;
	        var v = Y[2];
	        var w = Y[3] - WindZ;
	        var s = Math.Sqrt(u * u + v * v + w * w);
            // acceleary
	        var xm = GEarth / (BallWeight * s);
		
	        // Spin decays exponentially with time: a SpinDamp of 20 leaves about 61% after 10 s.
	        var SpinV = SpinVel * Math.Exp(-CurrentTime / SpinDamp);
	        // Ratio of spin surface speed to air speed, which drives both the drag and lift fits.
	        var RSR = SpinV / s;

	        var q = GetDynamicPressure(Rho, s);

			// Coefficients times dynamic pressure and BallArea give force terms, which xm turns
			// into accelerations.
			var Cd = GetDragCoeff(RSR) * q * Area;
	        var Cl = GetLiftCoeff(RSR, s) * q * Area;

			// Drag opposes the relative velocity and lift acts across it, split by the spin axis
			// sine and cosine. A zero tilt (CosPhi 1) keeps lift in the vertical plane.
			var point1 = xm * (-Cd * u + Cl * (w * SinPhi - v * CosPhi));
	        // Gravity acts only on the vertical component.
	        var point2 = -GEarth - xm * (Cd * v - Cl * u * CosPhi);
			var point3 = xm * (-Cd * w - Cl * u * SinPhi);

			dYdX[1] = point1;
	        dYdX[2] = point2;
	        dYdX[3] = point3;
	        dYdX[4] = Y[1];
	        dYdX[5] = Y[2];
	        dYdX[6] = Y[3];
	        // Path length grows at the current air speed.
	        dYdX[7] = s;
        }

		//dynamic pressure = 0.5 * rho * v^2
        private double GetDynamicPressure(double Rho, double V)
        {
	        // Divides by GEarth, matching the density units produced by the gas law in
	        // GetTrajectoryData.
	        return 0.5 * Rho * V * V / GEarth;
        }


        private double GetSpinRatio(float PathLength, float SpinV, float V)
        {
	        return SpinV * Math.Exp(-0.5 * Math.Pow(10.0, -5) * PathLength / BallRadiusnFt) * BallRadiusnFt / V;
        }


        private double GetLiftCoeff(double RSR)
        {
	        return 0.06938589364290237 + RSR * 0.9879173040390015;
        }
		/// <summary>
		/// Lift fit in the squared log of a Reynolds-type term (ball size times speed over
		/// KinematicViscosity), RSR to the power 2.5 and log RSR, scaled by 0.92. RSR must be
		/// positive for the logs.
		/// </summary>
		private double GetLiftCoeff(double RSR, double V)
		{
			double result;
			
			double NRE = Math.Log(0.14f * V / KinematicViscosity * Math.Pow(10.0, -5.0));
			double ln2 = Math.Pow(NRE, 2.0);
			double ln4 = Math.Log(RSR);
			
			result = 0.49070999026298523 - 0.12080000340938568 * (double)(ln2) + 0.032249998301267624 * Math.Pow((double)RSR, 2.5) + 0.11339999735355377 * (double)ln4;
			return result * 0.92;
		}

        /// <summary>
        /// Drag fit in RSR that includes an RSR*ln(RSR) term, scaled by 1.02; RSR must be positive.
        /// </summary>
        private double GetDragCoeff(double RSR)
        {
          return (0.073029 - 0.6312 * RSR * Math.Log(RSR) + 0.3963 * RSR * RSR) * 1.02;
        }

        private double Feet2Yards(double feet)
		{
			return feet / 3f;
		}
		#region Conversions
		/// <summary>
		/// Every stored position passes through this conversion.
		/// </summary>
		private double Feet2Meters(double feet)
		{
			return feet * FEET_TO_METERS;
		}
		#endregion


	}
}
