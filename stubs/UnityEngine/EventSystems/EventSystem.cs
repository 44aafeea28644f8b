// Stand-in for the Unity engine: EventSystem, and the stand-in mouse pointer that the player host drives
// (events sent as Unity's StandaloneInputModule and ExecuteEvents send them).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[0] : null; } }

        GameObject m_CurrentSelected;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public void SetSelectedGameObject(GameObject selected) { m_CurrentSelected = selected; }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        // What the pointer is over: the pointed object first, then its ancestors that hold a raycast-target Graphic.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (pointedObject == null || !pointedObject.activeInHierarchy) return;
            foreach (GameObject g in Chain(pointedObject)) {
                bool hit = g == pointedObject;
                foreach (UI.Graphic gr in g.GetComponents<UI.Graphic>()) hit |= gr.raycastTarget && gr.isActiveAndEnabled;
                if (hit) raycastResults.Add(new RaycastResult { gameObject = g, screenPosition = eventData.position });
            }
        }

        // ---- stand-in: the mouse pointer (left button), moved by Input.mousePosition ----

        public static GameObject pointedObject; // stand-in: the object under the pointer
        static PointerEventData s_Pointer;
        static Vector2 s_Last;
        static bool s_Held;

        // stand-in: forget the pointer (a new run)
        internal static void Reset()
        {
            pointedObject = null;
            s_Pointer = null;
            s_Held = false;
        }

        // stand-in: pointer down on target (mouse button 0 held; Enter/Exit first, then PointerDown up the hierarchy)
        public static void SimulatePointerDown(GameObject target)
        {
            Input.SetKey(KeyCode.Mouse0, true);
            EventSystem es = current;
            if (es == null) return;
            PointerEventData e = Pointer(es);
            Enter(e, target);
            e.eligibleForClick = true;
            e.delta = Vector2.zero;
            e.dragging = false;
            e.pressPosition = e.position;
            if (Handler<UI.Selectable>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            GameObject press = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(e));
            e.pointerPress = press != null ? press : Handler<IPointerClickHandler>(target);
            e.pointerDrag = Handler<IDragHandler>(target);
            s_Held = true;
        }

        // stand-in: pointer up over target (PointerUp to the pressed object, Click when it is the target's click handler)
        public static void SimulatePointerUp(GameObject target)
        {
            Input.SetKey(KeyCode.Mouse0, false);
            EventSystem es = current;
            if (es == null || !s_Held) return;
            PointerEventData e = Pointer(es);
            s_Held = false;
            Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
            if (e.pointerPress != null && e.pointerPress == Handler<IPointerClickHandler>(target) && e.eligibleForClick)
                Execute<IPointerClickHandler>(e.pointerPress, h => h.OnPointerClick(e));
            else if (e.pointerDrag != null && e.dragging)
                ExecuteHierarchy<IDropHandler>(target, h => h.OnDrop(e));
            e.eligibleForClick = false;
            e.pointerPress = null;
            if (e.pointerDrag != null && e.dragging) Execute<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
            e.dragging = false;
            e.pointerDrag = null;
            Enter(e, target);
        }

        // Each frame: follow the pointer (Enter/Exit) and, while held and moving, drag.
        protected virtual void Update()
        {
            if (current != this) return;
            // As StandaloneInputModule: an arrow key sends a Move event to the selected object.
            for (MoveDirection d = MoveDirection.Left; d < MoveDirection.None; d++)
                if (Input.GetKeyDown(s_MoveKeys[(int)d])) Execute<IMoveHandler>(m_CurrentSelected, h => h.OnMove(new AxisEventData(this) { moveDir = d }));
            if (s_Pointer == null) return;
            PointerEventData e = Pointer(this);
            Enter(e, pointedObject);
            if (!s_Held || e.pointerDrag == null || e.delta.sqrMagnitude == 0) return;
            if (!e.dragging && (e.pressPosition - e.position).sqrMagnitude >= 10 * 10) {
                Execute<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                e.dragging = true;
            }
            if (!e.dragging) return;
            if (e.pointerPress != e.pointerDrag) {
                Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                e.eligibleForClick = false;
                e.pointerPress = null;
            }
            Execute<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
        }

        static readonly KeyCode[] s_MoveKeys = { KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.DownArrow };

        static PointerEventData Pointer(EventSystem es)
        {
            Vector2 pos = Input.mousePosition;
            if (s_Pointer == null) { s_Pointer = new PointerEventData(es); s_Last = pos; }
            s_Pointer.delta = pos - s_Last;
            s_Pointer.position = s_Last = pos;
            PointerInputModule module = es.GetComponent<PointerInputModule>();
            if (module != null) module.m_PointerData[-1] = s_Pointer;
            return s_Pointer;
        }

        // Unity's HandlePointerExitAndEnter: Exit on the old chain and Enter on the new one, up to their common ancestor.
        static void Enter(PointerEventData e, GameObject target)
        {
            pointedObject = target;
            e.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = e.position };
            if (e.pointerEnter == target) return;
            List<GameObject> oldChain = Chain(e.pointerEnter), newChain = Chain(target);
            foreach (GameObject g in oldChain) {
                if (newChain.Contains(g)) break;
                Execute<IPointerExitHandler>(g, h => h.OnPointerExit(e));
            }
            e.pointerEnter = target;
            foreach (GameObject g in newChain) {
                if (oldChain.Contains(g)) break;
                Execute<IPointerEnterHandler>(g, h => h.OnPointerEnter(e));
            }
        }

        static List<GameObject> Chain(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        // ExecuteEvents.Execute: every enabled handler of that kind on go.
        static bool Execute<T>(GameObject go, Action<T> f)
        {
            bool handled = false;
            if (go == null) return false;
            foreach (T h in go.GetComponents<T>()) {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                handled = true;
                try { f(h); } catch (Exception ex) { Debug.LogException(ex); }
            }
            return handled;
        }

        // ExecuteEvents.GetEventHandler: the first object from go upwards with an enabled handler of that kind.
        static GameObject Handler<T>(GameObject go)
        {
            foreach (GameObject g in Chain(go))
                foreach (T h in g.GetComponents<T>())
                    if (!(h is Behaviour b) || b.isActiveAndEnabled) return g;
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> f)
        {
            GameObject g = Handler<T>(go);
            Execute(g, f);
            return g;
        }
    }
}
