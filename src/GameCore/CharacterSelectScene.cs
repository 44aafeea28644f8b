/*
 * Shows the selectable characters and lets the player pick one before a run. Each element's click
 * changes selectedChaIndex and calls Refresh, which redraws every element, so the highlight
 * follows the selection. Continue starts a new game archive with the selected character's id and
 * exits. The next scene is the intro if it has not been played yet, otherwise the stage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    using GameCore.LevelEditors;
    using System.Linq;
    using UnityEngine.EventSystems;

    public partial class CharacterSelectScene : GameScene
    {
        /// <summary>
        /// Not cached: each access calls Res again, and selectedChaIndex is a position in this
        /// array.
        /// </summary>
        public static CharacterInfo[] characters
        {
            get
            {
                return Res.GetSelectableCharacters();
            }
        }
        /// <summary>
        /// Starts at the first character; only clicks on unlocked elements change it.
        /// </summary>
        int selectedChaIndex = 0;
        protected override void Awake()
        {
            base.Awake();
            sceneInfo.loadNextScene = () =>
            {
                // The intro plays once: the flag is set before loading it, so later runs go
                // straight to the stage.
                if (!Util.app.archive.introPlayed)
                {
                    Util.appArchive.introPlayed = true;
                    Util.LoadScene<IntroScene>();
                }
                else
                {
                    Util.LoadScene<StageScene>();
                }

            };
            Util.Bind(canvas.FindChild<Button>("Continue"), "继续", () =>
            {
                var cha = characters.Elem(selectedChaIndex);
                Util.game.InitArchive(cha.id);
                Exit();
            }, "ButtonClick");

            Util.PlayMusic("9");//两个脚色选择界面

            Refresh();
        }

        ComponentCache<RectTransform> m_uiChaGroup;
        ComponentCache<RectTransform> m_uiChaPrefab;

        RectTransform uiChaGroup => canvas.FindChildCached<RectTransform>("CharacterGroup", ref m_uiChaGroup);
        RectTransform uiChaPrefab => uiChaGroup.FindChildCached<RectTransform>("Character", ref m_uiChaPrefab);

        /// <summary>
        /// Lays out one element per selectable character from the group's template and redraws
        /// each one, so a click that changes the selection repaints every element.
        /// </summary>
        void Refresh()
        {
            UIUtility.RefreshElements(uiChaPrefab, characters.Length, uiChaGroup, OnToggleChaIndex);
        }

        void OnToggleChaIndex(RectTransform e, int i)
        {
            var cha = characters.Elem(i);
            var isLocked = !Util.appArchive.unlockedCharacterIds.Contains(cha.id);

            e.FindChild<Text>("Name").text = cha.displayName;
            e.FindChild<Image>("Icon").Do(x =>
            {
                x.sprite = cha.icon;
                Util.SetNativeSizeAndFit(x);
                Util.SetUIChildrenGrayscale(x, isLocked);
            });
            e.FindChild<Image>("Lock").SetActive(isLocked);
            // The selected element is drawn white and every other one gray.
            Util.SetChildrenCanvasRendererColor(e, selectedChaIndex == i ? Color.white : Color.gray);

            // Assigned with = rather than added, so each redraw replaces the element's handler
            // instead of stacking one per Refresh. isLocked is the value captured at this draw.
            e.GetOrAddComponent<UIPointerEventListener>().onPointerClick = a =>
            {
                if (isLocked)
                    return;
                selectedChaIndex = i;
                Refresh();
            };
        }
    }
}
