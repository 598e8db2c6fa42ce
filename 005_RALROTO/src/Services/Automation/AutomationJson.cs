/*
 * Holds the shared JSON settings for the automation pipe and the MCP server: every serializer gets
 * the same length limit and nesting limit, and Parse accepts only a top-level object, throwing
 * ArgumentException for anything else, such as an array.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ralroto.Services.Automation
{
    internal static class AutomationJson
    {
        /// <summary>
        /// 128 MiB, that is 134,217,728; JsonLineConnection also uses it as the byte limit for one
        /// line.
        /// </summary>
        internal const int MaximumMessageBytes = 128 * 1024 * 1024;

        public static JavaScriptSerializer CreateSerializer()
        {
            var result = new JavaScriptSerializer();
            result.MaxJsonLength = MaximumMessageBytes;
            result.RecursionLimit = 100;
            return result;
        }

        public static Dictionary<string, object> Parse(string json)
        {
            var result = CreateSerializer()
                .DeserializeObject(json) as Dictionary<string, object>;
            if (result == null)
                throw new ArgumentException("Expected a JSON object.");
            return result;
        }

        public static string Serialize(object value)
        {
            return CreateSerializer().Serialize(value);
        }
    }
}
