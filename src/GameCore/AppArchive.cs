/*
 * Keeps the app's saved progress as pretty-printed JSON in one file per id under the persistent
 * data path. LoadOrCreate reads and parses that file and falls back to a fresh archive when
 * reading throws or gives no text. It then fills defaults through TryInit and writes the result
 * straight back. GameArchive holds one run's state (seed, scene, level, cards, player), and
 * ResetGame swaps in a new initialized one while unlocked characters and play-time totals stay.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GameCore
{
	public class AppArchive
	{
		public static string firstCharacterId = "1";

		public float totalPlayedTime;
		public float bestGameCompletedTime;
		public bool introPlayed;
		public bool isAdsNotified;

		public GameArchive game = new GameArchive();
		public List<string> unlockedCharacterIds = new List<string>();

		public int frameRate = 60;

		/// <summary>
		/// Private, so code outside this class gets an instance only through LoadOrCreate.
		/// </summary>
		AppArchive()
		{

		}

		static string GetFilePath(string id)
		{
			// For id "slot1" this gives <persistentDataPath>/slot1.archive.
			return Application.persistentDataPath + "/" + id + ".archive";
		}

		public void Save(string id)
		{
			var text = JsonUtility.ToJson(this, true);

			var file = Asset.CreateForLocalFile(GetFilePath(id));
			file.WriteAllText(text);
		}

		public static AppArchive LoadOrCreate(string id)
		{
			AppArchive archive = null;

			var file = Asset.CreateForLocalFile(GetFilePath(id));
			try
			{
				var text = file.LoadText();
				// A null text leaves archive null, so a fresh one is made below.
				if (text != null)
				{
					archive = JsonUtility.FromJson<AppArchive>(text);
				}
			}
			catch (Exception ex)
			{
				// Read and parse errors are logged and swallowed, and the Save below then
				// overwrites the unreadable file with a fresh archive.
				Debug.LogException(ex);
			}

			if (archive == null)
			{
				archive = new AppArchive();
			}

			// Defaults are filled before saving so they are written to disk too.
			archive.TryInit();
			archive.Save(id);

			return archive;
		}

		public static void DeleteFile(string id)
		{
			var file = Asset.CreateForLocalFile(GetFilePath(id));
			file.DeleteFile();
		}

		void TryInit()
		{
			// Keeps the first character unlocked without adding a duplicate on every load.
			unlockedCharacterIds.AddIfNotContains(firstCharacterId);

			game.TryInit();
		}

		public void ResetGame()
		{
			game = new GameArchive();
			game.TryInit();
		}
	}

	[Serializable]
	public class GameArchive
	{
		public static string firstSceneId = "CharacterSelectScene";

		public int seed;
		public string sceneId;
		public int levelIndex;

		public float gameCompletedTime;

		public void RandomizeSeed()
		{
			seed = new System.Random().Next(0, 1000000);
		}

		public void TryInit()
		{

			// Only empty values are filled, so a loaded scene and seed are kept.
			if (sceneId.IsNullOrEmpty())
			{
				sceneId = firstSceneId;
			}
			// A seed of 0 counts as unset; Next(0, 1000000) gives 0 to 999999, so a roll of 0 is
			// rerolled on the next TryInit.
			if (seed == 0)
			{
				RandomizeSeed();
			}
		}

		public List<string> gainedCardIds = new List<string>();
		public PlayerArchive player = new PlayerArchive();
	}

	[Serializable]
	public class PlayerArchive
	{
		public int deathCount;
		public int money;

		public List<CharacterArchive> characters;

		public CharacterArchive firstCharacter
		{
			get
			{
				return characters.Elem(0);
			}
		}
	}

	[Serializable]
	public class CharacterArchive
	{
		public string characterId;
		public float hp;
		public float maxHp;
		public List<string> deckCardIds = new List<string>();

		public string lastKilledByCharacterId;
		public string lastKilledByCardId;
	}
}
