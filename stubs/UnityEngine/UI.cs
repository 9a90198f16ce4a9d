// Stand-in for Unity's UI, TextMeshPro and networking helper types that src names: data only; Unity is not rebuilt.
namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        /// <summary>URL-escapes as Unity does: spaces become '+'.</summary>
        public static string EscapeURL(string s) => System.Web.HttpUtility.UrlEncode(s);
    }
}
