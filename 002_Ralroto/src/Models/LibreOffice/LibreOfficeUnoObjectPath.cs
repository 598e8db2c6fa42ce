/*
 * Checks a raw JSON value as an object path: a root plus up to 32 steps. The root must be
 * "service_manager", "component_context", "desktop" or "document". The steps are checked one at a
 * time through LibreOfficeUnoPathStep.TryCreate. On any failure the path is null and the error
 * explains why.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.LibreOffice
{
    internal sealed class LibreOfficeUnoObjectPath
    {
        private const int MaxStepCount = 32;

        public string Root { get; private set; }

        public IList<LibreOfficeUnoPathStep> Steps { get; private set; }

        /// <summary>
        /// If rawValue is not a dictionary, data is null and the check of the root decides the
        /// result. The root is trimmed before it is compared, so " desktop " is accepted.
        /// </summary>
        public static bool TryCreate(object rawValue, out LibreOfficeUnoObjectPath path, out string error)
        {
            var data = rawValue as Dictionary<string, object>;
            string root = JsonObjectReader.GetString(data, "root").Trim();
            if (!IsSupportedRoot(root))
            {
                path = null;
                error = "LibreOffice UNO object_path root is not supported.";
                return false;
            }
            if (!TryGetSteps(data, out IList<LibreOfficeUnoPathStep> steps, out error))
            {
                path = null;
                return false;
            }
            path = new LibreOfficeUnoObjectPath { Root = root, Steps = steps };
            return true;
        }

        private static bool IsSupportedRoot(string root)
        {
            return root == "service_manager" || root == "component_context" || root == "desktop" || root == "document";
        }

        /// <summary>
        /// A missing or null "steps" value is valid and gives an empty list, so the path points at
        /// the root object itself.
        /// </summary>
        private static bool TryGetSteps(Dictionary<string, object> data, out IList<LibreOfficeUnoPathStep> steps, out string error)
        {
            steps = new List<LibreOfficeUnoPathStep>();
            if (data == null || !data.TryGetValue("steps", out object rawSteps) || rawSteps == null)
            {
                error = "";
                return true;
            }
            // Steps must be a JSON array (object[]) of at most 32 items. A single step object that
            // is not wrapped in an array is rejected.
            if (!(rawSteps is object[] items) || items.Length > MaxStepCount)
            {
                error = "LibreOffice UNO object_path steps are invalid or too numerous.";
                return false;
            }
            return TryAddSteps(items, steps, out error);
        }

        /// <summary>
        /// The first step that fails stops the loop and its error is returned unchanged. An item
        /// that is not a dictionary is passed on as null.
        /// </summary>
        private static bool TryAddSteps(object[] items, IList<LibreOfficeUnoPathStep> steps, out string error)
        {
            foreach (object item in items)
            {
                if (!LibreOfficeUnoPathStep.TryCreate(item as Dictionary<string, object>, out LibreOfficeUnoPathStep step, out error)) return false;
                steps.Add(step);
            }
            error = "";
            return true;
        }
    }
}
