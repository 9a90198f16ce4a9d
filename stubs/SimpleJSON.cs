// Stand-in for the SimpleJSON library's JSONNode (only Parse is called): hands the parsing on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken _token;

        private JSONNode(JToken token) => _token = token;

        /// <summary>Parses JSON text; malformed text throws Newtonsoft.Json's JsonReaderException.</summary>
        public static JSONNode Parse(string aJSON) => new JSONNode(JToken.Parse(aJSON));

        public override string ToString() => _token.ToString(Newtonsoft.Json.Formatting.None);
    }
}
