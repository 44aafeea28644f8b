/*
 * Builds a paged development log window from the "devlog" text asset. The JSON entries are grouped
 * into one page per version, each page is split into category sections under bold header rows, and
 * one page is shown at a time in a scroll view. Refresh does all the work: on its first call it
 * builds the pages, then it adds the current page's rows and navigation buttons and the close
 * button, and finally sizes the background and title around the content. The page buttons change
 * curPageIndex and call Refresh again, which redraws from that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace GameCore
{
    public class DevlogInfo : ObjInfo
    {
        public string description;
        public string category;
        public string versionCode;
        public float progress;
        public bool hidden;
        public int voting;
        public int difficulty;
        public int prior;
        /// <summary>
        /// Set only on the header rows that Refresh creates for each category.
        /// </summary>
        public bool isHeader;//用于构建版本历史

        public Version version
        {
            // Parsed from versionCode on every read.
            get { return Util.TryParseVersion(versionCode); }
        }

        /// <summary>
        /// The text of this entry's row in the log window.
        /// </summary>
        public override string ToString() => description;
    }

    public class UIDevlog : UIWindow
    {
        /// <summary>
        /// -2 means the pages are not built yet; -1 means no page is shown.
        /// </summary>
        int curPageIndex = -2;
        List<List<DevlogInfo>> pages;

        public override void Refresh()
        {
            base.Refresh();

            var view = transform.FindChild("RecordContent/Viewport").GetComponent<ScrollRect>();

            // Entries are grouped by version with its revision removed, ordered oldest first, and
            // cut to versions below the game version. Each group is then split by category with a
            // bold header entry in front of each category. For example, one version's entries in
            // categories A and B become [header A, A's entries, header B, B's entries].
            if (curPageIndex == -2)
            {
                //生成pages
                var records = GetGameResource<TextAsset>("devlog").text.DeserializeJsonStringTo<List<DevlogInfo>>().Where(x => !x.hidden && !x.description.IsNullOrEmpty());

                //去掉编译号
                //alpha版本都按最低的算，例如0.1.0-alpha0，0.1.0-alpha1，0.1.0都算0.1.0
                //bata以上版本保持原样
                //匹配版本历史
                //相同版本的历史插入到一起
                //版本内划分小标题
                pages = records.GroupBy(x => Util.RemoveRevision(x.version))
                    .OrderBy(x => x.Key)
                    .ToList()
                    .FindAll(x => x.Key < GameConfigs.gameVersion)
                    .Select(v => v.GroupBy(x => x.category)
                                    .SelectMany(x => new[] { new DevlogInfo() { description = Util.AddRichTagBold(x.Key), isHeader = true }}.Concat(x))
                                    .ToList())
                    .ToList();
                // Any page holding an entry whose own version equals the game version is dropped.
                pages.RemoveAll(x => x.Any(l => l.version == GameConfigs.gameVersion));

                // Returning here leaves curPageIndex at -2, so the next Refresh tries the load
                // again; on this path the close button and layout steps are never reached.
                if (pages.Count == 0)
                {
                    AddWindowScrollText("<size=24>开发进度<size=18><color=#999999>(暂且可以删除此文件以跳过开发记录)</color>\n\n</size></size><size=16>（尚未加载开发记录）</size>");
                    return;
                }
                else
                {
                    //倒序浏览
                    pages.Reverse();

                    // After the reverse the newest version is first; this finds the last page
                    // with an entry carrying a versionCode, and everything past it is cut off.
                    var startPage = pages.FindLastIndex((l) => l.Any(x => !x.versionCode.IsNullOrEmpty()));

                    // A value of -1 means no page has a versionCode, and then all pages are kept;
                    // a startPage of 2 would keep the first three pages.
                    if (startPage != -1)
                    {
                        pages = pages.Take(startPage + 1).ToList();
                    }

                    // The window opens on the last page, which is the oldest version kept; the
                    // previous-page button steps toward newer versions.
                    curPageIndex = pages.Count - 1;
                }
            }

            if (curPageIndex != -1)
            {
                var page = pages[curPageIndex];

                var isCurVersion = page.Any(x => x.version == GameConfigs.gameVersion);

                string qqGroupId = "";
                // If no entry has a nonzero progress, each row's text is widened to 1000 below.
                bool showProgress = page.Any(x => x.progress != 0);
                // The first non-empty versionCode on the page becomes qqGroupId, the text shown in
                // the message and copied on click.
                foreach (var info in page)
                {
                    if (!info.versionCode.IsNullOrEmpty())
                    {
                        qqGroupId = info.versionCode;
                        break;
                    }
                }

                foreach (var info in page)
                {
                    var t = AddWindowObjInfo(info, true, view.content);

                    // Header rows are aligned left, with their image shown and their outline off.
                    if (info.isHeader)
                    {
                        t.FindChild<Text>("Text").alignment = TextAnchor.MiddleLeft;
                        t.Find<Image>().enabled = true;
                        t.Find<Outline>().enabled = false;
                    }

                    if (!showProgress)
                    {
                        var layoutElement = t.FindChild<LayoutElement>("Text");
                        layoutElement.preferredWidth = 1000;
                    }
                }

                // On the oldest page there is no next button. Instead it gets a previous button at
                // the middle left and a second button placed from the measured text.
                if (curPageIndex == pages.Count - 1)
                {
                    Util.AddButton(baseRectTransform, "<< 上一页", () =>
                    {
                        curPageIndex--;
                        Refresh();
                        
                        // A value of 1 scrolls the rebuilt list back to its top.
                        view.verticalNormalizedPosition = 1;

                    }).GetRectTransform()
                    .SetPivot(PivotPresets.MiddleLeft)
                    .SetAnchor(AnchorPresets.MiddleLeft, 60, -90)
                    .SetSize(100, 28);

                    var text = switchContext.GetGameResourceText("OverHookCode");
                    var size = Util.MeasureTextRenderSize(text);
                    // The width stays the measured text width. The height is the text component's
                    // bounds within baseRectTransform minus its parent's height. The button then
                    // sits at x = -160 + width / 2 and y = -height / 2, so text 200 wide puts it
                    // at x = -60.
                    size.y = RectTransformUtility.CalculateRelativeRectTransformBounds(baseRectTransform, textComponent.rectTransform).size.y - ((RectTransform)textComponent.rectTransform.parent).rect.height;

                    Util.AddButton(baseRectTransform, "我抄完了\n<size=16>点击查看下一版本预览</size>", () =>
                    {
                        // At -1 the page block is skipped on every later Refresh, leaving only the
                        // close button and the layout.
                        curPageIndex = -1;
                        Refresh();

                        view.verticalNormalizedPosition = 1;

                    }).GetRectTransform()
                    .SetPivot(PivotPresets.MiddleRight)
                    .SetAnchor(AnchorPresets.MiddleRight, -160 + size.x / 2, -size.y / 2)
                    .SetSize(200, 40)
                    .FindChild<Text>("Text").fontSize = 24;
                }
                else
                {
                    Util.AddButton(baseRectTransform, "<< 上一页", () =>
                    {
                        curPageIndex--;
                        Refresh();
                        
                        view.verticalNormalizedPosition = 1;

                    }).GetRectTransform()
                    .SetPivot(PivotPresets.BottomLeft)
                    .SetAnchor(AnchorPresets.BottomLeft, 60, 20)
                    .SetSize(100, 28);

                    Util.AddButton(baseRectTransform, "下一页 >>", () =>
                    {
                        // Moves one page toward older versions.
                        curPageIndex++;
                        Refresh();

                        view.verticalNormalizedPosition = 1;

                    }).GetRectTransform()
                    .SetPivot(PivotPresets.BottomRight)
                    .SetAnchor(AnchorPresets.BottomRight, -60, 20)
                    .SetSize(100, 28);
                }

                AddWindowMessage($"当前版本 {GameConfigs.gameVersion}");
                // The message is added only when a versionCode was found on the page.
                if (!qqGroupId.IsNullOrEmpty())
                    AddWindowMessage($"加入QQ群<color=#4444ff>{qqGroupId}</color>交流游戏心得，获取游戏最新消息", clickEvent: () =>
                    {
                        Util.SetClipboard(qqGroupId);
                        Util.ShowUIMessageStrip("QQ群号已复制");
                    });
            }

            //关闭
            Util.AddButton(baseRectTransform, "关闭", () =>
            {
                Close();
                Util.PlaySound("WindowClose");

            }).GetRectTransform().SetPivot(PivotPresets.BottomRight)
            .SetAnchor(AnchorPresets.BottomRight, -60, 20)
            .SetSize(100, 28);


            {//调整布局
                const int titleHeight = 80;

                var viewport = view.transform.FindChild("Viewport").GetComponent<RectTransform>();
                var bg = view.transform.FindChild("BG").GetComponent<RectTransform>();
                var title = transform.FindChild("Title").GetComponent<RectTransform>();

                // The scroll view is enabled before the window's bounds are measured.
                view.enabled = true;
                // The frame is sized from the bounds of the whole window once the content is in
                // place. With bounds of 600 by 400, the background becomes 640 by 520, the title
                // sits 420 up, and the window moves 260 up.
                var rect = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform);

                view.content.anchoredPosition = new Vector2(70, view.content.anchoredPosition.y);
                viewport.sizeDelta = new Vector2(-140, -60);
                bg.sizeDelta = new Vector2(rect.size.x + 40, rect.size.y + titleHeight + 40);
                title.sizeDelta = new Vector2(rect.size.x + 40, 0);
                title.anchoredPosition = new Vector2(0, 20 + rect.size.y);

                transform.localPosition = new Vector2(0, (rect.size.y + titleHeight + 40) / 2);
            }
        }
    }
}
