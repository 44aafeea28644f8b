/*
 * Reads the app version and config entries from Res.GameConfigs, keyed by the calling member's
 * name, and falls back to a default when no entry comes back; GameConfigInfo keeps the raw string
 * and parses it on each access.
 */
using System;
using System.Runtime.CompilerServices;

namespace GameCore
{
	public static class GameConfigs
	{
		public static string gameVersionCode => UnityEngine.Application.version;
		public static Version gameVersion => Util.TryParseVersion(gameVersionCode);

		/// <summary>
		/// id comes from CallerMemberName, so a property named X reads the entry with id X.
		/// </summary>
		static string GetStringByCaller(string defaultValue = default, [CallerMemberName] string id = default)
		{
			var res = Res.GameConfigs.Get(id, true);
			return res?.valueString ?? defaultValue;
		}
		static int GetIntByCaller(int defaultValue = default, [CallerMemberName] string id = default)
		{
			var res = Res.GameConfigs.Get(id, true);
			return res?.valueInt ?? defaultValue;
		}
	}

	public class GameConfigInfo : ObjInfo
	{
		public string value;

		public float valueFloat => CodeUtility.TryParseFloat(value);
		public int valueInt => CodeUtility.TryParseInt(value);
		public bool valueBool => CodeUtility.TryParseBool(value);
		public string valueString => value;
	}
}
