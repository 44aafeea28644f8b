using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace GameCore
{
	public class LevelInfo
	{
		public string initCode;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _section;
		public string section
		{
			get => _section;
			set => _section = value;
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _part;
		public string part
		{
			get => _part;
			set => _part = value;
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private StageInfo[] _stages;
		public StageInfo[] stages
		{
			get => _stages;
			set => _stages = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private StageInfo _stage;
		public StageInfo stage
		{
			get => _stage;
			set => _stage = value;
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IList<LevelInfo> _parentList;
		public IList<LevelInfo> parentList
		{
			get => _parentList;
			set => _parentList = value;
		}
		/// <summary>
		/// Recomputed by a linear search on every read. It returns -1 when no parent list is set or
		/// this level is not in it.
		/// </summary>
		public int index => parentList?.IndexOf(this) ?? -1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private GameSeed _seed;
		public GameSeed seed { get => _seed; private set => _seed = value; }

		public string musicId;
		public string mapId;

		public void Init(IList<LevelInfo> parentList, GameSeed seed)
		{
			this.parentList = parentList;
			this.seed = seed;

			// Every stage is initialised, chosen or not, and each gets its own branch of the seed.
			stages.Foreach(x => x.Init(this, seed.SnapshotBranch()));
			// The pick happens after the stages take their branches and draws the seed's next
			// value.
			stage = stages.GetRandomElement(seed.MoveNext());
		}

		public string testerCode;
		public int testerGenre;
	}
}
