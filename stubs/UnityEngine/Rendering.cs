// Stand-in for the Unity engine's rendering-side types (Renderer, Material, Texture, LineRenderer, Camera,
// Canvas, CanvasGroup, Gradient, AnimationCurve): they hold their data; nothing is drawn. Unity is not rebuilt.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each class only stores what it is given and draws nothing; Gradient and AnimationCurve keep
    /// their keys but lack Unity's Evaluate methods.
    /// </summary>
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    /// <summary>
    /// Can be built without a shader, unlike Unity's Material. An unset name gives 0, zero or null.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out var v) ? (float)v : 0f;
        public Vector4 GetVector(string name) => _properties.TryGetValue(name, out var v) ? (Vector4)v : Vector4.zero;
        public Texture GetTexture(string name) => _properties.TryGetValue(name, out var v) ? (Texture)v : null;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; } = new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);
        public Vector2 lensShift { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public Keyframe[] keys { get; set; }
    }
}
