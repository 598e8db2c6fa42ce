/*
 * FeatureTreeReadOptions turns the optional "max_depth" and "max_nodes" arguments into bounded
 * read limits, and returns an error message instead of options when either is out of range.
 * FeatureTreeNode and FeatureTreeReport carry the tree that is read under those limits. NodeCount
 * and the two limit flags on the report show whether the tree was cut short.
 */
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks
{
	internal sealed class FeatureTreeReadOptions
	{
		public const int DefaultMaxDepth = 20;

		public const int MaximumMaxDepth = 50;

		public const int DefaultMaxNodes = 500;

		public const int MaximumMaxNodes = 2000;

		public int MaxDepth { get; private set; }

		public int MaxNodes { get; private set; }

		/// <summary>
		/// The private constructor means instances come only from TryCreate, so MaxDepth and
		/// MaxNodes always hold validated values.
		/// </summary>
		private FeatureTreeReadOptions()
		{
		}

		/// <summary>
		/// Depth is checked before node count, so when both are bad only the "max_depth" error is
		/// reported; options stays null on any failure.
		/// </summary>
		public static bool TryCreate(Dictionary<string, object> arguments, out FeatureTreeReadOptions options, out string error)
		{
			options = null;
			int maxDepth;
			if (!TryGetLimit(arguments, "max_depth", DefaultMaxDepth, MaximumMaxDepth, out maxDepth, out error))
			{
				return false;
			}
			int maxNodes;
			if (!TryGetLimit(arguments, "max_nodes", DefaultMaxNodes, MaximumMaxNodes, out maxNodes, out error))
			{
				return false;
			}
			options = new FeatureTreeReadOptions
			{
				MaxDepth = maxDepth,
				MaxNodes = maxNodes
			};
			return true;
		}

		/// <summary>
		/// A missing key yields the default with an empty error; a present value must lie in
		/// 1..maximumValue, so max_depth 60 fails against 50 and max_nodes 0 fails for falling
		/// below 1.
		/// </summary>
		private static bool TryGetLimit(Dictionary<string, object> arguments, string name, int defaultValue, int maximumValue, out int value, out string error)
		{
			value = defaultValue;
			error = "";
			if (!JsonObjectReader.HasValue(arguments, name))
			{
				return true;
			}
			int? nullableInt = JsonObjectReader.GetNullableInt(arguments, name);
			if (nullableInt.HasValue && nullableInt.Value >= 1 && nullableInt.Value <= maximumValue)
			{
				value = nullableInt.Value;
				return true;
			}
			error = "Argument '" + name + "' must be an integer between 1 and " + maximumValue.ToString(CultureInfo.InvariantCulture) + ".";
			return false;
		}
	}

	internal sealed class FeatureTreeNode
	{
		public string Name { get; set; }

		public string Kind { get; set; }

		public string FeatureType { get; set; }

		public bool? IsSuppressed { get; set; }

		public string Visibility { get; set; }

		public string ComponentName { get; set; }

		public string FilePath { get; set; }

		public string ReferencedConfiguration { get; set; }

		public string SuppressionState { get; set; }

		public bool? IsVirtual { get; set; }

		public List<FeatureTreeNode> Children { get; private set; }

		public FeatureTreeNode()
		{
			// Children starts as an empty list, so a leaf never has a null Children list and
			// callers can add to it without checking.
			Children = new List<FeatureTreeNode>();
		}
	}

	internal sealed class FeatureTreeReport
	{
		public string DocumentName { get; set; }

		public string DocumentPath { get; set; }

		public string DocumentType { get; set; }

		public string ActiveConfiguration { get; set; }

		public int NodeCount { get; set; }

		public bool IsNodeLimitReached { get; set; }

		public bool IsDepthLimitReached { get; set; }

		public FeatureTreeNode Root { get; set; }
	}
}
