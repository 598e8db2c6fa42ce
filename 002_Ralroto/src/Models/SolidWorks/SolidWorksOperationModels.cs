/*
 * Parses loosely typed argument dictionaries into validated requests for parametric sketch curves,
 * saving a document under a new path, and reading or writing appearances, and defines the report
 * shapes those operations fill in. The Try-style factories return an error string and a null
 * request on bad input, while AppearanceRequest.Parse throws ArgumentException instead.
 * SolidWorksConnectionResult and SolidWorksAddInOperationResult wrap outcomes so callers can check
 * IsSuccessful before using the other fields. Each request type has a private constructor, so its
 * properties are set only by its own factory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using ralroto.Services.Chat;
using ralroto.Services.Colors;
using ralroto.Services.Files;
using SldWorks = SolidWorks.Interop.sldworks.SldWorks;

namespace ralroto.Models.SolidWorks
{
	internal sealed class ParametricCurveInfo
	{
		public string SketchName { get; set; }

		public bool Is3D { get; set; }

		public int CurveIndex { get; set; }

		public string X { get; set; }

		public string Y { get; set; }

		public string Z { get; set; }

		public double TStart { get; set; }

		public double TEnd { get; set; }

		public double LengthMm { get; set; }

		public bool IsSuppressed { get; set; }
	}

	internal sealed class ParametricCurveReport
	{
		public string Action { get; set; }

		public string DocumentName { get; set; }

		public string DocumentPath { get; set; }

		public string DocumentType { get; set; }

		public string LengthUnit { get; set; }

		public int MatchedCount { get; set; }

		public bool IsTruncated { get; set; }

		public int ChangedCount { get; set; }

		public bool IsSketchDeleted { get; set; }

		public List<ParametricCurveInfo> Curves { get; private set; }

		public ParametricCurveReport()
		{
			Curves = new List<ParametricCurveInfo>();
		}
	}

	/// <summary>
	/// Holds a validated list/create/edit/delete request for a parametric curve; the raw expression
	/// text and the parsed range numbers are kept side by side.
	/// </summary>
	internal sealed class ParametricCurveRequest
	{
		public const int DefaultLimit = 50;

		public const int MaximumLimit = 200;

		public const int MaximumExpressionLength = 500;

		public ParametricCurveAction Action { get; private set; }

		public string Name { get; private set; }

		public int CurveIndex { get; private set; }

		public int Limit { get; private set; }

		public string X { get; private set; }

		public string Y { get; private set; }

		public string Z { get; private set; }

		public string TStart { get; private set; }

		public string TEnd { get; private set; }

		public double TStartValue { get; private set; }

		public double TEndValue { get; private set; }

		public bool HasX { get; private set; }

		public bool HasY { get; private set; }

		public bool HasZ { get; private set; }

		public bool HasTStart { get; private set; }

		public bool HasTEnd { get; private set; }

		/// <summary>
		/// Strings start empty, so the length checks in the validators never see null.
		/// </summary>
		private ParametricCurveRequest()
		{
			Name = "";
			X = "";
			Y = "";
			Z = "";
			TStart = "";
			TEnd = "";
		}

		/// <summary>
		/// Validation runs in a fixed order: action name, then target (curve_index, limit), then
		/// expression length, then rules for the specific action. The first failure's message is
		/// returned and request stays null.
		/// </summary>
		public static bool TryCreate(Dictionary<string, object> data, out ParametricCurveRequest request, out string error)
		{
			request = null;
			ParametricCurveAction action;
			if (!TryGetAction(data, out action, out error))
			{
				return false;
			}
			ParametricCurveRequest parametricCurveRequest = Create(data, action);
			if (!parametricCurveRequest.IsValidTarget(data, out error))
			{
				return false;
			}
			if (!parametricCurveRequest.IsValidExpressionLength(out error))
			{
				return false;
			}
			if (!parametricCurveRequest.IsValidAction(out error))
			{
				return false;
			}
			request = parametricCurveRequest;
			return true;
		}

		/// <summary>
		/// When curve_index is absent, CurveIndex falls back to 0. When limit is absent, Limit
		/// falls back to DefaultLimit (50), which is inside the range IsValidTarget allows.
		/// </summary>
		private static ParametricCurveRequest Create(Dictionary<string, object> data, ParametricCurveAction action)
		{
			ParametricCurveRequest parametricCurveRequest = new ParametricCurveRequest
			{
				Action = action,
				Name = JsonObjectReader.GetString(data, "name").Trim(),
				CurveIndex = JsonObjectReader.GetNullableInt(data, "curve_index").GetValueOrDefault(),
				Limit = JsonObjectReader.GetNullableInt(data, "limit").GetValueOrDefault(DefaultLimit)
			};
			parametricCurveRequest.SetExpressions(data);
			return parametricCurveRequest;
		}

		/// <summary>
		/// The Has* flags are read separately from the trimmed text. IsValidEdit relies on them to
		/// tell which fields an edit supplies.
		/// </summary>
		private void SetExpressions(Dictionary<string, object> data)
		{
			X = JsonObjectReader.GetString(data, "x").Trim();
			Y = JsonObjectReader.GetString(data, "y").Trim();
			Z = JsonObjectReader.GetString(data, "z").Trim();
			TStart = JsonObjectReader.GetString(data, "t_start").Trim();
			TEnd = JsonObjectReader.GetString(data, "t_end").Trim();
			HasX = JsonObjectReader.HasValue(data, "x");
			HasY = JsonObjectReader.HasValue(data, "y");
			HasZ = JsonObjectReader.HasValue(data, "z");
			HasTStart = JsonObjectReader.HasValue(data, "t_start");
			HasTEnd = JsonObjectReader.HasValue(data, "t_end");
		}

		/// <summary>
		/// The match is exact and case-sensitive after trimming, so "list" is accepted but "List"
		/// is rejected; the error lists the supported names.
		/// </summary>
		private static bool TryGetAction(Dictionary<string, object> data, out ParametricCurveAction action, out string error)
		{
			error = "";
			string text = JsonObjectReader.GetString(data, "action").Trim();
			foreach (KeyValuePair<string, ParametricCurveAction> actionName in GetActionNames())
			{
				if (string.Equals(actionName.Key, text, StringComparison.Ordinal))
				{
					action = actionName.Value;
					return true;
				}
			}
			action = ParametricCurveAction.List;
			error = "Argument 'action' does not support value '" + text + "'. Supported values: " + string.Join(", ", GetActionNameList()) + ".";
			return false;
		}

		/// <summary>
		/// This is the reverse lookup for building responses; it returns an empty string for an
		/// action value that has no name in the table.
		/// </summary>
		public static string GetActionName(ParametricCurveAction action)
		{
			foreach (KeyValuePair<string, ParametricCurveAction> actionName in GetActionNames())
			{
				if (actionName.Value == action)
				{
					return actionName.Key;
				}
			}
			return "";
		}

		/// <summary>
		/// The table is rebuilt on each call and is the one source for parsing action names, naming
		/// them, and listing them in errors.
		/// </summary>
		private static Dictionary<string, ParametricCurveAction> GetActionNames()
		{
			return new Dictionary<string, ParametricCurveAction>(StringComparer.Ordinal)
			{
				{
					"list",
					ParametricCurveAction.List
				},
				{
					"create",
					ParametricCurveAction.Create
				},
				{
					"edit",
					ParametricCurveAction.Edit
				},
				{
					"delete",
					ParametricCurveAction.Delete
				}
			};
		}

		private static string[] GetActionNameList()
		{
			Dictionary<string, ParametricCurveAction> actionNames = GetActionNames();
			string[] array = new string[actionNames.Count];
			actionNames.Keys.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Limit is checked only when the "limit" key is present, so a defaulted 50 passes; an
		/// explicit 0 or 201 fails. A negative curve_index is rejected whatever the action.
		/// </summary>
		private bool IsValidTarget(Dictionary<string, object> data, out string error)
		{
			error = "";
			if (CurveIndex < 0)
			{
				error = "Argument 'curve_index' must not be negative.";
				return false;
			}
			if (!JsonObjectReader.HasValue(data, "limit"))
			{
				return true;
			}
			if (Limit >= 1 && Limit <= MaximumLimit)
			{
				return true;
			}
			error = "Argument 'limit' must be between 1 and " + MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
			return false;
		}

		/// <summary>
		/// The lengths are those of the trimmed text, so surrounding whitespace does not count
		/// toward the 500-character cap.
		/// </summary>
		private bool IsValidExpressionLength(out string error)
		{
			Dictionary<string, string> expressions = GetExpressions();
			foreach (KeyValuePair<string, string> item in expressions)
			{
				if (item.Value.Length > MaximumExpressionLength)
				{
					error = "Argument '" + item.Key + "' is longer than " + MaximumExpressionLength.ToString(CultureInfo.InvariantCulture) + " characters.";
					return false;
				}
			}
			error = "";
			return true;
		}

		private Dictionary<string, string> GetExpressions()
		{
			return new Dictionary<string, string>(StringComparer.Ordinal)
			{
				{
					"x",
					X
				},
				{
					"y",
					Y
				},
				{
					"z",
					Z
				},
				{
					"t_start",
					TStart
				},
				{
					"t_end",
					TEnd
				}
			};
		}

		/// <summary>
		/// List and Delete need nothing beyond the target checks and pass here.
		/// </summary>
		private bool IsValidAction(out string error)
		{
			if (Action == ParametricCurveAction.Create)
			{
				return IsValidCreate(out error);
			}
			if (Action == ParametricCurveAction.Edit)
			{
				return IsValidEdit(out error);
			}
			error = "";
			return true;
		}

		/// <summary>
		/// Create needs non-empty x and y, while z may be empty. t_start and t_end are required
		/// only as non-empty text and are not parsed, so expressions are allowed at creation.
		/// </summary>
		private bool IsValidCreate(out string error)
		{
			error = "";
			if (X.Length == 0 || Y.Length == 0)
			{
				error = "Arguments 'x' and 'y' are required and must contain expressions in terms of the parameter 't'.";
				return false;
			}
			if (TStart.Length > 0 && TEnd.Length > 0)
			{
				return true;
			}
			error = "Arguments 't_start' and 't_end' are required and set the parameter range.";
			return false;
		}

		/// <summary>
		/// Edit needs at least one field present. Each range bound that is present must parse as a
		/// number and is stored in TStartValue or TEndValue.
		/// </summary>
		private bool IsValidEdit(out string error)
		{
			if (!HasX && !HasY && !HasZ && !HasTStart && !HasTEnd)
			{
				error = "Action 'edit' needs at least one of 'x', 'y', 'z', 't_start', 't_end'.";
				return false;
			}
			if (!TrySetRangeValue(TStart, HasTStart, "t_start", out error))
			{
				return false;
			}
			return TrySetRangeValue(TEnd, HasTEnd, "t_end", out error);
		}

		/// <summary>
		/// Parsing uses NumberStyles.Any with the invariant culture, so "6.283" gives 6.283 and
		/// "1,000" gives 1000, but "2*pi" fails. A bound that is not present is skipped and leaves
		/// its value at 0.
		/// </summary>
		private bool TrySetRangeValue(string value, bool hasValue, string name, out string error)
		{
			error = "";
			if (!hasValue)
			{
				return true;
			}
			double result;
			if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				SetRangeValue(name, result);
				return true;
			}
			error = "Argument '" + name + "' must be a number for action 'edit'. SolidWorks accepts expressions such as '2*pi' only when the curve is created.";
			return false;
		}

		/// <summary>
		/// Any name other than "t_start" writes TEndValue; the only callers pass "t_start" or
		/// "t_end".
		/// </summary>
		private void SetRangeValue(string name, double value)
		{
			if (string.Equals(name, "t_start", StringComparison.Ordinal))
			{
				TStartValue = value;
			}
			else
			{
				TEndValue = value;
			}
		}
	}

	internal sealed class SaveDocumentAsRequest
	{
		public const string FilePathArgument = "file_path";

		public const string DocumentArgument = "document";

		public const string PartType = "part";

		public const string AssemblyType = "assembly";

		public const string DrawingType = "drawing";

		/// <summary>
		/// Keys are compared case-insensitively, so ".SLDPRT" and ".sldprt" both map to "part".
		/// </summary>
		private static readonly Dictionary<string, string> DocumentTypesByExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{
				".sldprt",
				"part"
			},
			{
				".sldasm",
				"assembly"
			},
			{
				".slddrw",
				"drawing"
			}
		};

		public string FilePath { get; private set; }

		public string Document { get; private set; }

		public string DocumentType { get; private set; }

		public bool IsCopy { get; private set; }

		public bool IsOverwriteAllowed { get; private set; }

		/// <summary>
		/// An empty "document" argument means the request targets the active document rather than a
		/// named one.
		/// </summary>
		public bool IsActiveDocument => Document.Length == 0;

		private SaveDocumentAsRequest()
		{
			FilePath = "";
			Document = "";
			DocumentType = "";
		}

		/// <summary>
		/// The file path is resolved first and its extension then picks DocumentType. For example,
		/// a path ending in "Box.SLDASM" gives "assembly", while one ending in ".step" is rejected.
		/// </summary>
		public static bool TryCreate(Dictionary<string, object> data, out SaveDocumentAsRequest request, out string error)
		{
			request = null;
			string filePath;
			if (!TryGetFilePath(data, out filePath, out error))
			{
				return false;
			}
			string documentTypeByExtension = GetDocumentTypeByExtension(System.IO.Path.GetExtension(filePath));
			if (documentTypeByExtension.Length == 0)
			{
				error = "Argument 'file_path' must end with .sldprt, .sldasm or .slddrw.";
				return false;
			}
			request = new SaveDocumentAsRequest
			{
				FilePath = filePath,
				DocumentType = documentTypeByExtension,
				Document = JsonObjectReader.GetString(data, "document").Trim(),
				IsCopy = JsonObjectReader.GetBool(data, "save_as_copy"),
				IsOverwriteAllowed = JsonObjectReader.GetBool(data, "overwrite")
			};
			return true;
		}

		/// <summary>
		/// The trimmed path must be non-empty, must resolve through FileSystemPathGuard to a full
		/// path, and must end in a file name the guard accepts; the guard's own message is appended
		/// to the absolute-path error.
		/// </summary>
		private static bool TryGetFilePath(Dictionary<string, object> data, out string filePath, out string error)
		{
			filePath = "";
			string text = JsonObjectReader.GetString(data, "file_path").Trim();
			if (text.Length == 0)
			{
				error = "Argument 'file_path' is required.";
				return false;
			}
			string pathError;
			if (!FileSystemPathGuard.TryGetFullPath(text, out filePath, out pathError))
			{
				error = "Argument 'file_path' must be an absolute file path. " + pathError;
				return false;
			}
			if (!FileSystemPathGuard.IsValidFileName(System.IO.Path.GetFileName(filePath)))
			{
				error = "Argument 'file_path' does not end with a valid file name.";
				return false;
			}
			error = "";
			return true;
		}

		/// <summary>
		/// A null extension is looked up as an empty string, which has no entry, so the result is
		/// "".
		/// </summary>
		public static string GetDocumentTypeByExtension(string extension)
		{
			string value;
			if (!DocumentTypesByExtension.TryGetValue(extension ?? "", out value))
			{
				return "";
			}
			return value;
		}

		/// <summary>
		/// The reverse lookup compares the document type exactly; "part" returns ".sldprt", while
		/// "Part" or an unknown type returns "".
		/// </summary>
		public static string GetExtension(string documentType)
		{
			foreach (KeyValuePair<string, string> item in DocumentTypesByExtension)
			{
				if (string.Equals(item.Value, documentType, StringComparison.Ordinal))
				{
					return item.Key;
				}
			}
			return "";
		}
	}

	/// <summary>
	/// Success is defined only by a non-null Application. The other fields record retry and process
	/// diagnostics, and a success result leaves WaitSeconds at 0 and HResult null.
	/// </summary>
	internal sealed class SolidWorksConnectionResult
	{
		public SldWorks Application { get; private set; }

		public SolidWorksConnectionFailureReason FailureReason { get; private set; }

		public int? HResult { get; private set; }

		public string ExceptionType { get; private set; }

		public int AttemptCount { get; private set; }

		public int WaitSeconds { get; private set; }

		public int ProcessCount { get; private set; }

		public bool ConfiguredExecutableExists { get; private set; }

		public bool IsSuccessful => Application != null;

		public static SolidWorksConnectionResult Success(SldWorks application, int attemptCount, int processCount, bool configuredExecutableExists)
		{
			return new SolidWorksConnectionResult
			{
				Application = application,
				FailureReason = SolidWorksConnectionFailureReason.None,
				AttemptCount = attemptCount,
				ProcessCount = processCount,
				ConfiguredExecutableExists = configuredExecutableExists
			};
		}

		/// <summary>
		/// When an exception is passed, its HResult and short type name are captured and the
		/// exception itself is not kept; without one, HResult is null and ExceptionType is "".
		/// </summary>
		public static SolidWorksConnectionResult Failure(SolidWorksConnectionFailureReason failureReason, int attemptCount, int waitSeconds, int processCount, bool configuredExecutableExists, Exception exception = null)
		{
			return new SolidWorksConnectionResult
			{
				FailureReason = failureReason,
				HResult = ((exception != null) ? new int?(exception.HResult) : null),
				ExceptionType = ((exception == null) ? "" : exception.GetType().Name),
				AttemptCount = attemptCount,
				WaitSeconds = waitSeconds,
				ProcessCount = processCount,
				ConfiguredExecutableExists = configuredExecutableExists
			};
		}
	}

	internal sealed class SolidWorksAddInOperationResult
	{
		public bool IsSuccessful { get; private set; }

		public SolidWorksAddInOperationStatus Status { get; private set; }

		/// <summary>
		/// The constructor is private, so the success flag always matches the factory that was
		/// called.
		/// </summary>
		private SolidWorksAddInOperationResult(SolidWorksAddInOperationStatus status, bool isSuccessful)
		{
			Status = status;
			IsSuccessful = isSuccessful;
		}

		public static SolidWorksAddInOperationResult Success(SolidWorksAddInOperationStatus status)
		{
			return new SolidWorksAddInOperationResult(status, isSuccessful: true);
		}

		public static SolidWorksAddInOperationResult Failure(SolidWorksAddInOperationStatus status)
		{
			return new SolidWorksAddInOperationResult(status, isSuccessful: false);
		}
	}

	/// <summary>
	/// Appearance read and write requests share one parser; the write flag chooses which extra keys
	/// are allowed and whether a color is parsed.
	/// </summary>
	internal sealed class AppearanceRequest
	{
		public string Scope { get; private set; }

		public string EntityReference { get; private set; }

		public int SelectionIndex { get; private set; }

		public string Configuration { get; private set; }

		public string DisplayState { get; private set; }

		public string OverridePolicy { get; private set; }

		public Color? Color { get; private set; }

		public bool IsWrite => Color.HasValue;

		public int Offset { get; private set; }

		public int Limit { get; private set; }

		/// <summary>
		/// Null arguments become an empty dictionary. Unknown keys are rejected before any value is
		/// read. Defaults are scope "part", override_policy "preserve", offset 0 and limit 100. A
		/// read allows limits of 1..500, and any explicit selection_index must be at least 1, so 0
		/// is rejected.
		/// </summary>
		public static AppearanceRequest Parse(Dictionary<string, object> arguments, bool write)
		{
			Dictionary<string, object> values = arguments ?? new Dictionary<string, object>();
			ValidateKeys(values, write);
			AppearanceRequest appearanceRequest = new AppearanceRequest
			{
				Scope = GetText(values, "scope", "part"),
				EntityReference = GetText(values, "entity_ref"),
				SelectionIndex = GetInteger(values, "selection_index", 0, 1, int.MaxValue),
				Configuration = GetText(values, "configuration_name"),
				DisplayState = GetText(values, "display_state"),
				OverridePolicy = GetText(values, "override_policy", "preserve"),
				Offset = GetInteger(values, "offset", 0, 0, int.MaxValue),
				Limit = GetInteger(values, "limit", 100, 1, 500)
			};
			appearanceRequest.ValidateTarget();
			if (write)
			{
				// IsWrite follows from Color, so a write request counts as a write only if
				// RgbColorParser returns a value.
				appearanceRequest.Color = RgbColorParser.Parse(GetValue(values, "hex"), GetValue(values, "rgb"));
			}
			return appearanceRequest;
		}

		/// <summary>
		/// Part scope takes no target. Body, feature and face scopes need exactly one: for example,
		/// scope "face" with selection_index 3 and no entity_ref passes, while giving both, or
		/// neither, throws. An explicit empty entity_ref counts as absent.
		/// </summary>
		private void ValidateTarget()
		{
			if (Scope != "part" && Scope != "body" && Scope != "feature" && Scope != "face")
			{
				throw new ArgumentException("scope must be part, body, feature or face.");
			}
			bool hasEntityReference = EntityReference.Length > 0;
			bool hasSelectionIndex = SelectionIndex > 0;
			if (Scope == "part" && (hasEntityReference || hasSelectionIndex))
			{
				throw new ArgumentException("part scope does not accept entity_ref or selection_index.");
			}
			if (Scope != "part" && hasEntityReference == hasSelectionIndex)
			{
				throw new ArgumentException("Provide exactly one of entity_ref or selection_index for this scope.");
			}
			if (OverridePolicy != "preserve" && OverridePolicy != "recolor")
			{
				throw new ArgumentException("override_policy must be preserve or recolor.");
			}
		}

		/// <summary>
		/// A write allows hex, rgb and override_policy, and a read allows offset and limit, so
		/// offset in a write request or hex in a read request throws.
		/// </summary>
		private static void ValidateKeys(Dictionary<string, object> arguments, bool write)
		{
			HashSet<string> hashSet = new HashSet<string>(StringComparer.Ordinal) { "scope", "entity_ref", "selection_index", "configuration_name", "display_state" };
			hashSet.UnionWith(write ? new string[3] { "hex", "rgb", "override_policy" } : new string[2] { "offset", "limit" });
			foreach (string key in arguments.Keys)
			{
				if (!hashSet.Contains(key))
				{
					throw new ArgumentException("Unknown appearance argument: " + key);
				}
			}
		}

		internal static object GetValue(Dictionary<string, object> values, string key)
		{
			object value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// A missing or null value returns the fallback; any other non-string value throws rather
		/// than being converted.
		/// </summary>
		private static string GetText(Dictionary<string, object> values, string key, string fallback = "")
		{
			object value = GetValue(values, key);
			if (value == null)
			{
				return fallback;
			}
			if (!(value is string))
			{
				throw new ArgumentException(key + " must be a string.");
			}
			return (string)value;
		}

		/// <summary>
		/// Only boxed int, long, double or decimal values are accepted, so a float or a numeric
		/// string throws. The value must be whole and within min..max: 3.0 gives 3, while 2.5 or
		/// NaN throws.
		/// </summary>
		private static int GetInteger(Dictionary<string, object> values, string key, int fallback, int min, int max)
		{
			object value = GetValue(values, key);
			if (value == null)
			{
				return fallback;
			}
			if (!(value is int) && !(value is long) && !(value is double) && !(value is decimal))
			{
				throw new ArgumentException(key + " must be an integer.");
			}
			double num = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (double.IsNaN(num) || num < (double)min || num > (double)max || num != Math.Truncate(num))
			{
				throw new ArgumentException(key + " is outside the supported integer range.");
			}
			return (int)num;
		}
	}

	/// <summary>
	/// Describes one appearance found or applied; Level and EntityReference say where it sits, and
	/// the texture flags come alongside the color and transparency.
	/// </summary>
	internal sealed class AppearanceAssignment
	{
		public string Level { get; set; }

		public string EntityReference { get; set; }

		public Color? Color { get; set; }

		public double? Transparency { get; set; }

		public bool HasTexture { get; set; }

		public bool HasImageTexture { get; set; }
	}

	/// <summary>
	/// The result returned for an appearance read or write. Faces is created empty, and the
	/// nullable fields stay null when they do not apply.
	/// </summary>
	internal sealed class AppearanceReport
	{
		public string DocumentName { get; set; }

		public string Configuration { get; set; }

		public string DisplayState { get; set; }

		public string Scope { get; set; }

		public string EntityReference { get; set; }

		public string[] ConfigurationNames { get; set; }

		public string[] DisplayStates { get; set; }

		public List<AppearanceFace> Faces { get; } = new List<AppearanceFace>();

		public AppearanceAssignment Assigned { get; set; }

		public double? PartTransparency { get; set; }

		public bool? Verified { get; set; }

		public bool? PhysicalMaterialUnchanged { get; set; }

		public int RecoloredOverrides { get; set; }
	}

	/// <summary>
	/// Entity holds the face object itself next to its reference strings and its owning body and
	/// feature, so later steps can act on the face directly.
	/// </summary>
	internal sealed class AppearanceFace
	{
		public object Entity { get; set; }

		public string EntityReference { get; set; }

		public string BodyReference { get; set; }

		public string BodyName { get; set; }

		public string FeatureReference { get; set; }

		public string FeatureName { get; set; }

		public AppearanceAssignment Appearance { get; set; }
	}
}
