using System;
namespace GameCore {
	public class GameSeed {
		public GameSeed(int seed) {
			currentSeed = seed;
			rootSeed = seed;
		}

		[Property]
		public int currentSeed { get; private set; }
		[Property]
		public int rootSeed { get; private set; }
		[Property]
		public int snapshotSeed { get; private set; }

		public GameSeed Snapshot() {
			var snapshot = (GameSeed)MemberwiseClone();
			// Records where this copy branched from; the copy shares every other field, including
			// branchCount.
			snapshot.snapshotSeed = currentSeed;//set self snapshot seed
			return snapshot;
		}

		int branchCount;
		public GameSeed SnapshotBranch() {
			var snapshot = Snapshot();
			//seed branching, fork one new seed only left current random seed unchange
			++branchCount;
			snapshot.currentSeed = Next(snapshot.currentSeed + branchCount);
			return snapshot;
		}

		//random next game seed, auto maintain seed id
		public GameSeed MoveNext() {
			currentSeed = Next(currentSeed);
			return this;
		}
		/// <summary>
		/// Deterministic: the same input always gives the same next seed.
		/// </summary>
		static int Next(int seed) => new Random(seed).Next();

		public override string ToString() => currentSeed.ToString();

		/// <summary>
		/// A null seed yields a time-based, non-reproducible value.
		/// </summary>
		public static implicit operator int(GameSeed v) => v?.currentSeed ?? new Random().Next();
		//do not give any consistent seed
		public static implicit operator Random(GameSeed v) => new Random((int)v);
	}
}
