/*
 * Turns update-service JSON into an UpdateManifest using JavaScriptSerializer. The manifest fields
 * may sit inside a top-level "data" object or directly at the root. Missing or mistyped fields
 * fall back to "", false or 0 instead of failing, so only blank text or unparsable JSON throw
 * here. Judging whether the manifest is usable is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using ralroto.Models.Updates;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Deserializes update manifest JSON.
    /// </summary>
    internal sealed class UpdateManifestParser
    {
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Parses an update service response.
        /// </summary>
        /// <param name="json">JSON text.</param>
        /// <returns>Update manifest.</returns>
        public UpdateManifest Parse(string json)
        {
            var root = DeserializeRoot(json);
            // When "data" is missing, is not an object or is an empty object, the root itself is
            // read as the manifest.
            var data = GetObject(root, "data");
            if (data.Count == 0)
            {
                data = root;
            }

            return CreateManifest(data);
        }

        private Dictionary<string, object> DeserializeRoot(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                // Blank or whitespace-only responses are rejected before deserialization.
                throw new InvalidOperationException("Update manifest response is empty.");
            }

            try
            {
                // A root that is not a JSON object, such as an array, becomes an empty dictionary,
                // which yields an all-default manifest with no latest version.
                return ToObject(serializer.DeserializeObject(json));
            }
            catch (ArgumentException ex)
            {
                // Invalid JSON raises ArgumentException from the serializer, which is rethrown as
                // InvalidOperationException with the original kept as the inner exception.
                throw new InvalidOperationException("Update manifest JSON is invalid.", ex);
            }
        }

        private static UpdateManifest CreateManifest(Dictionary<string, object> data)
        {
            return new UpdateManifest
            {
                LatestVersion = GetString(data, "latest_version"),
                MinimumSupportedVersion = GetString(data, "minimum_supported_version"),
                UpdateRequired = GetBool(data, "update_required"),
                Mandatory = GetBool(data, "mandatory"),
                PackageType = GetString(data, "package_type"),
                DownloadUrl = GetString(data, "download_url"),
                Sha256 = GetString(data, "sha256"),
                SizeBytes = GetLong(data, "size_bytes"),
                ReleaseNotes = GetString(data, "release_notes"),
                PublishedAt = GetString(data, "published_at")
            };
        }

        private static Dictionary<string, object> GetObject(Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value))
            {
                return EmptyObject();
            }

            return ToObject(value);
        }

        private static Dictionary<string, object> ToObject(object value)
        {
            return value as Dictionary<string, object> ?? EmptyObject();
        }

        private static string GetString(Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                return "";
            }

            // Non-string values such as numbers are converted with Convert.ToString, so 2 becomes
            // "2".
            return Convert.ToString(value) ?? "";
        }

        private static bool GetBool(Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                return false;
            }

            // A JSON boolean is used directly, while text is parsed case-insensitively as "true"
            // or "false"; anything else yields false.
            if (value is bool)
            {
                return (bool)value;
            }

            bool parsed;
            return bool.TryParse(Convert.ToString(value), out parsed) && parsed;
        }

        private static long GetLong(Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                return 0L;
            }

            long parsed;
            // The value's text must parse as a whole long, so "12.5", overflowing numbers or other
            // text all give 0.
            return long.TryParse(Convert.ToString(value), out parsed) ? parsed : 0L;
        }

        private static Dictionary<string, object> EmptyObject()
        {
            return new Dictionary<string, object>(StringComparer.Ordinal);
        }
    }
}
