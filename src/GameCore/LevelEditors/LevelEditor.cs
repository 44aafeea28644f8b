/*
 * Edits room layouts at runtime. Prefabs are loaded per category from Resources, saved room JSON
 * files are listed in pages of ten, and holding the pointer on the back screen paints or erases
 * entities of the selected group in the current room. The editor's state is stored as JSON in
 * PlayerPrefs under the class name when it is destroyed, and the current room is written to its
 * file at the same time. Awake reads the state back and reloads the selected room. Refresh
 * rebuilds the page, room, prefab and group views, and clicks change the selection fields before
 * refreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace GameCore.LevelEditors
{
    using static UIUtility;

    public partial class LevelEditor : MonoBehaviour
    {
        public static string resRootPath = "LevelEditor";
        /// <summary>
        /// Static initializers run in text order, so this must stay after resRootPath. It names the
        /// same folder on disk under Assets, where room JSON files are read and written.
        /// </summary>
        public static string resRootPathInEditor = $"GameAssets/Resources/{resRootPath}";

        PaintTool paintTool = PaintTool.Brush;

        Canvas canvas;
        /// <summary>
        /// Application.dataPath is the project's Assets folder in the editor; each room is saved
        /// here as &lt;id&gt;.json.
        /// </summary>
        string roomFolderPath => $"{Application.dataPath}/{LevelEditor.resRootPathInEditor}/Rooms";

        RoomData currentRoom;

        Transform[] prefabs;

        int startFrameCount;
        //当前选择的资料
        public string brushPrefabId;

        public string brushGroupId;
        public string selectedRoomId;
        public Vector2 simulatePosition;
        /// <summary>
        /// Restored from PlayerPrefs, applied in InitCamera and updated whenever the camera pans or
        /// zooms, so the view comes back as it was left.
        /// </summary>
        public Vector2 cameraPosition;
        public float cameraSize;
        SceneEnvironment currentEnv;
        /// <summary>
        /// Prefabs per category; a prefab's name is the prefab id stored in entities and in
        /// brushPrefabId.
        /// </summary>
        Dictionary<string, Transform[]> groupPrefabs = new Dictionary<string, Transform[]>();
        string[] categories = { "Decoration", "Floor", "Obstacle", "Wall" };
        Camera cam;

        void Awake()
        {
            // Overwrites this component's fields with the JSON saved under the class name; on
            // first run "{}" leaves the defaults.
            GameJsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(GetType().Name, "{}"), this);
            Util.SetListener<OnDestroyListener>(this, "SavePrefs", () =>
            {
                PlayerPrefs.SetString(GetType().Name, GameJsonUtility.ToJson(this));
            });
            // Writes the room back to its file on destroy, but only if one is loaded.
            Util.SetListener<OnDestroyListener>(this, "SaveRoom", () =>
            {
                if (currentRoom == null) return;
                SaveRoom(currentRoom);
            });

            categories.Foreach(x => LoadEntityPrefabs(x));
            canvas = this.FindChild<Canvas>("Canvas");
            this.CreateChildFromLevelEditorRes<EventSystem>("EventSystem");
            
            startFrameCount = Time.frameCount;

            // The saved room loads before the views are built, so the room inspector lists its
            // groups; LoadRoom does nothing when no room id was restored.
            LoadRoom(selectedRoomId);
            Refresh();

            InitCamera();
            InitPaintTools();
        }

        void LoadEntityPrefabs(string category)
        {
            groupPrefabs[category] = Res.LoadAll<Transform>($"{resRootPath}/{category}").ToArray();
        }


        void SaveRoom(RoomData r)
        {
            var json = GameJsonUtility.ToJson(r, true, true);
            System.IO.File.WriteAllText($"{roomFolderPath}/{r.id}.json", json);
        }

        string[] GetRoomFilePaths()
        {
            // Creating the folder first lets a fresh project list zero rooms instead of failing.
            // The order of the returned files sets which ten each page of the room list shows.
            System.IO.Directory.CreateDirectory(roomFolderPath);
            var files = System.IO.Directory.GetFiles(roomFolderPath, "*.json");
            return files.OrderBy(x => x.GetFilePostfixNumber()).ToArray();
        }

        void Refresh()
        {
            RefreshWorldView();
            RefreshRoomView();
            RefreshPrefabView();
            RefreshRoomInspectorView();
        }

        void LoadRoom(string id)
        {
            if (id.IsNullOrEmpty()) return;
            string path = $"{roomFolderPath}/{id}.json";
            // A restored id whose file no longer exists makes ReadAllText throw here.
            currentRoom = GameJsonUtility.FromJson<RoomData>(System.IO.File.ReadAllText(path));
            currentRoom.Load(transform);

        }

        public bool isSimulating => Player.main != null;

        void Simulate(bool isWholeGame)
        {
        }

        public static LevelEditor Create(Component parent)
        {
            return Util.CreateChildFromResAddComp<LevelEditor>(parent, "LevelEditor/LevelEditor");
        }

        void InitCamera()
        {
            cam = this.FindChild<Camera>("Camera");
            cam.orthographicSize = cameraSize;
            cam.transform.position = cameraPosition;

            // A middle-button drag moves the camera against the pointer's motion. The move is
            // scaled by the orthographic size so panning keeps pace with the zoom, and the new
            // position is kept in cameraPosition.
            backScreenPointerChecker.SetListener("DragCamera", (PointerEventData e) =>
            {
                if (Input.GetMouseButton(2))
                {
                    var motion = e.delta;
                    cam.transform.position += -cam.transform.TransformDirection(motion) * Time.deltaTime * cam.orthographicSize * 0.3f;
                    cameraPosition = cam.transform.position;
                }

            });

            Util.SetUpdater(this, "CameraScroll", () =>
            {
                // Scrolling up zooms in: one scroll step at 60 fps lowers the size by 20/60, about
                // 0.33. The clamp keeps the size within 1 to 10.
                cam.orthographicSize -= Input.mouseScrollDelta.y * 20 * Time.deltaTime;
                cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, 1, 10);
                cameraSize = cam.orthographicSize;

                if (Input.GetKeyDown(KeyCode.F))
                    cam.transform.position = Vector2.zero;
            });
        }

        UIPointerHoldListener backScreenPointerChecker => canvas.FindChild<RectTransform>("BackScreenPointerChecker").GetOrAddComponent<UIPointerHoldListener>();

        void InitPaintTools()
        {
            backScreenPointerChecker.SetListener("Paint", Paint);

            // B picks the brush and E the eraser, as in common paint programs.
            Util.SetUpdater(this, "PaintToolKeys", () =>
            {
                if (Input.GetKeyDown(KeyCode.B)) paintTool = PaintTool.Brush;
                if (Input.GetKeyDown(KeyCode.E)) paintTool = PaintTool.Eraser;
            });
        }

        /// <summary>
        /// Runs every frame the pointer is held on the back screen. The pointed cell is the
        /// pointer's point on the XZ plane, in room space, snapped to whole units. The brush puts
        /// the selected prefab of the selected group there and the eraser removes that group's
        /// entity; a cell already done with the same tool in the same room is skipped, so a held
        /// pointer does not rebuild it every frame. Holding Alt picks the brush from the cell
        /// instead (with Shift, its group too).
        /// </summary>
        void Paint(PointerEventData e)
        {
            // The middle button pans the camera.
            if (currentRoom == null || paintTool == PaintTool.None || Input.GetMouseButton(2)) return;

            var p = currentRoom.transform.InverseTransformPoint(cam.GetWorldPositionOnPlaneXZ(e.position));
            // Example: room-space (2.4, 0, -1.6) snaps to the cell (2, 0, -2).
            var pos = new Vector3(Mathf.Round(p.x), 0, Mathf.Round(p.z));

            if (Input.GetKey(KeyCode.LeftAlt))
            {
                UseEyedropper(pos, Input.GetKey(KeyCode.LeftShift));
                // Update the inspector toggles to a picked group and rebuild the prefab list for
                // it.
                refreshRoomInspectorViewElements?.Invoke();
                RefreshPrefabView();
                return;
            }

            // A null prefab id makes SetEntity remove the entity, which is the eraser.
            var prefabId = paintTool == PaintTool.Brush ? brushPrefabId : null;
            // After an erase lastPaintEntity is null, so further erases on that cell also match
            // and are skipped. Switching from brush to eraser on the same cell does not match,
            // since the last entity's prefab id is not null.
            if (currentRoom == lastPaintRoom && pos == lastMousePos && lastPaintEntity?.prefabId == prefabId) return;
            lastPaintRoom = currentRoom;
            lastMousePos = pos;
            lastPaintEntity = currentRoom.SetEntity(prefabId, brushGroupId, pos);
        }

        void UseEyedropper(Vector3 position, bool pickGroup)
        {
            if (currentRoom == null) return;

            // Among entities at the cell, the one whose object's parent has the highest sibling
            // index wins. An entity with no loaded object orders as null, which comes last in
            // descending order.
            var entity = currentRoom.entities.OrderByDescending(x => x.transform?.parent.GetSiblingIndex()).FirstOrDefault(x => x.position == position);

            brushPrefabId = entity?.prefabId;
            if (pickGroup && entity != null)
                brushGroupId = entity.groupId;

            // Without Shift, an entity of another group leaves the brush empty, because its prefab
            // is not in the selected group's list.
            if (entity?.groupId != brushGroupId)
            {
                brushPrefabId = null;
            }
        }

        Vector3 lastMousePos;
        EntityData lastPaintEntity;
        RoomData lastPaintRoom;
        /// <summary>
        /// Per-element updaters that set each toggle from the current selection without rebuilding
        /// the list.
        /// </summary>
        Action refreshRoomInspectorViewElements, refreshPrefabViewElements;
        /// <summary>
        /// Page index of the room list; page i shows sorted room files 10*i to 10*i+9.
        /// </summary>
        int selectedWorldIndex;

        void RefreshRoomInspectorView()
        {
            if (currentRoom == null) return;

            var root = canvas.FindChild<RectTransform>("RoomInspector/Groups");
            var template = canvas.FindChild<Toggle>("RoomInspector/Groups/Prefab");
            // Cleared so only the updaters registered during this rebuild remain.
            refreshRoomInspectorViewElements = null;
            template.group.allowSwitchOff = true;//可以取消选择的状态
                                                 //也不要初始化（因为他会取消原来的选择）

            template.RefreshElements(categories.Length, root, (Toggle e, int i) =>
            {
                var groupId = categories.Elem(i);
                e.name = groupId;
                e.isOn = brushGroupId == groupId;
                // Only turning a toggle on changes the group; when the toggle group turns the old
                // one off, that is ignored.
                e.onValueChanged.AddListener(v =>
                {
                    if (!v) return;
                    brushGroupId = groupId;
                    RefreshPrefabView();
                });

                OnCreateRecycled(e.gameObject, () => refreshRoomInspectorViewElements += () => e.isOn = brushGroupId == groupId);
            });
        }

        void RefreshPrefabView()
        {
            var root = canvas.FindChild<RectTransform>("Prefabs/Viewport/Content");
            var template = root.FindChild<Toggle>("Prefab");
            template.group.allowSwitchOff = true;//可以取消选择的状态
                                                 //也不要初始化（因为他会取消原来的选择）

            var prefabs = groupPrefabs.TryGetValue(brushGroupId);
            template.RefreshElements(prefabs?.Length ?? 0, root, (Toggle e, int i) =>
            {
                var prefab = prefabs.Elem(i);
                var prefabId = prefab.name;
                e.name = prefabId;
                e.isOn = brushPrefabId == prefabId;
                e.onValueChanged.AddListener(v =>
                {
                    if (!v) return;
                    brushPrefabId = prefab.name;
                });

                OnCreateRecycled(e.gameObject, () => refreshPrefabViewElements += () => e.isOn = brushPrefabId == prefabId);
            });
        }



        void RefreshRoomView()
        {
            var root = canvas.FindChild<RectTransform>("Rooms/Viewport/Content");
            var template = root.FindChild<Toggle>("Prefab");
            var roomFilePaths = GetRoomFilePaths();
            var showingRoomFilePaths = roomFilePaths.Skip(selectedWorldIndex * 10).Take(10).ToArray();

            var count = showingRoomFilePaths.Length;
            // A page with room left ends with one extra element that saves a new room. With 10
            // files, page 0 is full and has none, and the world view adds page 1, which holds only
            // that element.
            if (showingRoomFilePaths.Length < 10)
            {
                count += 1;//+1个存储房间按钮
            }

            template.RefreshElements(count, root, (Toggle e, int i) =>
            {
                // On the save element no path exists at this index, so roomId is null and the
                // element is named "New".
                var roomId = System.IO.Path.GetFileNameWithoutExtension(showingRoomFilePaths.Elem(i));
                e.isOn = roomId == selectedRoomId;
                e.name = roomId ?? "New";

                if (i == showingRoomFilePaths.Length)
                {
                    SetListener(e.onValueChanged, "存储新的房间", (bool v) =>
                    {
                        if (!v) return;
                        // The new room copies the current room, or starts empty. Its id is the
                        // total file count, so with five room files saved it becomes "5".
                        var newRoomData = currentRoom == null ? new RoomData() : currentRoom.Clone();
                        newRoomData.id = roomFilePaths.Length + "";
                        SaveRoom(newRoomData);

                        Refresh();
                    });
                    return;
                }

                SetListener(e.onValueChanged, "房间切换", (bool v) =>
                {
                    if (!v) return;
                    // The current room is saved and its objects destroyed before the next one
                    // loads, so edits are kept and one room is shown at a time.
                    if (currentRoom != null)
                    {
                        SaveRoom(currentRoom);
                        currentRoom.Unload();
                    }
                    LoadRoom(roomId);
                    selectedRoomId = roomId;
                    Refresh();
                });

                OnCreateRecycled(e.gameObject, () => e.isOn = true);


            });
        }

        void RefreshWorldView()
        {
            var root = canvas.FindChild<RectTransform>("Worlds/Viewport/Content");
            var template = root.FindChild<Toggle>("Prefab");
            var roomFilePaths = GetRoomFilePaths();

            var selectedRoomIndex = roomFilePaths.FindIndex(x => System.IO.Path.GetFileNameWithoutExtension(x) == selectedRoomId);


            // One more page than the number of full tens of files, so a page always has space for
            // the save element: 0 to 9 files give 1 page, 10 to 19 give 2.
            template.RefreshElements(roomFilePaths.Length / 10 + 1, root, (Toggle e, int i) =>
            {
                e.name = i + "";
                e.onValueChanged.AddListener(v =>
                {
                    if (!v) return;
                    selectedWorldIndex = i;
                    Refresh();

                });

                OnCreateRecycled(e.gameObject, () => e.isOn = true);
            });
        }


        /// <summary>
        /// Brush is the default. The B and E keys choose Brush or Eraser, and None makes Paint do
        /// nothing.
        /// </summary>
        private enum PaintTool
        {
            None,
            Brush,
            Eraser
        }
    }
}
