using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GameCore {
	/// <summary>
	/// Parsing with fallbacks, and calling methods by name for the card scripts and the tester
	/// console.
	/// </summary>
	public static class CodeUtility {
		public static int TryParseInt(string s, int defaultValue = 0) {
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
		}

		public static float TryParseFloat(string s, float defaultValue = 0) {
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
		}

		/// <summary>
		/// "true" in any case gives true; anything else, null included, gives false.
		/// </summary>
		public static bool TryParseBool(string s) {
			return bool.TryParse(s, out var v) && v;
		}

		/// <summary>
		/// The first public method (property getters such as "get_hp" included) with that exact name
		/// that can take argCount arguments, or null.
		/// </summary>
		public static MethodInfo GetMethod(Type type, string name, int argCount) {
			return FindMethods(type, name, argCount, false).FirstOrDefault();
		}

		/// <summary>
		/// Calls the public method named methodName that takes argCount arguments; ignoreCase also
		/// accepts the name in another case, an exact-case method winning. Argument i is loaded by
		/// argLoader(i, parameterType) and converted (float to int, text to enum, T to T?, the tail
		/// into a params array); missing optional parameters take their defaults. Among overloads
		/// of the same arity the first in declaration order whose loaded arguments all convert is
		/// called, and each argument is loaded once per parameter type. Throws
		/// MissingMethodException when no method fits.
		/// </summary>
		public static object InvokeMethod(Type type, object target, string methodName, int argCount, Func<int, Type, object> argLoader, bool ignoreCase) {
			var loaded = new Dictionary<(int, Type), object>();
			foreach (var method in FindMethods(type, methodName, argCount, ignoreCase)) {
				var ps = method.GetParameters();
				var args = new object[ps.Length];
				var fits = true;
				for (int i = 0; fits && i < ps.Length; i++) {
					var p = ps[i];
					if (IsParams(p)) {
						var elemType = p.ParameterType.GetElementType();
						var array = Array.CreateInstance(elemType, Math.Max(0, argCount - i));
						for (int j = 0; fits && j < array.Length; j++) {
							fits = TryConvert(Load(loaded, argLoader, i + j, elemType), elemType, out var v);
							array.SetValue(v, j);
						}
						args[i] = array;
					} else if (i < argCount) {
						fits = TryConvert(Load(loaded, argLoader, i, p.ParameterType), p.ParameterType, out args[i]);
					} else {
						args[i] = p.DefaultValue;
					}
				}
				if (fits) return method.Invoke(method.IsStatic ? null : target, args);
			}
			throw new MissingMethodException(type?.FullName, $"{methodName} ({argCount} arguments)");
		}

		/// <summary>
		/// Calls the method named by cmd on target, with cmd's children as the arguments, each read
		/// as its parameter's type.
		/// </summary>
		public static object InvokeMethod(Type type, object target, Command cmd) {
			return InvokeMethod(type, target, cmd.name, cmd.childCount, (i, t) => cmd.children.Elem(i)?.GetValueByType(t), true);
		}

		static IEnumerable<MethodInfo> FindMethods(Type type, string name, int argCount, bool ignoreCase) {
			if (type == null || name == null) return Enumerable.Empty<MethodInfo>();
			return type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.Where(m => string.Equals(m.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) && Accepts(m.GetParameters(), argCount))
				.OrderBy(m => m.Name == name ? 0 : 1)
				.ThenBy(m => m.MetadataToken);
		}

		static bool Accepts(ParameterInfo[] ps, int argCount) {
			if (ps.Length > 0 && IsParams(ps[ps.Length - 1]) && argCount >= ps.Length - 1) return true;
			// Every parameter beyond the given arguments must be optional.
			return argCount <= ps.Length && ps.Skip(argCount).All(p => p.IsOptional);
		}

		static bool IsParams(ParameterInfo p) => p.IsDefined(typeof(ParamArrayAttribute), false);

		static object Load(Dictionary<(int, Type), object> loaded, Func<int, Type, object> argLoader, int i, Type t) {
			if (!loaded.TryGetValue((i, t), out var v)) loaded[(i, t)] = v = argLoader(i, t);
			return v;
		}

		static bool TryConvert(object value, Type type, out object result) {
			var target = Nullable.GetUnderlyingType(type) ?? type;
			result = value;
			if (value == null) {
				// null stands for the default of a value type.
				if (target.IsValueType && target == type) result = Activator.CreateInstance(type);
				return true;
			}
			if (target.IsInstanceOfType(value)) return true;
			try {
				if (target.IsEnum) {
					result = Enum.Parse(target, value.ToString(), true);
				} else if (target.IsPrimitive && value is IConvertible) {
					// float to int truncates toward zero, e.g. 2.7 gives 2.
					result = value is float f && target == typeof(int) ? (int)f : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				} else if (target == typeof(string) && (value.GetType().IsPrimitive || value is Enum)) {
					// Only plain values read as text; any other object must match its own
					// overload.
					result = value.ToString();
				} else {
					return false;
				}
				return true;
			} catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) {
				return false;
			}
		}
	}
}
