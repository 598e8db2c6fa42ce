/*
 * Finds and invokes ClosedXML members by name through reflection, and lists them for discovery.
 * Execute gathers public instance methods declared on the target's library interfaces, or on its
 * own library type, and keeps those that IsAllowed accepts and whose generic arity matches. It
 * then binds decoded positional or named arguments to each overload and invokes the one overload
 * with the lowest total score. Inspect pages through the same method set, and GetConstant reads
 * enum values or static XLColor and XLTableTheme members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using ralroto.Models.Excel;

namespace ralroto.Services.Excel
{
    internal sealed class ExcelClosedXmlApi
    {
        private readonly ExcelClosedXmlValues values;

        public ExcelClosedXmlApi(ExcelClosedXmlValues values)
        {
            this.values = values;
        }

        /// <summary>
        /// Property operations map to get_ and set_ accessor names, and any other operation uses
        /// the member name as given. Overloads that fail to bind are dropped, and a tie on the
        /// lowest score throws. Example: for Foo(int a) and Foo(int a, int b = 0) called with [5],
        /// the second overload adds 1 for the defaulted b, so Foo(int a) wins whenever a converts
        /// equally in both.
        /// </summary>
        public ExcelClosedXmlCall Execute(object target, string operation, string member, object arguments,
            object value, object[] genericTypes)
        {
            if (target == null)
                throw new ExcelClosedXmlException("The ClosedXML target is null.");
            ExcelClosedXmlJson.ValidateMember(member);
            object decoded = DecodeArguments(arguments);
            // Only setters carry a separate value, and Bind places it in the accessor's last
            // parameter after the ordinary arguments.
            object decodedValue = operation == "set_property" ? values.Decode(value) : null;
            var calls = new List<ExcelClosedXmlCall>();
            foreach (MethodInfo method in GetAccessors(target, operation, member, genericTypes))
            {
                ExcelClosedXmlCall call = Bind(method, decoded, decodedValue, operation == "set_property");
                if (call != null) calls.Add(call);
            }
            if (calls.Count == 0)
                throw new ExcelClosedXmlException("No supported overload matches the arguments. Use inspect to check the API.");
            int score = calls.Min(call => call.Score);
            ExcelClosedXmlCall[] best = calls.Where(call => call.Score == score).ToArray();
            if (best.Length != 1)
                throw new ExcelClosedXmlException("The call is ambiguous. Specify named arguments or explicit value types.");
            // MethodInfo.Invoke writes ref and out results back into the Arguments array, and the
            // bridge reads them from there.
            best[0].Value = best[0].Method.Invoke(target, best[0].Arguments);
            return best[0];
        }

        /// <summary>
        /// Named arguments keep their keys and are decoded one value at a time. Anything else is
        /// decoded as a whole, with null first replaced by an empty array, and Bind treats the
        /// result as positional only if it is an object[].
        /// </summary>
        private object DecodeArguments(object arguments)
        {
            if (arguments is Dictionary<string, object> named)
                return named.ToDictionary(pair => pair.Key, pair => values.Decode(pair.Value));
            return values.Decode(arguments ?? new object[0]);
        }

        /// <summary>
        /// Prefers the library interfaces the runtime type implements and falls back to the type
        /// itself. An empty result leaves Execute with no overloads and Inspect with no members.
        /// </summary>
        private static IEnumerable<Type> GetContracts(object target)
        {
            Type type = target.GetType();
            Type[] libraryInterfaces = type.GetInterfaces()
                .Where(ExcelClosedXmlValues.IsLibraryType).ToArray();
            if (libraryInterfaces.Length > 0) return libraryInterfaces;
            return ExcelClosedXmlValues.IsLibraryType(type) ? new[] { type } : new Type[0];
        }

        /// <summary>
        /// Because of DeclaredOnly, the same method can appear on several interfaces; grouping by
        /// signature keeps the first copy, so duplicates do not look ambiguous to Execute.
        /// </summary>
        private static IEnumerable<MethodInfo> GetAccessors(object target, string operation, string member,
            object[] genericTypes)
        {
            IEnumerable<MethodInfo> methods = GetContracts(target)
                .SelectMany(type => type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly));
            string name = operation == "get_property" ? "get_" + member :
                operation == "set_property" ? "set_" + member : member;
            return methods.Where(method => method.Name == name && IsAllowed(method))
                .Select(method => CloseGenericMethod(method, genericTypes))
                .Where(method => method != null)
                .GroupBy(GetSignature)
                .Select(group => group.First());
        }

        /// <summary>
        /// A non-generic method is usable only when no generic types were supplied. A generic one
        /// needs exactly as many types as its arity, and a constraint violation raises
        /// ArgumentException, which drops the overload.
        /// </summary>
        private static MethodInfo CloseGenericMethod(MethodInfo method, object[] types)
        {
            if (!method.IsGenericMethodDefinition)
                return types.Length == 0 ? method : null;
            if (method.GetGenericArguments().Length != types.Length)
                return null;
            try
            {
                return method.MakeGenericMethod(types.Select(value =>
                    ExcelClosedXmlValues.GetTypeByName(value as string ?? "")).ToArray());
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Execute never binds the methods rejected here, while Inspect still lists them, with
        /// supported set to false.
        /// </summary>
        private static bool IsAllowed(MethodInfo method)
        {
            return method.Name != "Save" && method.Name != "SaveAs" &&
                method.Name != "Dispose" && method.Name != "GetEnumerator" &&
                !method.Name.StartsWith("add_", StringComparison.Ordinal) &&
                !method.Name.StartsWith("remove_", StringComparison.Ordinal) &&
                !method.GetParameters().Any(parameter =>
                    typeof(Delegate).IsAssignableFrom(parameter.ParameterType) ||
                    typeof(Stream).IsAssignableFrom(parameter.ParameterType) ||
                    parameter.ParameterType.IsPointer);
        }

        /// <summary>
        /// Builds a key such as Name(System.Int32,System.String), which is used both for
        /// deduplication and for the ordinal sort in Inspect.
        /// </summary>
        private static string GetSignature(MethodInfo method)
        {
            string generic = method.IsGenericMethod ?
                "<" + string.Join(",", method.GetGenericArguments().Select(type => type.ToString())) + ">" : "";
            return method.Name + generic + "(" + string.Join(",", method.GetParameters()
                .Select(parameter => parameter.ParameterType.ToString())) + ")";
        }

        /// <summary>
        /// Returns null when the overload cannot take the arguments. argumentCount leaves out a
        /// setter's trailing value parameter, so the checks only see real arguments. Extra
        /// positional values need a params array, and every named key must match one of those
        /// parameter names.
        /// </summary>
        private static ExcelClosedXmlCall Bind(MethodInfo method, object decoded, object value, bool setter)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] positional = decoded as object[];
            var named = decoded as Dictionary<string, object>;
            int argumentCount = parameters.Length - (setter ? 1 : 0);
            bool hasParams = argumentCount > 0 &&
                Attribute.IsDefined(parameters[argumentCount - 1], typeof(ParamArrayAttribute));
            if (positional != null && positional.Length > argumentCount && !hasParams) return null;
            if (named != null && named.Keys.Any(key =>
                !parameters.Take(argumentCount).Any(parameter => parameter.Name == key))) return null;
            var result = new ExcelClosedXmlCall { Method = method, Arguments = new object[parameters.Length] };
            for (int i = 0; i < parameters.Length; i++)
            {
                object candidate = setter && i == parameters.Length - 1 ? value :
                    GetArgument(parameters[i], i, positional, named, hasParams && i == argumentCount - 1);
                object converted;
                int score;
                if (!BindParameter(parameters[i], candidate, out converted, out score)) return null;
                result.Arguments[i] = converted;
                result.Score += score;
            }
            return result;
        }

        /// <summary>
        /// An absent name yields Missing, so defaults can apply. For the params slot, a single
        /// trailing object[] is passed as the array itself; otherwise every positional value from
        /// index onward is collected. Example: for M(string s, params int[] xs), ["a", 1, 2] gives
        /// [1, 2], and ["a"] gives an empty array.
        /// </summary>
        private static object GetArgument(ParameterInfo parameter, int index, object[] positional,
            Dictionary<string, object> named, bool isParams)
        {
            if (named != null)
                return named.TryGetValue(parameter.Name, out object value) ?
                    value : ExcelClosedXmlValues.Missing;
            if (isParams && positional != null && positional.Length == index + 1 &&
                positional[index] is object[] array)
                return array;
            if (isParams && positional != null)
                return positional.Skip(index).ToArray();
            return positional != null && index < positional.Length ? positional[index] : ExcelClosedXmlValues.Missing;
        }

        /// <summary>
        /// A missing out parameter becomes the Out marker, and a missing optional parameter takes
        /// its default at a cost of 1. Any other missing parameter fails the overload. By-ref
        /// parameters convert to their element type, and the Out marker becomes a default
        /// value-type instance or null, for Invoke to fill.
        /// </summary>
        private static bool BindParameter(ParameterInfo parameter, object value, out object converted, out int score)
        {
            converted = null;
            score = 0;
            if (value == ExcelClosedXmlValues.Missing)
            {
                if (parameter.IsOut) value = ExcelClosedXmlValues.Out;
                else if (parameter.HasDefaultValue)
                {
                    converted = parameter.DefaultValue;
                    score = 1;
                    return true;
                }
                else return false;
            }
            Type type = parameter.ParameterType;
            if (type.IsByRef)
            {
                type = type.GetElementType();
                if (value == ExcelClosedXmlValues.Out)
                {
                    converted = type.IsValueType ? Activator.CreateInstance(type) : null;
                    return true;
                }
            }
            return ExcelClosedXmlValues.TryConvert(value, type, out converted, out score);
        }

        /// <summary>
        /// Unlike GetAccessors, this neither filters with IsAllowed nor closes generics. Sorting by
        /// signature keeps pages stable from one call to the next. Example: with 120 members,
        /// offset 100 and limit 50 return 20 entries, and has_more is false because 100 + 20 is not
        /// below 120.
        /// </summary>
        public Dictionary<string, object> Inspect(object target, string member, int offset, int limit)
        {
            MethodInfo[] methods = GetContracts(target)
                .SelectMany(type => type.GetMethods(BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.DeclaredOnly))
                .Where(method => member.Length == 0 || method.Name == member ||
                    method.Name == "get_" + member || method.Name == "set_" + member)
                .GroupBy(GetSignature).Select(group => group.First())
                .OrderBy(GetSignature, StringComparer.Ordinal).ToArray();
            object[] page = methods.Skip(offset).Take(limit).Select(method => (object)
                new Dictionary<string, object>
                {
                    { "name", method.Name },
                    { "signature", GetSignature(method) },
                    { "return_type", method.ReturnType.ToString() },
                    { "supported", IsAllowed(method) },
                    { "parameters", method.GetParameters()
                        .Select(GetParameterDescription).ToArray() }
                }).ToArray();
            return new Dictionary<string, object>
            {
                { "members", page }, { "total", methods.Length },
                { "offset", offset }, { "has_more", offset + page.Length < methods.Length }
            };
        }

        private static object GetParameterDescription(ParameterInfo parameter)
        {
            return new Dictionary<string, object>
            {
                { "name", parameter.Name }, { "type", parameter.ParameterType.ToString() },
                { "optional", parameter.IsOptional }, { "out", parameter.IsOut },
                { "by_ref", parameter.ParameterType.IsByRef },
                { "params_array", Attribute.IsDefined(parameter, typeof(ParamArrayAttribute)) }
            };
        }

        public static object GetConstant(string typeName, string member)
        {
            Type type = ExcelClosedXmlValues.GetTypeByName(typeName);
            if (type.IsEnum) return ExcelClosedXmlValues.ParseEnum(type, member);
            // Any type that is not an enum must be XLColor or XLTableTheme. The member must then
            // be a public static property or field of that same type, and the property is tried
            // first.
            if (type != typeof(XLColor) && type != typeof(XLTableTheme))
                throw new ExcelClosedXmlException("Only enums, XLColor and XLTableTheme expose constants.");
            PropertyInfo property = type.GetProperty(member, BindingFlags.Public | BindingFlags.Static);
            if (property != null && property.PropertyType == type) return property.GetValue(null);
            FieldInfo field = type.GetField(member, BindingFlags.Public | BindingFlags.Static);
            if (field != null && field.FieldType == type) return field.GetValue(null);
            throw new ExcelClosedXmlException("The requested ClosedXML constant is unavailable.");
        }
    }

    /// <summary>
    /// Arguments covers every parameter, including a setter's value. Score is the sum of the
    /// per-parameter scores, where lower is preferred, and Value is set only after the winning
    /// overload is invoked.
    /// </summary>
    internal sealed class ExcelClosedXmlCall
    {
        public MethodInfo Method { get; set; }
        public object[] Arguments { get; set; }
        public int Score { get; set; }
        public object Value { get; set; }
    }
}
