/*
 * Defines the event record that analytics calls pass around and the component that receives it;
 * AnalyticsEvent.Track forwards to the static main instance, which is set only once its Awake has
 * run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public struct AnalyticsEvent
    {
        public string id;          // 简易 ID
        public string displayName; // 显示名
        public Dictionary<string, string> attributes;
        public void Track()
        {
            AnalyticsManager.main.Track(this);
        }
    }

    public class AnalyticsManager : MonoBehaviour
    {
        public static AnalyticsManager main { get; private set; }

        public void Track(AnalyticsEvent evt)
        {
        }

        void Awake()
        {
            main = this;
        }
    }
}
