/*
 * A UIWindow whose Awake leaves all setup to the base window.
 */
using UnityEngine;

namespace GameCore.Experiments
{
    public class TestDebugConsole : UIWindow
    {
        protected override void Awake()
        {
            base.Awake();
        }

        void RunCommand(string v)
        {

        }
    }
}
