/*
 * Builds a predicted ball path as parallel sample lists in PredictionShotData. Initialize runs
 * first: it stores the physics step, resolves the terrain layer mask and creates a hidden ball
 * with a Rigidbody. SingleFramePredictFlightCollision resets the data through SetupNewShot and
 * records each given flight sample. It then casts a ray toward the next sample, and on the first
 * terrain hit it stores the handover index and places the ball there.
 * SingleFrameSimulatePhysicsTrajectory instead clones a supplied ball, steps physics by hand until
 * the clone stops rolling, appends those samples and destroys the clone.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenlanix.Extensions;
using Zenlanix.SDK;


public class ShotPredictionController : MonoBehaviour {
	
	#region FIELDS
	
	/// <summary>
	/// AddPredictionShotData appends to five of these lists together, so those five stay the same
	/// length and index i is one sample in each.
	/// </summary>
	public struct PredictionShotStruct{
		public List<SerializableVector3> shotTrajectoryPositions;
		public List<SerializableVector3> shotTrajectoryVelocities;
		public List<double> time;
		public List<float> shotVelocitiesMagnitude;
		public List<float> backspinTrack; 
		public List<float> sidespinTrack;
	}
	
	#region PRIVATE FIELDS
	
	PredictionShotStruct _predictionShotData;
	
	Stopwatch _simulationTime = new Stopwatch();
        float _simulationTimeMS;

	GameObject _predictionBall;
	Rigidbody _predictionBallRigidBody;

	BallInGroundChecker _ballOnGroundCheck = new BallInGroundChecker();

	bool _localBallIsOnGroundAtStart;
	float _physicsSampleRate;
	
	int _layerMaskId;
	
	const int IndexRate = 1;
	const int IntersectionRayLength = 5;	
	const string PredictionBallName = "PredictionBall";
	const string TerrainPhysicsColliderMaskName = "TerrainPhysicsCollider";
	
	/// <summary>
	/// Holds the sample where physics takes over. It stays 0 when no segment hits terrain.
	/// </summary>
	int _switchPhysicsIndex;
	
	bool _ballFlightIsOnGroundAtStart;
	
	#endregion PRIVATE FIELDS

	#region PROPERTIES
	public PredictionShotStruct PredictionShotData{ get { return _predictionShotData; } }

        public float SimulationTimeMS => _simulationTimeMS;

        public int SwitchPhysicsIndex { get { return _switchPhysicsIndex; } }
	
	#endregion PROPERTIES
	
	#endregion FIELDS
	
	/// <summary>
	/// If this is skipped the ball stays null, and ResetPredictionBall silently does nothing.
	/// </summary>
	public void Initialize(float physicsSampleRate){
		
		_physicsSampleRate = physicsSampleRate;
		_layerMaskId = LayerMask.GetMask(TerrainPhysicsColliderMaskName);

		if(gameObject != null) {
			_predictionBall = new GameObject(PredictionBallName);
			_predictionBallRigidBody = _predictionBall.AddComponent<Rigidbody>();
			_predictionBall.SetActive(false);
		}
	}
	
	/// <summary>
	/// The whole prediction runs before the first yield, so a StartCoroutine caller has the data
	/// within the same frame.
	/// </summary>
	public IEnumerator SingleFramePredictFlightCollisionCoroutine(List<SerializableVector3> positions, List<SerializableVector3> velocities, float backspin, float sidespin, float rollThreshold, float maxAngularVelocity){
		SingleFramePredictFlightCollision(positions, velocities, backspin, sidespin, rollThreshold, maxAngularVelocity);
		yield return null;
	}


	void SingleFramePredictFlightCollision(List<SerializableVector3> positions, List<SerializableVector3> velocities, float backspin, float sidespin, float rollThreshold, float maxAngularVelocity){
		
		
		SetupNewShot();
		_simulationTime.Reset();
            _simulationTime.Start();

		// The loop stops one short because each step needs the next position for its ray. The last
		// position is never recorded; for example, 10 positions give at most 9 samples.
		for (int i = 0; i < positions.Count - 1; i++){
			
			AddPredictionShotData(positions[i], velocities[i], backspin, sidespin);  
			
			SerializableVector3 currentPos = positions[i];
			SerializableVector3 nextPos = positions[i + 1];
			
			CheckIsOnGroundAtStart(currentPos);

			if(Physics.Raycast(new Ray(currentPos, nextPos - currentPos), IntersectionRayLength, _layerMaskId)){
				// A hit at i = 5 has already recorded samples 0 through 5, yet the switch index
				// and the ball's start become sample 4. Hits at i = 0 or 1 keep their own index.
				if(i > 1) {
					i--;  //To add one frame of the flight path to the simulation before stoping it
				}
				_switchPhysicsIndex = i;
                // At i = 0 the velocity comes from sample 1, so at least two velocities are
                // needed.
                ResetPredictionBall(positions[i], velocities[(i == 0) ? 1 : i], maxAngularVelocity);
                break;
            }
		}
		_simulationTime.Stop();
		_simulationTimeMS = _simulationTime.ElapsedMilliseconds;
	}

	void ResetPredictionBall(Vector3 position, Vector3 velocity, float maxAngularVelocity){
		if(_predictionBall != null && _predictionBallRigidBody != null){			
			_predictionBall.transform.position = position;
			_predictionBallRigidBody.velocity = velocity;
			_predictionBallRigidBody.maxAngularVelocity = maxAngularVelocity;
		}
	}
	
	/// <summary>
	/// The clone keeps the source ball's colliders and Rigidbody settings, but is forced dynamic
	/// with gravity. It replaces the references in _predictionBall and _predictionBallRigidBody.
	/// </summary>
	void InstantiateACopyOfTheBall(GameObject physicsBall, Vector3 position, Vector3 velocity, float backspin, float sidespin, float maxAngularVelocity){
		_predictionBall = UnityEngine.Object.Instantiate(physicsBall);
		_predictionBall.SetActive(true);
		_predictionBall.transform.position = position;
		_predictionBallRigidBody = _predictionBall.GetComponent<Rigidbody>();
		_predictionBallRigidBody.isKinematic = false;
		_predictionBallRigidBody.useGravity = true;
		_predictionBallRigidBody.velocity = velocity;
		_predictionBallRigidBody.maxAngularVelocity = maxAngularVelocity;
	}

	void SingleFrameSimulatePhysicsTrajectory(GameObject ballReference, Vector3 position, Vector3 velocity, float backspin, float sidespin, float rollThreshold, float maxAngularVelocity){
		
		// With automatic physics off, each Physics.Simulate call below advances the whole scene by
		// exactly one sample step. SimulationEnds switches it back on.
		Physics.autoSimulation = false;
		InstantiateACopyOfTheBall(ballReference, position, velocity, backspin, sidespin, maxAngularVelocity);			

		   // Runs inside one frame until IsBallFinishedRolling returns true for the clone. Each
		   // step appends one sample with the given backspin and zero sidespin.
		   while(!PhysicsShotFinished(rollThreshold)){
			
			Physics.Simulate(_physicsSampleRate);
                AddPredictionShotData(_predictionBall.transform.position, _predictionBallRigidBody.velocity, backspin, 0);
		   }
		
		// The stopwatch is stopped and read here but never restarted in this method.
		_simulationTime.Stop();
		
		_simulationTimeMS = _simulationTime.ElapsedMilliseconds;
		SimulationEnds();
	}

	bool PhysicsShotFinished(float rollThreshold){
        return _ballOnGroundCheck.IsBallFinishedRolling(_predictionBallRigidBody, rollThreshold);
    }


	void SimulationEnds(){
		_ballFlightIsOnGroundAtStart = _localBallIsOnGroundAtStart;
		UnityEngine.Object.Destroy(_predictionBall);
		Physics.autoSimulation = true;
	}	
	
	
	/*****************
	STAND ALONE METHODS
	******************/
	
	void SetupNewShot(){
		
		// Both start as true each shot so that CheckIsOnGroundAtStart decides the value from the
		// first samples.
		_localBallIsOnGroundAtStart = true;
		_ballFlightIsOnGroundAtStart = true;
		
		// Fresh lists rather than cleared ones, so a PredictionShotData copy taken earlier keeps
		// the previous shot's samples.
		_predictionShotData = new PredictionShotStruct();				
		_predictionShotData.shotTrajectoryPositions 	= new List<SerializableVector3>();			
		_predictionShotData.shotTrajectoryVelocities 	= new List<SerializableVector3>();			
		_predictionShotData.shotVelocitiesMagnitude	    = new List<float>();
		_predictionShotData.time 						= new List<double>();
		_predictionShotData.backspinTrack				= new List<float>();
		_predictionShotData.sidespinTrack				= new List<float>();

		_switchPhysicsIndex = 0;
		
	}	

	/// <summary>
	/// Once a sample is found off the ground, _ballFlightIsOnGroundAtStart stays false and later
	/// samples skip the downward ray, until SetupNewShot sets it again for the next shot.
	/// </summary>
	void CheckIsOnGroundAtStart(Vector3 pos){
		if(_ballFlightIsOnGroundAtStart){
			Vector3 start = pos;

			Vector3 direction = Vector3.down * 0.03682907f;
			float distance = 0.03682907f;

			// Hits colliders on any layer but ignores triggers.
			if(Physics.Raycast(new Ray(start, direction), distance, Physics.AllLayers, QueryTriggerInteraction.Ignore)){
				_localBallIsOnGroundAtStart = true;
				_ballFlightIsOnGroundAtStart = true;
			}
			else{
				_localBallIsOnGroundAtStart = false;
				_ballFlightIsOnGroundAtStart = false;
			}
		}
	}

	/// <summary>
	/// The velocity's length is stored next to the vector; for example, (3, 4, 0) adds 5.
	/// </summary>
	void AddPredictionShotData(Vector3 position, Vector3 velocity, float backSpin, float sideSpin){
		_predictionShotData.shotTrajectoryPositions.Add(position);
		_predictionShotData.shotTrajectoryVelocities.Add(velocity);
		_predictionShotData.shotVelocitiesMagnitude.Add(velocity.magnitude);
		_predictionShotData.backspinTrack.Add(backSpin);
		_predictionShotData.sidespinTrack.Add(sideSpin);
	}
	
}
