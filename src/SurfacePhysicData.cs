/*
 * Serializable per-surface physics settings that pair a surface type and PhysicMaterial with
 * tuning factors for the ball.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SurfacePhysicData {
	public string physicMaterialName;
	public string surfaceName;
    public CourseMeshData.EnumSurfaceTypes surfaceType;
    public PhysicMaterial physicMaterialAsset;
	public float dragForBall;
	public float firstBounceFactor;
	public float BackSpinFactor;
	public float RainFactor;
	public float TimeFactor;
	public float BaseGrassHeight_mm;
	
	/// <summary>
	/// The copy is shallow, so it shares the same PhysicMaterial asset and strings.
	/// </summary>
	public SurfacePhysicData Clone(){
		return (SurfacePhysicData) this.MemberwiseClone();
	}
}
