/*
 * Static shortcut that hands JSON text straight to JSONNode.Parse.
 */
using SimpleJSON;
using UnityEngine;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
