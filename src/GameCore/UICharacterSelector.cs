/*
 * Lists characters by id in a UISelectorWindow. Each element's name and icon come from
 * Res.Characters, and its click is wired through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCore
{
    public class UICharacterSelector : UISelectorWindow
    {
        public virtual List<string> characterIds { get; set; }

        public override int GetElementCount()
        {
            return characterIds?.Count ?? 0;
        }

        protected override void Awake()
        {
            base.Awake();

            allowOpenSound = false;
            allowCloseSound = false;
            // While this is true, the grayscale branch in OnRefreshElement is skipped.
            allowConfirmOnSelected = true;
        }

        protected override void OnRefreshElement(RectTransform e, int i)
        {
            base.OnRefreshElement(e, i);
            var chaInfo = Res.Characters.Get(characterIds[i]);
            var selected = selectedIndices.Contains(i);

            e.FindChild<Text>("Name").text = chaInfo.displayName;
            var icon = e.FindChild<Image>("Icon").Do(x =>
            {
                x.sprite = chaInfo.icon;
                x.SetNativeSizeAndFit();
            });
            // Unselected entries turn grayscale and gray-tinted only when picking an entry does
            // not confirm it at once.
            if(!allowConfirmOnSelected)
            {
                icon.SetUIChildrenGrayscale(!selected);
                e.SetChildrenCanvasRendererColor(selected ? Color.white : Color.gray);
            }
            RefreshElementClickEvent(e, i);
        }
    }
}
