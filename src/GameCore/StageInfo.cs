/*
 * Holds stage data and, after Init supplies a level and seed, builds seed-shuffled lists of mobs
 * and reward cards that are cached on first read. Reward cards come from cardsets whose character
 * appears in the player's archive, or whose character is "Shared". Each cardset is sliced by the
 * section's first level index and the current level index. Init must run before mobIds or
 * rewardCardIds are read, because both use seed and the level indices.
 */
using System.Linq;

namespace GameCore
{
	public class StageInfo : ObjInfo
	{
		public string displayName;
		public string stage;
		public string initCode;
		public string section;
		public string part;
		public string musicId;
		public string mapId;
		public int testerGenre;
		private string[] m_mobIds;
		private string[] m_rewardCardIds;
		public int rewardMoney = 20;

		public int sectionFirstLevelIndex
		{
			get
			{
				// Gives the parent-list index of the first level in the same section, or -1 when
				// level or its parent list is null.
				var firstIndex = level?.parentList?.FindIndex((LevelInfo x) => x.section == level.section);
				if (firstIndex.HasValue)
				{
					return firstIndex.GetValueOrDefault();
				}
				return -1;
			}
		}

		public int levelIndex
		{
			get
			{
				var index = level?.index;
				if (index.HasValue)
				{
					return index.GetValueOrDefault();
				}
				return -1;
			}
		}

		public LevelInfo level { get; private set; }

		public GameSeed seed { get; private set; }

		/// <summary>
		/// The result is cached, so later reads return the same order even if seed changes.
		/// </summary>
		public string[] mobIds => m_mobIds ??= GetCsvListString("mobId", 6, true).Randomize(seed).ToArray();

		public string[] rewardCardIds => m_rewardCardIds ??= GetCardIds().Randomize(seed).ToArray();

		public GameSeed shopSeed { get; private set; }

		public GameSeed rewardSeed { get; private set; }

		public System.Collections.Generic.IEnumerable<string> GetCardIds()
		{
			return Res.Cardsets.GetAll().Where(IsCardsetAvailable)
				.SelectMany((CardsetInfo x) => x.TakeCardIdsByIndex(sectionFirstLevelIndex, levelIndex))
				.Where((string x) => !StringExtension.IsNullOrEmpty(x));
		}

		private bool IsCardsetAvailable(CardsetInfo cardset)
		{
			// Archived characters with empty ids are skipped before matching.
			return Util.gameArchive.player.characters.Where((CharacterArchive x) => !StringExtension.IsNullOrEmpty(x.characterId)).FirstOrDefault((CharacterArchive x) => x.characterId == cardset.characterId) != null || cardset.characterId == "Shared";
		}

		public void Init(LevelInfo level, GameSeed seed)
		{
			this.level = level;
			this.seed = seed;
			// Both branches are taken from the seed assigned just above.
			shopSeed = this.seed.SnapshotBranch();
			rewardSeed = this.seed.SnapshotBranch();
		}
	}
}
