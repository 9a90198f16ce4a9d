/*
 * Extension that URL-escapes a string, encoding spaces as %20 instead of +.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Zenlanix.SDK
{
    public static class Mail
    {
        public static string MyEscapeURL2(this string url)
        {
            return UnityWebRequest.EscapeURL(url).Replace("+", "%20");
        }
    }
}
