/*
 * Builds a localization key from a category, an optional method name and an optional local id,
 * joined by slashes. It looks the key up in the database for the current language and returns the
 * original string when no entry exists.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace GameCore
{
    public static class LocalizationExtension
    {
        public static string Localize<T>(this string str, T categoryObj, string localId) => str.Localize(categoryObj?.GetType().Name, null, localId);
        public static string Localize(this string str, Action categoryMethod, string localId) => str.Localize(categoryMethod?.Method.DeclaringType.Name, categoryMethod?.Method.Name, localId);
        public static string Localize(this string str, int? localId = null, [CallerMemberName] string callerName = "", [CallerFilePath] string callerFilePath = "")
        {
            // The caller's file name and member name fill the key, so "Hi".Localize(2) called
            // inside method Bar in Foo.cs looks up Foo/Bar/2.
            var fileName = Path.GetFileNameWithoutExtension(callerFilePath);
            return str.Localize(fileName, callerName, localId?.ToString());
        }

        private static string Localize(this string str, string className, string methodName, string localId = null)
        {
            var _localId = localId == null ? null : $"/{localId}";
            var _methodName = methodName == null ? null : $"/{methodName}";
            return str.Localize($"{className}{_methodName}{_localId}");
        }

        public static string Localize(this string str, string fullId)
        {
            var csv = Res.GetDatabase($"Localization/{Util.app.language}", false);

            var result = csv.TryGetValue(fullId)?.TryGetString("value");
            return result ?? str;
        }
    }
}
