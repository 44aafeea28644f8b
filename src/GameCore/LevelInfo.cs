/*
 * Holds one level's data; Init links the level to its parent list and seed, initialises every
 * stage with its own snapshot branch of the seed, then picks the active stage using the advanced
 * seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
	public class LevelInfo
	{
		public string initCode;
		public string section { get; set; }
		public string part { get; set; }
		public StageInfo[] stages { get; set; }

		public StageInfo stage { get; set; }
		public IList<LevelInfo> parentList { get; set; }
		/// <summary>
		/// Linear search; -1 until Init sets parentList.
		/// </summary>
		public int index => parentList?.IndexOf(this) ?? -1;

		public GameSeed seed { get; private set; }

		public string musicId;
		public string mapId;

		public void Init(IList<LevelInfo> parentList, GameSeed seed)
		{
			this.parentList = parentList;
			this.seed = seed;

			stages.Foreach(x => x.Init(this, seed.SnapshotBranch()));
			stage = stages.GetRandomElement(seed.MoveNext());
		}

		public string testerCode;
		public int testerGenre;
	}
}
