// Stand-in for the Unity engine: BaseInputModule, PointerInputModule, StandaloneInputModule.
// The pointer itself is driven by EventSystem's stand-in simulation, which records its data in m_PointerData.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        // stand-in: internal too, so EventSystem's simulation can record the mouse pointer (id -1) here
        [NonSerialized] protected internal Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
    }

    public class StandaloneInputModule : PointerInputModule
    {
        [SerializeField] bool m_ForceModuleActive;

        public bool forceModuleActive { get { return m_ForceModuleActive; } set { m_ForceModuleActive = value; } }
    }
}
