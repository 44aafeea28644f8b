using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class ResIdAttribute : Attribute
    {
        public string id;

        public ResIdAttribute(string id)
        {
            this.id = id;
        }
    }

    [ResId("UICharacterSelector")]
    public class UIArchiveCharacterSelector : UICharacterSelector
    {
        protected override void OnPrepareData()
        {
            // Without preset ids, all archived player characters with a non-empty id are used.
            characterIds = characterIds ?? Util.gameArchive.player.characters
                .Where(x => !x.characterId.IsNullOrEmpty())
                .Select(x => x.characterId).ToList();

            base.OnPrepareData();
        }
        protected override void OnRefreshElement(RectTransform e, int i)
        {
            base.OnRefreshElement(e, i);
            var chaId = characterIds.Elem(i);
            // Uses the first archive entry matching this id; the slider gets hp / maxHp as the
            // fill.
            var chaArchive = Util.gameArchive.player.characters.Find(x => x.characterId == chaId);

            e.FindChild<Slider>("HpBar").value = chaArchive.hp / chaArchive.maxHp;
            e.FindChild<Text>("HpBar/HP").text = $"{chaArchive.hp}/{chaArchive.maxHp}";
        }
    }
}
