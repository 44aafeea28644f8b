/*
 * Evaluates simple comparisons such as "hp>=10". Create splits the text with a regex into left
 * operand, operator and right operand and keeps a resolver for names. Each read of result looks
 * the operator up in a table and evaluates again, so answers follow the resolver's current values.
 * Operands that parse as floats are used as numbers; other operands go to the resolver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace GameCore
{
    /// <summary>
    // 比较表达式格式：xxx == xxx | xxx != xxx | xxx >= xxx | xxx <= xxx
    /// </summary>
    public class ConditionExpression
    {
        public string lhs;
        public string rhs;
        public string op;
        public Func<string, object> getValue;

        /// <summary>
        /// Equality uses object.Equals on the resolved values, so a resolver returning the int 3
        /// does not equal the operand "3", which parses to the float 3.
        /// </summary>
        static Dictionary<string, Func<ConditionExpression, string, string, bool>> opMethods = new Dictionary<string, Func<ConditionExpression, string, string, bool>>()
        {
            {"==", (e, l, r) => Equals(e.GetValue(l), e.GetValue(r))},
            {"!=", (e, l, r) => !Equals(e.GetValue(l), e.GetValue(r))},
            {">=", (e, l, r) => e.GetFloat(l) >= e.GetFloat(r)},
            {"<=", (e, l, r) => e.GetFloat(l) <= e.GetFloat(r)},
            {">", (e, l, r) => e.GetFloat(l) > e.GetFloat(r)},
            {"<", (e, l, r) => e.GetFloat(l) < e.GetFloat(r)},
        };

        /// <summary>
        /// 比较表达式格式：xxx == xxx | xxx != xxx | xxx >= xxx | xxx <= xxx
        /// </summary>
        static Regex regex = new Regex(@"(\w*)(" + opMethods.Select(x => x.Key).ToArray().JoinStrings("|") + @")(\w*)", RegexOptions.Compiled);

        public bool result
        {
            get
            {
                return GetResult();
            }
        }

        private bool GetResult()
        {
            // An operator missing from the table gives no method, and the comparison with true
            // turns that into false.
            return opMethods.TryGetValue(this.op)?.Invoke(this, lhs, rhs) == true;
        }

        private object GetValue(string str)
        {
            // A string that parses as a number never reaches the resolver.
            if (float.TryParse(str, out var value))
                return value;
            else if (getValue != null)
                return getValue.Invoke(str);
            return null;
        }

        private float GetFloat(string str)
        {
            // A name that is not a number is resolved through getValue, as for equality.
            var value = GetValue(str);
            // Values that are not IConvertible, such as null, count as 0.
            return value is IConvertible c ? CodeUtility.TryParseFloat(c.ToString(CultureInfo.InvariantCulture)) : 0;
        }


        public static ConditionExpression Create(string code, Func<string, object> getValue)
        {
            var e = new ConditionExpression();
            // When the text does not match, all three groups are empty, so result is false.
            var m = regex.Match(code);
            e.lhs = m.Groups[1].ToString();
            e.op = m.Groups[2].ToString();
            e.rhs = m.Groups[3].ToString();
            e.getValue = getValue;

            return e;
        }
        /// <summary>
        /// A null expression converts to false.
        /// </summary>
        public static implicit operator bool(ConditionExpression v) => v != null && v.result;

    }
}
