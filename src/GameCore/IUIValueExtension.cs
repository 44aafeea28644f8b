/*
 * Keeps a per-object table of UI up-to-date flags keyed by any id, so each UI consumer can tell
 * whether it has already shown the current state; the table is created lazily and cleared by the
 * value types when they change.
 */
using System.Collections.Generic;

namespace GameCore
{
    public static class IUIValueExtension
    {
        public static void ClearUIUpToDate(this IUIValue v)
        {
            var d = v.uiUpToDateDict;
            if (d == null || d.Count == 0)
                return;

            d.Clear();
        }

        /// <summary>
        /// Returns true once per id until the flags are cleared: the first call for "label" marks
        /// it and returns true, a second returns false, and forceUpdate always returns true.
        /// </summary>
        public static bool CheckToUpdateUI(this IUIValue v, object id, bool forceUpdate = false)
        {
            if (!forceUpdate && v.GetUIUpToDate(id))
                return false;

            v.SetUIUpToDate(id);

            return true;
        }

        public static bool GetUIUpToDate(this IUIValue v, object id)
        {
            v.TryInitUIUpToDateDict();

            return v.uiUpToDateDict.TryGetValue(id);
        }

        public static void SetUIUpToDate(this IUIValue v, object id)
        {
            v.SetUIUpToDate(id, true);
        }

        public static void SetUIUpToDate(this IUIValue v, object id, bool value)
        {
            v.TryInitUIUpToDateDict();

            v.uiUpToDateDict[id] = value;
        }

        static void TryInitUIUpToDateDict(this IUIValue v)
        {
            if(v.uiUpToDateDict == null)
                v.uiUpToDateDict = new Dictionary<object, bool>();
        }
    }
}
