/*
 * Wraps a single value and routes every assignment through ChangeValue: an optional preChange
 * transforms the new value, equal values are ignored, an optional changeCondition can veto it
 * unless forced, and a real change records lastValue, clears UI flags and fires onChanged.
 */
using System;
using System.Collections.Generic;

namespace GameCore
{
    public class TELVIRIXValue<T> : IUIValue
    {
        public Dictionary<object, bool> uiUpToDateDict { get; set; }
        public Func<T, T> preChange;

        public readonly TELVIRIXEvent onChanged = new TELVIRIXEvent();

        /// <summary>
        /// Stores the initial value directly, so preChange and changeCondition are not applied and
        /// onChanged does not fire.
        /// </summary>
        public TELVIRIXValue(T value = default(T))
        {
            m_value = value;
        }

        public T lastValue { get; private set; }

        public T value
        {
            get
            {
                return m_value;
            }
            set
            {
                ChangeValue(value);
            }
        }

        /// <summary>
        /// Writing this field directly bypasses ChangeValue and its events.
        /// </summary>
        public T m_value;

        public Func<T, bool> changeCondition;

        public void ForceChangeValue(T v)
        {
            ChangeValue(v, true);
        }

        private void ChangeValue(T v, bool isForce = false)
        {
            if (preChange != null)
                v = preChange(v);

            // Comparison happens after preChange, so if preChange clamps 150 to 100 while the
            // value is already 100, nothing changes even when forced.
            if (!EqualityComparer<T>.Default.Equals(m_value, v))
            {
                if (!isForce && changeCondition != null && !changeCondition(v))
                    return;

                lastValue = m_value;
                m_value = v;
                this.ClearUIUpToDate();
                onChanged?.Invoke();
            }
        }

        public override bool Equals(object obj)
        {
            return value != null ? value.Equals(obj) : false;
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public override string ToString()
        {
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// A null wrapper converts to default(T); the string conversion below calls ToString on the
        /// wrapper and so needs it non-null.
        /// </summary>
        public static implicit operator T(TELVIRIXValue<T> other) { return other == null ? default : other.value; }
        public static implicit operator string(TELVIRIXValue<T> other)
        {
            return other.ToString();
        }
    }
}
