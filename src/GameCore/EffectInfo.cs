/*
 * Effect settings: display name, sound ids, lifetime and queue interval. Effects go on the Effect
 * sorting layer, and one sound id is picked at random from a '|'-separated list.
 */
using System;
using Newtonsoft.Json;

namespace GameCore
{
    public class EffectInfo : EntityInfo<Effect>
    {
        public string displayName;

        public string soundId;

        public float lifetime;

        /// <summary>
        /// 队列到后，执行的时间间隔。如果是0，表示没有队列管理
        /// </summary>
        public float queueDuration;

        protected override string GetSortingLayerName()
        {
            return GameSortingLayers.Effect;
        }

        public string GetRandomSoundId()
        {
            if (soundId == null)
                return null;

            // E.g. "hit1|hit2" yields one of the two; an empty entry, as in "hit1|", can be picked
            // and then gives null.
            var arr = soundId.Split('|');
            var id = arr.GetRandomElement();

            return id.IsNullOrEmpty() ? null : id;
        }
    }
}
