/*
 * Immediate-mode sprite drawing: Draw must be called every frame a sprite should show, and pooled
 * SpriteRenderer objects under one manager object do the rendering. Renderers move through three
 * static stacks: drawingHandlers holds those set up this frame, readyToDisableHandlers those
 * already rendered, and notDrawingHandlers the hidden free ones. _Draw takes a free or
 * already-rendered renderer, enables it and pushes it onto drawingHandlers; OnRenderObject moves
 * everything drawn to readyToDisableHandlers; the next Update hides whatever was not reused and
 * returns it to the free stack. So a sprite stays visible only on frames in which Draw is called
 * for it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class Drawer
    {
        private class RendererHandler
        {
            internal SpriteRenderer sr;
            internal Transform tsm;
            internal GameObject go;

            /// <summary>
            /// Each renderer is parented under the manager, which creates the manager on first use.
            /// </summary>
            internal RendererHandler()
            {
                sr = new GameObject("Sprite").AddComponent<SpriteRenderer>();
                sr.transform.SetParent(Drawer.main.transform);
                tsm = sr.transform;
                go = sr.gameObject;
            }
        }

        private class DrawerManager : MonoBehaviour
        {
            void Awake()
            {
            }
            private void OnDestroy()
            {
                // The stacks are static, so they are emptied when the manager goes away.
                drawingHandlers.Clear();
                notDrawingHandlers.Clear();
                readyToDisableHandlers.Clear();
            }


            void Update()
            {
                // Renderers left here were not reused by a Draw call since they were last
                // rendered, so they are hidden and returned to the free stack.
                while (readyToDisableHandlers.Count > 0)
                {
                    var handler = readyToDisableHandlers.Pop();
                    handler.sr.enabled = false;
                    notDrawingHandlers.Push(handler);
                }
            }
            void OnRenderObject()
            {
                // Runs after the camera has rendered, so this frame's sprites have been drawn
                // before they are queued for hiding.
                while (drawingHandlers.Count > 0)
                {
                    var handler = drawingHandlers.Pop();
                    readyToDisableHandlers.Push(handler);
                }
            }
        }

        private static DrawerManager m_main;

        /// <summary>
        /// Created on first use as a child of Game.main, and again whenever the previous manager
        /// has been destroyed.
        /// </summary>
        private static DrawerManager main => m_main ? m_main : m_main = Game.main.CreateChildGameObject<DrawerManager>();

        private static Stack<RendererHandler> drawingHandlers = new Stack<RendererHandler>();
        private static Stack<RendererHandler> notDrawingHandlers = new Stack<RendererHandler>();
        private static Stack<RendererHandler> readyToDisableHandlers = new Stack<RendererHandler>();

        private static void _Draw(Sprite sprite, Vector3 position, Quaternion rotation, Vector3 scale, string sortingLayerName, int sortingOrder, int layer)
        {
            RendererHandler handler = null;

            // Free renderers come first, then ones rendered last frame but not yet hidden; a new
            // one is made only when both stacks are empty.
            if (notDrawingHandlers.Count > 0)
            {
                handler = notDrawingHandlers.Pop();
            }
            else if (readyToDisableHandlers.Count > 0)
            {
                handler = readyToDisableHandlers.Pop();
            }
            else
            {
                handler = new RendererHandler();
            }

            drawingHandlers.Push(handler);

            handler.sr.enabled = true;
            handler.sr.sprite = sprite;
            handler.sr.sortingLayerName = sortingLayerName;
            handler.sr.sortingOrder = sortingOrder;
            handler.tsm.position = position;
            handler.tsm.rotation = rotation;
            handler.tsm.localScale = scale;
            handler.go.layer = layer;
        }

        /// <summary>
        /// Cached defaults for the shorter Draw overloads.
        /// </summary>
        static Quaternion quaternionIdentity = Quaternion.identity;
        static Vector3 vector3One = Vector3.one;

        public static void Draw(Sprite sprite, Vector3 position)
        {
            Draw(sprite, position, quaternionIdentity);
        }
        public static void Draw(Sprite sprite, Vector3 position, Quaternion rotation)
        {
            Draw(sprite, position, rotation, vector3One, "Default", 0, 0);
        }
        public static void Draw(Sprite sprite, Vector3 position, Quaternion rotation, Vector3 scale, string sortingLayerName = "Default", int sortingOrder = 0, int layer = 0)
        {
            _Draw(sprite, position, rotation, scale, sortingLayerName, sortingOrder, layer);
        }
    }
}
