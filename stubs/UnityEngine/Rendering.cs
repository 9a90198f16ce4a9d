// Stand-in for the Unity engine's rendering-side types (Renderer, Material, Texture, LineRenderer, Camera,
// Canvas, CanvasGroup, Gradient, AnimationCurve): they hold their data; nothing is drawn. Unity is not rebuilt.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out var v) ? (float)v : 0f;
        public Vector4 GetVector(string name) => _properties.TryGetValue(name, out var v) ? (Vector4)v : Vector4.zero;
        public Texture GetTexture(string name) => _properties.TryGetValue(name, out var v) ? (Texture)v : null;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; } = new Material();
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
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
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, _positions.Length);
            System.Array.Copy(_positions, positions, n);
            return n;
        }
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
        public float fieldOfView { get; set; } = 60f;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);
        public Vector2 lensShift { get; set; }
        public float focalLength { get; set; } = 50f;
        public bool usePhysicalProperties { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public int targetDisplay { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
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

        public Color Evaluate(float time)
        {
            var c = Interpolate(colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Interpolate(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        private static Vector4 Interpolate((float time, Vector4 value)[] keys, float time)
        {
            if (keys.Length == 0) return Vector4.one;
            var sorted = keys.OrderBy(k => k.time).ToArray();
            if (time <= sorted[0].time) return sorted[0].value;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= sorted[i].time)
                {
                    float span = sorted[i].time - sorted[i - 1].time;
                    return Vector4.Lerp(sorted[i - 1].value, sorted[i].value, span <= 0f ? 1f : (time - sorted[i - 1].time) / span);
                }
            }
            return sorted[sorted.Length - 1].value;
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
        public int length => keys.Length;

        /// <summary>Linear between keys (Unity's default tangents are smooth; linear is enough here).</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            var sorted = keys.OrderBy(k => k.time).ToArray();
            if (time <= sorted[0].time) return sorted[0].value;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= sorted[i].time)
                {
                    float span = sorted[i].time - sorted[i - 1].time;
                    return Mathf.Lerp(sorted[i - 1].value, sorted[i].value, span <= 0f ? 1f : (time - sorted[i - 1].time) / span);
                }
            }
            return sorted[sorted.Length - 1].value;
        }
    }
}
