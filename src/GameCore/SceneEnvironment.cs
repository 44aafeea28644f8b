/*
 * Builds a level from a Tiled map text asset when the entity wakes. It sizes a Pathfinder to the
 * map, spawns an entity and a model-set model for each tile of each layer, spawns each
 * object-group object, and adds a backdrop and a border. Tile loaders are cached per tile index in
 * a local array, while object loaders are built fresh for each object. FindPath and IsWalkable
 * rely on pathfinder, which Awake only sets when mapId is non-empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public partial class SceneEnvironment : Entity
    {
        public string mapId;
        public Vector3 size;
        public Pathfinder pathfinder;
        public List<Vector3> lastPathFinderPath = new List<Vector3>();

        protected override void Awake()
        {
            base.Awake();
            // Without a map id nothing is built here and pathfinder is left as it is.
            if (mapId.IsNullOrEmpty())
                return;

            var envGroup = transform;

            LoadBG();

            var map = Tilemap.CreateFromTmx("LevelMap/" + mapId, x => Res.GetText(x));
            map.FlipY();
            // Map width and height become x and z, with y one cell, e.g. a 20x15 map gives
            // (20,1,15), which is also kept in size.
            var bounds = new Vector3Int((int)map.width, 1, (int)map.height);

            this.pathfinder = new Pathfinder(bounds);

            size = bounds;

            var gridRenderer = this.FindChild<Renderer>("Grid");
            gridRenderer?.Do(x => x.enabled = false);

            var modelSetId = "1";
            var modelSetTemplate = Res.GetPrefab($"Modelset/{modelSetId}");
            Func<Vector3, Transform>[] tileIndexToObjLoaders = new Func<Vector3, Transform>[0];

            foreach (var layer in map.layers)
            {
                var layerGroup = envGroup.CreateChildGameObject<Transform>(layer.name);

                for (int i = 0; i < layer.dataArray.Length; i++)
                {
                    var gid = layer.dataArray[i];
                    var tileDir = Tilemap.GidToDirectionXZ(gid);
                    var tile = map.GetTilesetTileFromGid(gid, out uint rawTileIndex);
                    var tileIndex = (int)rawTileIndex;

                    // Cells whose index comes back as -1, or as 4096 or more, get no loader and no
                    // model.
                    if (tileIndex == -1 || tileIndex >= 4096)
                        continue;

                    var coord = layer.GetCoordFromIndex(i);
                    var pos = new Vector3(coord.x, 0, coord.y);

                    // A tileset tile type names the prefab; without one the index does, e.g. index
                    // 12 gives "12".
                    var prefabName = tile?.type ?? $"{tileIndex}";

                    // Each tile index has its loader built once and reused; a null from
                    // CreateLoader is not kept, so the lookup repeats for every tile with that
                    // index.
                    var loader = CollectionExtension.GetElemOrExpandLength(ref tileIndexToObjLoaders, tileIndex)
                        ?? (tileIndexToObjLoaders[tileIndex] = CreateLoader(prefabName, layerGroup));

                    var trans = loader?.Invoke(pos);
                    if (trans)
                        trans.rotation = Quaternion.LookRotation(tileDir);
                    // The model-set child of the same name is the model, raised by its own local y
                    // and parented under the loaded entity if there is one, else under the layer
                    // group.
                    var mod = modelSetTemplate?.FindChild<Transform>(prefabName);
                    if (mod)
                        pos += Vector3.up * mod.localPosition.y;
                    var modTrans = mod?.CloneGameObjectAsChild<Transform>(trans ?? layerGroup, pos);
                    if (modTrans)
                    {
                        if (trans)
                            modTrans.name = "Model";

                        modTrans.GetComponentsInChildren<Renderer>().Foreach(x => x.sharedMaterial.enableInstancing = true);
                    }
                }
            }
            map.objectGroups?.Foreach(objGroup =>
            {
                var group = envGroup.CreateChildGameObject<Transform>(objGroup.name);
                objGroup.objects?.Foreach(obj =>
                {
                    var pos = map.GetObjectPositionXZ(obj);
                    var prefabName = obj.type;
                    // In the Cha group the object's name becomes the argument of a cha command, so
                    // CreateLoader spawns a neutral character.
                    if (objGroup.name == "Cha") prefabName = "cha:" + obj.name;

                    var trans = CreateLoader(prefabName, group)?.Invoke(pos);
                    if (trans) trans.name = obj.name;
                });
            });

            var border = Util.CreateChildEntity<Transform>(this, "Border");
            // Pulled back half a cell in x and z and scaled to the map size in cells.
            border.position -= new Vector3(.5f, 0, .5f);
            border.localScale = size;
        }

        /// <summary>
        /// The backdrop under every map: entity "BG", placed at the environment's origin.
        /// </summary>
        void LoadBG()
        {
            Util.CreateChildEntity<Transform>(this, "BG");
        }

        private Func<Vector3, Transform> CreateLoader(string prefabId, Transform parent)
        {
            // A command with arguments spawns a character only for cha or Character; a plain id is
            // looked up in Res.entities. Anything else gives null, which callers skip.
            var loaderCmd = Command.Parse(prefabId);
            if (loaderCmd.childCount > 0)
            {
                switch (loaderCmd.name)
                {
                    case "cha":
                    case "Character":
                        return p => Util.stageScene.CreateNeutralCharacter(loaderCmd.child0, p)?.transform;
                }
            } else
            {
                var eInfo = Res.entities.Get(prefabId);
                if (eInfo != null) return p => eInfo.Load(parent, p);
            }

            return null;
        }

        public List<Vector3> FindPath(Vector3 start, Vector3 end)
        {
            // Kept in lastPathFinderPath as well as returned.
            lastPathFinderPath = pathfinder.FindPath(start, end);
            return lastPathFinderPath;
        }

        public bool IsWalkable(Vector3 pos)
        {
            return pathfinder.IsWalkable(pos);
        }
    }
}
