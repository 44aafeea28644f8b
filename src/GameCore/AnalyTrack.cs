/*
 * Builds analytics events from game state and hands them to AnalyticsEvent.Track: each public
 * method supplies a display name and an optional attribute string, its own method name becomes the
 * event id, and the attribute string is parsed into key/value pairs.
 */
using System.Linq;
using System.Runtime.CompilerServices;

namespace GameCore
{
    public static class AnalyTrack
    {
        static int curLevelIndex => Game.main?.currentLevelIndex ?? -1;
        static LevelInfo curLevel => Game.main?.currentLevel;
        /// <summary>
        /// Yields "stage:" followed by an empty name when no game, level or stage is set.
        /// </summary>
        static string curStageAttr => string.Format("stage:{0}", curLevel?.stage?.displayName);

        public static void StartApp() => Track("启动程序");

        public static void ShowRewardedAds() => Track("显示激励广告", curStageAttr);

        public static void ShowRewardedAdsSuccess() => Track("显示激励广告成功", curStageAttr);
        public static void Win() => Track("胜利", curStageAttr);
        public static void Die() => Track("死亡", curStageAttr);

        public static void GainCard(CardInfo card) => Track("得到卡片", string.Format("card:{0}-{1}", card?.id, card?.displayName));

        /// <summary>
        /// CallerMemberName fills id with the calling method's name, so Win() produces the id
        /// "Win".
        /// </summary>
        static void Track(string displayName, string attrCode = null, [CallerMemberName] string id = null)
        {
            Create(id, displayName, attrCode).Track();
        }

        static AnalyticsEvent Create(string id, string displayName, string attrCode = null)
        {
            var evt = new AnalyticsEvent { id = id, displayName = displayName };

            if (attrCode != null)
            {
                var nodes = Command<Command>.ParseMultiple(attrCode);
                // Each parsed node's name becomes the key and its first child's string the value;
                // repeated names make ToDictionary throw.
                evt.attributes = nodes?.ToDictionary(x => x.name, x => x?.child0?.valueString);
            }

            return evt;
        }
    }
}
