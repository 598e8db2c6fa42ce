/*
 * Maps requestable tool names to standard-part group codes and sends a product to the generator
 * for its group. The lookup methods report whether a tool or group is supported, and Generate
 * switches on the product's group code to build the model. The dictionary values and the switch
 * cases hold the same set of codes, so a new part type needs an entry in both.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class NewStandardPartGenerators
    {
        private const string ToolPrefix = "desktop_solidworks_generate_";

        /// <summary>
        /// Keys are compared ordinally, so a tool name must match exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, string> ToolGroups =
            new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { ToolPrefix + "parallel_block", "parallel_blocks" },
            { ToolPrefix + "o_ring", "o_rings" },
            { ToolPrefix + "parallel_key", "parallel_keys" },
            { ToolPrefix + "conical_spring_washer", "conical_spring_washers" },
            { ToolPrefix + "stud", "studs" },
            { ToolPrefix + "square_nut", "square_nuts" },
            { ToolPrefix + "round_slotted_nut", "round_slotted_nuts" },
            { ToolPrefix + "t_slot_nut", "t_slot_nuts" }
        };

        /// <summary>
        /// An unknown or null tool yields an empty string rather than null, and IsSupportedTool
        /// relies on this.
        /// </summary>
        internal static string GetGroupCode(string tool)
        {
            string group;
            return tool != null && ToolGroups.TryGetValue(tool, out group) ? group : "";
        }

        internal static bool IsSupportedTool(string tool)
        {
            return GetGroupCode(tool).Length > 0;
        }

        internal static bool IsSupportedGroup(string group)
        {
            // ContainsValue scans every value; null is rejected before the scan.
            return group != null && ToolGroups.ContainsValue(group);
        }

        internal static ModelDoc2 Generate(
            SldWorks application, StandardProductItem product)
        {
            // Every call constructs a new generator; an unknown code throws ArgumentException
            // rather than returning null.
            switch (product.Group.Code)
            {
                case "parallel_blocks":
                    return new ParallelBlockModelGenerator().Generate(application, product.Parameters);
                case "o_rings":
                    return new ORingModelGenerator().Generate(application, product.Parameters);
                case "parallel_keys":
                    return new ParallelKeyModelGenerator().Generate(application, product.Parameters);
                case "conical_spring_washers":
                    return new ConicalSpringWasherModelGenerator().Generate(application, product.Parameters);
                case "studs":
                    return new StudModelGenerator().Generate(application, product.Parameters);
                case "square_nuts":
                    return new SquareNutModelGenerator().Generate(application, product.Parameters);
                case "round_slotted_nuts":
                    return new RoundSlottedNutModelGenerator().Generate(application, product.Parameters);
                case "t_slot_nuts":
                    return new TSlotNutModelGenerator().Generate(application, product.Parameters);
                default:
                    throw new ArgumentException("[NEWPARTGEN-001] Unsupported standard part group.");
            }
        }
    }
}
