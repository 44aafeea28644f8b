/*
 * Holds a curve value as text that may be a number, an NCalc expression, or up to four
 * comma-separated parts, parsed once into a Vector4 and cached. Expressions can use named
 * parameters taken from the owning clip's transform hierarchy, from durations, and from a random
 * value fixed per instance. Implicit conversions let strings and floats be assigned directly and
 * read back as a float or a Vector4. The curve field must be set before parameters that reach
 * owner, transform or curve duration are evaluated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using NCalc;

namespace GameCore
{
	[Serializable]
	public class TELVIRIXAnimatorCurveProperty
	{
		public string code;

		[NonSerialized, HideInInspector]
		public TELVIRIXAnimatorCurve curve;

		float? m_randomValue;
		Vector4? m_values;

		/// <summary>
		/// Names usable inside expressions; for "i*0.1" on a transform with sibling index 3 the
		/// part becomes 0.3.
		/// </summary>
		static Dictionary<string, System.Func<TELVIRIXAnimatorCurveProperty, float>> codeParameters = new Dictionary<string, Func<TELVIRIXAnimatorCurveProperty, float>>()
		{
			{ "i", (p) => { return p.transform.GetSiblingIndex(); } },
			{ "sbc", (p) => { return p.transform.parent?.childCount ?? 0; } },
			{ "pI", (p) => { return p.transform.parent?.GetSiblingIndex() ?? 0; } },
			{ "pSbc", (p) => { return p.transform.parent?.parent?.childCount ?? 0; } },
			{ "dur", (p) => { return p.owner.duration; } },
			{ "cDur", (p) => { return p.curve.duration; } },
			{ "rnd", (p) => { return p.randomValue; } },
		};

		internal float randomValue
		{
			get
			{
				// Drawn once in 0..1, so every evaluation of this instance sees the same value.
				return m_randomValue ?? (m_randomValue = UnityEngine.Random.value).Value;
			}
		}

		public Vector4 values
		{
			get
			{
				// Parsed on first read only; EditorClearCache forces a reparse after code changes.
				return (m_values ?? (m_values = TryParseMultiple(code))).Value;
			}
		}

		public void EditorClearCache()
		{
			m_values = null;
		}

		public TELVIRIXAnimationClip owner
		{
			get
			{
				return curve.owner;
			}
		}

		public Transform transform
		{
			get
			{
				return owner.transform;
			}
		}

		public float value
		{
			get
			{
				return values.x;
			}
		}

		int hashCode
		{
			get
			{
				return GetHashCode();
			}
		}

		Vector4 TryParseMultiple(string code)
		{
			var count = 4;
			var v = new Vector4();

			// "1,2" gives (1,2,2,2) and "5" gives (5,5,5,5): the last part given fills the
			// remaining components.
			var parts = code.Split(',');
			var lastValue = 0f;
			for (int i = 0; i < count; i++)
			{
				if (i < parts.Length)
				{
					var v2 = TryParseSingle(parts[i]);
					v[i] = v2;
					if (i == parts.Length - 1)
					{
						lastValue = v2;
					}
				}
				else
				{
					v[i] = lastValue;
				}
			}

			return v;
		}

		float TryParseSingle(string code)
		{
			var value = 0f;

			// Invariant culture means "0.5" parses the same on every system locale.
			if (!float.TryParse(code.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				// Any failure while building or evaluating the expression, including a parameter
				// lookup, leaves the part at 0.
				try
				{
					var e = new Expression(code);

					e.EvaluateParameter += delegate (string name, ParameterArgs args)
					{
						var func = codeParameters.TryGetValue(name);

						args.Result = func(this);
					};

					value = Convert.ToSingle(e.Evaluate());
				}
				catch
				{
				}
			}

			return value;
		}

		public static implicit operator TELVIRIXAnimatorCurveProperty(string v)
		{
			return new TELVIRIXAnimatorCurveProperty() { code = v };
		}

		public static implicit operator TELVIRIXAnimatorCurveProperty(float v)
		{
			// Written with a decimal point whatever the culture, so it is not split at a decimal comma.
			return new TELVIRIXAnimatorCurveProperty() { code = v.ToString(CultureInfo.InvariantCulture) };
		}

		public static implicit operator float(TELVIRIXAnimatorCurveProperty v)
		{
			// Only the first component is returned, so "1,2" converts to 1.
			return v.value;
		}

		public static implicit operator Vector4(TELVIRIXAnimatorCurveProperty v)
		{
			return v.values;
		}
	}
}
