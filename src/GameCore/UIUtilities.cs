using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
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
    /// <summary>
    /// Marks a copy of a template made by UIUtility; the window that binds it (UIWindow.Refresh)
    /// runs its onRefreshValue on each refresh.
    /// </summary>
    public class UIRecycledElement : MonoBehaviour
    {
        public Component template;
        public bool isNew;
        public bool isBound;
        public Action onRefreshValue;
    }

    public static class UIUtility
    {
        /// <summary>
        /// Shows count copies of template under parent, made on first need and kept for reuse:
        /// the template and the copies beyond count are hidden.
        /// </summary>
        public static void RefreshElements<T>(this T template, int count, RectTransform parent, Action<T, int> onElement) where T : Component
        {
            for (int i = 0; i < count; i++)
            {
                var e = template.GetOrCloneElement(parent, i);
                onElement(e, i);
                e.GetComponent<UIRecycledElement>().isNew = false;
            }
            GetElements(template, parent).Skip(count).Foreach(x => x.SetActive(false));
        }

        /// <summary>
        /// Runs action only while the element is being set up for the first time, i.e. inside the
        /// RefreshElements call that created it.
        /// </summary>
        public static void OnCreateRecycled(GameObject go, Action action)
        {
            if (go.GetComponent<UIRecycledElement>()?.isNew == true) action();
        }

        static readonly ConditionalWeakTable<UnityEventBase, UnityAction<bool>> eventListeners = new ConditionalWeakTable<UnityEventBase, UnityAction<bool>>();

        /// <summary>
        /// Adds action to evt in place of the one set before, under whatever id: a recycled element
        /// that changes role keeps only its new listener.
        /// </summary>
        public static void SetListener(UnityEvent<bool> evt, string id, UnityAction<bool> action)
        {
            if (eventListeners.TryGetValue(evt, out var old)) evt.RemoveListener(old);
            eventListeners.AddOrUpdate(evt, action);
            evt.AddListener(action);
        }

        /// <summary>
        /// The index-th copy of template under parent, shown and marked bound; made when missing.
        /// The template itself stays hidden.
        /// </summary>
        public static T GetOrCloneElement<T>(this T template, RectTransform parent, int index) where T : Component
        {
            template.SetActive(false);
            var info = GetElements(template, parent).ElementAtOrDefault(index);
            if (info == null)
            {
                info = template.CloneGameObjectAsChild(parent).gameObject.AddComponent<UIRecycledElement>();
                info.template = template;
                info.isNew = true;
            }
            info.isBound = true;
            info.SetActive(true);
            // The index-th element stands index-th among its siblings, the hidden template after them.
            info.transform.SetSiblingIndex(index);
            return info.GetComponent<T>();
        }

        static IEnumerable<UIRecycledElement> GetElements(Component template, RectTransform parent)
        {
            return parent.GetChildren().Select(x => x.GetComponent<UIRecycledElement>()).Where(x => x && x.template == template);
        }
    }
}
