/*
 * Wraps rows of a CSV table as typed info objects. Each ObjInfo holds an id and its row, and the
 * monster, tester and cardset subclasses read numbered columns such as cardId0 and cardId1 through
 * a shared helper. Clone makes a shallow copy that still points at the same row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace GameCore
{
    //------------------------------------------------------------------------------------------------- ObjInfo
    public class ObjInfo
    {
        public string id;
        public CSVTableElement csvElement;

        /// <summary>
        /// Reads the columns prefix0 through prefix(count-1) lazily and in order. With ignoreEmpty
        /// set it skips blank cells, and any cell starting with // counts as a commented-out entry
        /// and is skipped. The result can therefore be shorter than count.
        /// </summary>
        public IEnumerable<string> GetCsvListString(string prefix, int count, bool ignoreEmpty = true)
        {
            for (int i = 0; i < count; i++)
            {
                var value = csvElement.TryGetString($"{prefix}{i}");
                if (ignoreEmpty && value.IsNullOrEmpty()) continue;
                if (value.StartsWith("//")) continue;
                yield return value;
            }
        }

        public virtual T Clone<T>() where T : ObjInfo
        {
            return this.MemberwiseClone() as T;
        }

        public string ToDebugString()
        {
            return csvElement.GetHeaderValuePairs().Select(x => $"{x.Key}={x.Value};").JoinStrings("\n");
        }
    }

    public class MonsterInfo : ObjInfo
    {
        public string displayName;
        public int damage;
        public int hp;
        public int level;

        public IEnumerable<string> GetCardIds()
        {
            return GetCsvListString("cardId", 16);
        }
    }

    public class TesterInfo : ObjInfo
    {
        public string characterId;
        public string GetCardSetId(int index) => csvElement.GetString($"cardsetId{index}");
    }

    public class CardsetInfo : ObjInfo
    {
        public string displayName;
        public string section;
        public string characterId;

        /// <summary>
        /// Both ends are inclusive, so 2 to 4 yields cardId2, cardId3 and cardId4, with no skipping
        /// of blank or commented cells.
        /// </summary>
        public IEnumerable<string> TakeCardIdsByIndex(int startIndex, int endIndex)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                yield return GetCardId(i);
            }
        }

        public string GetCardId(int index)
        {
            return csvElement.GetString($"cardId{index}");
        }

        public IEnumerable<string> GetCardIds()
        {
            return GetCsvListString("cardId", 10);
        }
    }
}
