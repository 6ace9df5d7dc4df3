// Stand-in for the SimpleJSON library, which the package registry does not serve: only the
// members that this project calls, with the parsing handed to Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>
    /// Parses JSON text.
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Wrap(JToken.Parse(text));
        }
    }

    /// <summary>
    /// Any JSON value; indexers give null where the key or index is missing.
    /// </summary>
    public class JSONNode
    {
        protected readonly JToken token;

        internal JSONNode(JToken token)
        {
            this.token = token;
        }

        public JSONNode this[int index] => Wrap(token[index]);

        public JSONNode this[string key] => Wrap(token[key]);

        public int AsInt => (int)token;

        public double AsDouble => (double)token;

        public JSONArray AsArray => this as JSONArray;

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : (string)node.token;
        }

        internal static JSONNode Wrap(JToken token)
        {
            if (token == null)
                return null;
            if (token is JArray)
                return new JSONArray(token);
            if (token is JValue)
                return new JSONData(token);
            return new JSONNode(token);
        }
    }

    /// <summary>
    /// A JSON array, enumerating its items.
    /// </summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JToken token) : base(token)
        {
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return token.Select(Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A JSON string, number or literal.
    /// </summary>
    public class JSONData : JSONNode
    {
        internal JSONData(JToken token) : base(token)
        {
        }
    }
}
