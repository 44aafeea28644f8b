using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// A spawn location tagged with a type string; each instance adds itself to the shared static
    /// list after the base Awake runs.
    /// </summary>
    public class SpawnPoint : Entity
    {
        /// <summary>
        /// 类型(敌人,宝箱,各种小东西)
        /// </summary>
        public string type;
        public static readonly List<SpawnPoint> all = new List<SpawnPoint>();

        protected override void Awake()
        {
            base.Awake();
            this.AddToAllList(all);
        }
    }
}
