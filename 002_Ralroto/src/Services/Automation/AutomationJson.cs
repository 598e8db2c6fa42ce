/*
 * Holds shared JSON settings for automation: a serializer that allows messages up to 128 MiB and
 * nesting up to 100 levels, a Parse that accepts only a top-level object, and a Serialize with the
 * same limits.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ralroto.Services.Automation
{
    internal static class AutomationJson
    {
        /// <summary>
        /// JsonLineConnection also applies this as the byte limit for each line it reads or writes
        /// (134,217,728 bytes).
        /// </summary>
        internal const int MaximumMessageBytes = 128 * 1024 * 1024;

        public static JavaScriptSerializer CreateSerializer()
        {
            return new JavaScriptSerializer
            {
                MaxJsonLength = MaximumMessageBytes,
                RecursionLimit = 100
            };
        }

        public static Dictionary<string, object> Parse(string json)
        {
            // Arrays, strings, numbers and null throw ArgumentException, which callers such as
            // AddInStoreCatalogParser catch.
            if (!(CreateSerializer().DeserializeObject(json)
                is Dictionary<string, object> data)) throw new System.ArgumentException("Expected a JSON object.");
            return data;
        }

        public static string Serialize(object value)
        {
            return CreateSerializer().Serialize(value);
        }
    }
}
