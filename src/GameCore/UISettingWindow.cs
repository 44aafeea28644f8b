/*
 * Settings window whose Refresh binds a close button and the sound and music sliders, which read
 * and write AudioManager.main. It also binds a pair of frame-rate toggles.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UISettingWindow : UIWindow
    {
        public override void Refresh()
        {
            base.Refresh();
            Util.Bind(this.FindChild<Button>("Back"), "返回", () =>
            {
                Close();
                Util.PlaySound("WindowClose");
            }, "ButtonClick");
            this.FindChild<RectTransform>("Content").Do(g =>
            {
                var am = AudioManager.main;
                Util.Bind(g.FindChild<Slider>("Sound/Slider"), () => am.soundVolume, v => am.soundVolume = v);
                Util.Bind(g.FindChild<Slider>("Music/Slider"), () => am.musicVolume, v => am.musicVolume = v);

                // Each toggle starts on when the app's current frame rate matches it, and choosing
                // it sets that rate. Any other rate leaves both toggles off.
                Util.Bind(g.FindChild<Toggle>("FrameRate/Group/30"), "30帧（节能）", Util.app.GetFrameRate() == 30, () =>
                {
                    Util.app.SetFrameRate(30);
                }, "ButtonClick");
                Util.Bind(g.FindChild<Toggle>("FrameRate/Group/60"), "60帧（流畅）", Util.app.GetFrameRate() == 60, () =>
                {
                    Util.app.SetFrameRate(60);
                }, "ButtonClick");
            });
        }
    }
}
