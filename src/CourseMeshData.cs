/*
 * Holds per-mesh course settings. UpdateMaterial pushes the satellite bounds vector, texture and
 * blend amount into the renderer's material shader properties.
 */
using UnityEngine;

public class CourseMeshData : MonoBehaviour
{
    public enum EnumSurfaceTypes
    {
      Fairway
    }

    public EnumSurfaceTypes SurfaceType;
    public float SatImagePercetage;
    public string SatFileName;
    public Vector4 ShaderSatVector;
    public Texture SatImage;
    public bool ShootingSurface = true;
    
    public void UpdateMaterial()
    {
        // sharedMaterial is the material asset itself, so these values reach every renderer that
        // uses it, not just this mesh.
        var rendererInfo = GetComponent<Renderer>();
        rendererInfo.sharedMaterial.SetVector( "_SatelliteMinMaxWorldXZ", ShaderSatVector );
        rendererInfo.sharedMaterial.SetTexture( "_SatelliteImage", SatImage );
        rendererInfo.sharedMaterial.SetFloat( "_SatelliteAmount", SatImagePercetage );
    }
}
