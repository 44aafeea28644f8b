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
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private LevelInfo m_level;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private GameSeed m_seed;
		private string[] m_mobIds;
		private string[] m_rewardCardIds;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private GameSeed m_shopSeed;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private GameSeed m_rewardSeed;
		public int rewardMoney = 20;

		public int sectionFirstLevelIndex
		{
			get
			{
				// Index of the first level in the parent list that shares this level's section; -1
				// when level or its list is null.
				var num = level?.parentList?.FindIndex((LevelInfo x) => x.section == level.section);
				if (num.HasValue)
				{
					return num.GetValueOrDefault();
				}
				return -1;
			}
		}

		public int levelIndex
		{
			get
			{
				var num = level?.index;
				if (num.HasValue)
				{
					return num.GetValueOrDefault();
				}
				return -1;
			}
		}

		public LevelInfo level
		{
			get
			{
				return m_level;
			}
			private set
			{
				m_level = value;
			}
		}

		public GameSeed seed
		{
			get
			{
				return m_seed;
			}
			private set
			{
				m_seed = value;
			}
		}

		/// <summary>
		/// Built once on first read and cached, so later changes to seed or to the "mobId" data do
		/// not reshuffle an existing list.
		/// </summary>
		public string[] mobIds => m_mobIds ??= GetCsvListString("mobId", 6, true).Randomize(seed).ToArray();

		/// <summary>
		/// Cached on first read like mobIds, so it must not be read before Init has set level and
		/// seed.
		/// </summary>
		public string[] rewardCardIds => m_rewardCardIds ??= GetCardIds().Randomize(seed).ToArray();

		public GameSeed shopSeed
		{
			get
			{
				return m_shopSeed;
			}
			private set
			{
				m_shopSeed = value;
			}
		}

		public GameSeed rewardSeed
		{
			get
			{
				return m_rewardSeed;
			}
			private set
			{
				m_rewardSeed = value;
			}
		}

		public System.Collections.Generic.IEnumerable<string> GetCardIds()
		{
			return Res.Cardsets.GetAll().Where(IsCardsetAvailable)
				.SelectMany((CardsetInfo x) => x.TakeCardIdsByIndex(sectionFirstLevelIndex, levelIndex))
				.Where((string x) => !StringExtension.IsNullOrEmpty(x));
		}

		private bool IsCardsetAvailable(CardsetInfo cardset)
		{
			// A card set counts only if the player owns a character with its characterId, or if it
			// is the "Shared" set.
			return Util.gameArchive.player.characters.Where((CharacterArchive x) => !StringExtension.IsNullOrEmpty(x.characterId)).FirstOrDefault((CharacterArchive x) => x.characterId == cardset.characterId) != null || cardset.characterId == "Shared";
		}

		public void Init(LevelInfo level, GameSeed seed)
		{
			this.level = level;
			this.seed = seed;
			// Shop and reward seeds branch from the stage seed in this order, so swapping these
			// two lines changes which seed each one gets.
			shopSeed = this.seed.SnapshotBranch();
			rewardSeed = this.seed.SnapshotBranch();
		}
	}
}
