/*
 * Res is a single MonoBehaviour instance that loads and caches game resources: shaders, materials,
 * prefabs, sprites, audio, text, CSV databases, plot nodes, scene descriptors and entity or effect
 * info tables. Each typed getter calls GetOrSetCache, which stores results in the caches
 * dictionary of the main instance, so Awake must have run before any static member is used.
 * Loading goes from Load or LoadAll through _LoadAll to LoadAllAssets. That path yields candidates
 * from each package folder under StreamingAssets/Packages, then from Resources, and Load keeps the
 * first non-null one. ClearCaches drops all of this per-instance state by replacing the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace GameCore {
    public class Res : MonoBehaviour {
        // 运行时实例化的 preafab 都会挂到此物体下
        public static Transform runtimePrefabGroup => GetOrSetCache(nameof(runtimePrefabGroup), () => {
            // The group is a child of main and is made inactive, so prefabs instantiated under it
            // stay inactive in the hierarchy and act only as templates; it is destroyed along with
            // main by ClearCaches.
            var group = main.CreateChildGameObject("Prefabs").transform;
            group.SetActive(false);
            return group;
        });

        // UI 常用 Spirte shader
        public static Shader SpriteDefaultShader => GetOrSetCache(nameof(SpriteDefaultShader), () => Shader.Find("Sprites/Default"));

        // 角色轮廓 shader
        public static Shader SpriteOutlineShader => GetOrSetCache(nameof(SpriteOutlineShader), () => Resources.Load<Shader>("Material/SpriteOutline"));
        
        // UIGrayscale material. 不要 new UIGrayscaleMaterial(), 因为不能在已有的值上赋值 material.shader = ..., 否则会影响所有已放入 material 字段的 Image.
        public static Material UIGrayscaleMaterial => GetOrSetCache(nameof(UIGrayscaleMaterial),
            () => new Material(Resources.Load<Shader>("Material/UIGrayscale")));

        // Sprites/Default material.
        public static Material SpriteDefaultMaterial => GetOrSetCache(nameof(SpriteDefaultMaterial),
            () => new Material(Shader.Find("Sprites/Default")));

        // 描边
        public static Shader OutlineShader {
            get => GetOrSetCache(nameof(OutlineShader), () => Resources.Load<Shader>("Material/Outline"));
        }

        // instance
        public static Res main { get; private set; }

        /// <summary>
        /// Keys have the form "id(TypeName)", built in GetOrSetCache; every static getter shares
        /// this one dictionary, and it lives only as long as this instance.
        /// </summary>
        Dictionary<string, object> caches = new Dictionary<string, object>();

        /// <summary>
        /// GetOrSetCache dereferences main, so any cached getter called before this runs throws.
        /// </summary>
        void Awake() => main = this;

        #region Plot

        /// <summary>
        /// This lookup logs nothing for an unknown id.
        /// </summary>
        public static AsonNode GetPlot(string id) => plotNodes.TryGetValue(id);
        /// <summary>
        /// All text assets under Plot are joined with newlines and parsed as one tree. Children
        /// without a name are skipped, and nodes with the same trimmed name keep the first in load
        /// order (packages in order, then Resources). Each name maps to the node's lastChild.
        /// </summary>
        public static Dictionary<string, AsonNode> plotNodes => GetOrSetCache(nameof(plotNodes), () =>
            Command<AsonNode>
                .Parse(LoadAll<string>("Plot").JoinStrings("\n"))
                ?.children
                ?.Where(x => x.name != null)
                .GroupBy(x => x.name.Trim())
                .Select(x => x.First())
                .ToDictionary(x => x.name.Trim(), x => x.lastChild));

        #endregion

        #region Effect

        public static Transform GetEffectPrefab(string id, bool logError = true) {
            // The sorting callback runs only when the prefab is first loaded, because later calls
            // return the cached prefab without invoking init again.
            return GetPrefab("Effect/" + id, p => Util.SetChildrenSorting(p, GameSortingLayers.Effect), logError);
        }

        #endregion

        #region Audio

        public static AudioClip GetSoundClip(string id, bool logError = true) {
            // The cache key is the full path, so GetSoundClip("x") and GetAudioClip("Sound/x")
            // share one cache entry.
            return GetAudioClip("Sound/" + id, logError);
        }

        public static AudioClip GetMusicClip(string id, bool logError = true) {
            return GetAudioClip("Music/" + id, logError);
        }

        #endregion

        #region CardArt

        public static Sprite GetCardArt(string id, bool logError = true) {
            return GetSprite("CardArt/" + id, logError);
        }

        #endregion

        // only Resources folder
        public static Shader GetShader(string id, bool logError = true) {
            // These two read only from Resources under Material/. The id alone is the cache key,
            // and the type suffix keeps a shader and a material with the same id apart.
            return GetOrSetCache(id, () => Resources.Load<Shader>($"Material/{id}"), logError);
        }

        public static Material GetMaterial(string id, bool logError = true) {
            return GetOrSetCache(id, () => Resources.Load<Material>($"Material/{id}"), logError);
        }

        public static Texture2D GetTexture2D(string path, bool logError = true) {
            // Load is called with logging off; a miss is reported once by GetOrSetCache using the
            // cache key, e.g. "Icons/a(Texture2D)".
            return GetOrSetCache(path, () => Load<Texture2D>(path, false), logError);
        }

        public static Sprite GetSprite(string path, bool logError = true) {
            return GetOrSetCache(path, () => Load<Sprite>(path, false), logError);
        }

        public static AudioClip GetAudioClip(string path, bool logError = true) {
            return GetOrSetCache(path, () => Load<AudioClip>(path, false), logError);
        }

        public static string GetText(string path, bool logError = true) {
            return GetOrSetCache(path, () => Load<string>(path, false), logError);
        }

        public static byte[] GetBytes(string path, bool logError = true) {
            return GetOrSetCache(path, () => Load<byte[]>(path, false), logError);
        }

        public static T GetPrefab<T>(string path, bool logError = true) where T : Component {
            // Returns null both when no prefab exists at path and when its root has no component
            // of type T.
            return GetPrefab(path, logError)?.GetComponent<T>();
        }

        public static Transform GetPrefab(string path, bool logError = true) {
            return GetPrefab(path, null, logError);
        }

        /// <summary>
        /// init runs only on a successful load and before the prefab is stored, so every later
        /// caller sees the already-initialized prefab.
        /// </summary>
        public static Transform GetPrefab(string path, Action<Transform> init, bool logError = true) {
            return GetOrSetCache(path, () => {
                var prefab = Load<Transform>(path, false);
                if (prefab) {
                    init?.Invoke(prefab);
                }

                return prefab;
            }, logError);
        }

        #region Database

        /// <summary>
        /// Each of these reads Database/{name}.csv through GetDbElemDict and is cached after the
        /// first access.
        /// </summary>
        public static DbElemDict<GameConfigInfo> GameConfigs => GetDbElemDict<GameConfigInfo>("GameConfig");

        public static DbElemDict<CardsetInfo> Cardsets => GetDbElemDict<CardsetInfo>("Cardset");

        public static DbElemDict<TesterInfo> Testers => GetDbElemDict<TesterInfo>("Tester");

        public static DbElemDict<StageInfo> Stages => GetDbElemDict<StageInfo>("Stage");

        public static DbElemDict<CardInfo> Cards => GetDbElemDict<CardInfo>("Card");

        public static DbElemDict<CardCommandInfo> CardCommands => GetDbElemDict<CardCommandInfo>("CardCommand");

        public static DbElemDict<CharacterInfo> Characters => GetDbElemDict<CharacterInfo>("Character");

        public static DbElemDict<DevlogInfo> Devlogs => GetDbElemDict<DevlogInfo>("Devlog");

        /// <summary>
        /// Each CSV row becomes a T through ToInfo. Rows whose id stays null after population are
        /// dropped, and for duplicate ids only the first row is kept, so ToDictionary cannot hit a
        /// duplicate key.
        /// </summary>
        public static DbElemDict<T> GetDbElemDict<T>(string dbName, bool logError = true) where T : ObjInfo, new() {
            return GetOrSetCache(dbName, () => new DbElemDict<T>(dbName, GetDatabase(dbName).Values
                .Select(x => ToInfo<T>(x))
                .Where(x => x.id != null)
                .GroupBy(x => x.id)
                .Select(x => x.First())
                .ToDictionary(x => x.id, x => x)), logError);
        }

        /// <summary>
        /// category is used only to build the error message for missing ids.
        /// </summary>
        public class DbElemDict<T> {
            public DbElemDict(string category, Dictionary<string, T> dict) {
                this.category = category;
                this.dict = dict;
            }

            public string category { get; private set; }

            public Dictionary<string, T> dict { get; private set; }

            /// <summary>
            /// A missing id logs "Invalid resource '{category}/{id}'" when logError is set and
            /// returns the lookup result unchanged.
            /// </summary>
            public T Get(string id, bool logError = true) {
                var obj = dict.TryGetValue(id);
                HandleInvalidAsset(logError, obj, category, id);
                return obj;
            }

            public IEnumerable<T> GetAll() {
                return dict.Values;
            }
        }

        /// <summary>
        /// Only characters with isMain set are kept; the array is computed once and cached.
        /// </summary>
        public static CharacterInfo[] GetSelectableCharacters() {
            return GetOrSetCache("selectableCharacters",
                () => Characters.GetAll().Where(x => x != null && x.isMain).ToArray());
        }

        /// <summary>
        /// Stages are grouped by section, then by part within each section, and each (section,
        /// part) pair becomes one LevelInfo. Both levels are ordered by TryParseInt of the key, so
        /// sections "2" and "10" come out as 2 then 10 rather than in string order. OrderBy is
        /// stable, so keys that parse to the same number keep their first-seen order.
        /// </summary>
        public static LevelInfo[] levels => GetOrSetCache(nameof(levels), () => Stages.GetAll().GroupBy(x => x.section).OrderBy(x => TryParseInt(x.Key)).SelectMany(sectionStages =>
            sectionStages.GroupBy(x => x.part).OrderBy(x => TryParseInt(x.Key)).Select(partStages => new LevelInfo {
                section = sectionStages.Key,
                part = partStages.Key,
                stages = partStages.ToArray(),
            })).ToArray());

        private static int TryParseInt(string str) {
            return CodeUtility.TryParseInt(str);
        }

        /// <summary>
        /// The raw row is kept in csvElement before Populate copies its columns into the same-named
        /// public fields.
        /// </summary>
        static T ToInfo<T>(CSVTableElement e) where T : ObjInfo, new() {
            var info = new T();
            info.csvElement = e;
            Populate(e.GetHeaderValuePairs(), info);
            return info;
        }

        /// <summary>
        /// Rows are keyed by their first cell. The result is null when the CSV cannot be loaded,
        /// and the ?. stops ToDictionary from running on a missing file.
        /// </summary>
        public static Dictionary<string, CSVTableElement> GetDatabase(string dbName, bool logError = true) {
            return GetOrSetCache(
                $"Database/{dbName}",
                () => LoadDatabaseElements(dbName, logError)?.ToDictionary(x => x.firstCell, x => x),
                logError);
        }

        /// <summary>
        /// Duplicate first cells keep only the first row, which lets GetDatabase and ResInfoDict
        /// store rows by first cell without duplicate-key failures.
        /// </summary>
        static IEnumerable<CSVTableElement> LoadDatabaseElements(string dbName, bool logError = true) {
            var content = Load<string>($"Database/{dbName}.csv", logError);
            if (content == null) return null;

            // UTF-8 byte order mark
            content = content.TrimStart('\uFEFF');
            var table = new CSVTable(content);
            return table.elements
                .GroupBy(x => x.firstCell)
                .Select(x => x.First());
        }

        #endregion

        /// <summary>
        /// Per-type map of public fields by name, filled on the first Populate for each type and
        /// never cleared, even by ClearCaches.
        /// </summary>
        static Dictionary<Type, Dictionary<string, FieldInfo>> fieldCaches = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        /// <summary>
        /// All types of the executing assembly keyed by full name, built once at class
        /// initialization; the scene and root-component scans search it.
        /// </summary>
        public static Dictionary<string, Type> types = Assembly.GetExecutingAssembly().GetTypes().ToDictionary(x => x.FullName, x => x);

        /// <summary>
        /// Columns with an empty name or empty value are skipped, leaving the field as it was, and
        /// columns with no matching field are ignored. Conversion uses Convert.ChangeType, so "3"
        /// into an int field gives 3. "abc" into an int throws; that error is logged, the field
        /// keeps its old value, and the remaining columns still run.
        /// </summary>
        public static void Populate(IEnumerable<KeyValuePair<string, string>> fieldValues, object obj) {
            var type = obj.GetType();
            var dict = fieldCaches.TryGetValue(type) ?? (fieldCaches[type] = type.GetFields().ToDictionary(x => x.Name, x => x));
            foreach (var header_value in fieldValues) {
                var name = header_value.Key;
                var value = header_value.Value;
                if (name.IsNullOrEmpty() || value.IsNullOrEmpty()) continue;
                var field = dict.TryGetValue(name);
                if (field == null) continue;
                try {
                    var newValue = Convert.ChangeType(value, field.FieldType);
                    field.SetValue(obj, newValue);
                } catch (Exception e) {
                    Debug.LogError($"Failed to Populate {name}:{value} to {obj}\n{e}");
                }
            }
        }

        #region Scene

        /// <summary>
        /// Covers every assembly type that Is reports as a GameScene. Ids are short type names, so
        /// two such types with the same name would make ToDictionary throw.
        /// </summary>
        public static Dictionary<string, SceneInfo> scenes => GetOrSetCache(nameof(scenes), () => types.Values
            .Where(x => x.Is(typeof(GameScene)))
            .Select(CreateSceneInfo)
            .ToDictionary(x => x.id, x => x));

        /// <summary>
        /// For a type named BattleScene this gives id "BattleScene" and resPath
        /// "Scene/BattleScene".
        /// </summary>
        static SceneInfo CreateSceneInfo(Type type) {
            var name = type.Name;
            return new SceneInfo() {
                id = name,
                resPath = $"Scene/{name}",
                sceneType = type
            };
        }

        /// <summary>
        /// Unlike the other lookups, a missing scene id is always logged.
        /// </summary>
        public static SceneInfo GetScene(string id) {
            var info = scenes.TryGetValue(id);
            HandleInvalidAsset(info, id);
            return info;
        }

        #endregion

        #region Entity

        /// <summary>
        /// This dictionary lives in an instance field rather than in caches, and it is built on
        /// first access. A fresh instance from ClearCaches starts with a null field, so it is
        /// rebuilt.
        /// </summary>
        public static ResInfoDict<EntityInfo> entities => GetResInfoDict("Entity", ref main.m_entities);
        ResInfoDict<EntityInfo> m_entities;

        /// <summary>
        /// Entries come from three sources applied in order: CSV rows, then types deriving from the
        /// root component type, then registered initers. Later sources update the info an earlier
        /// one created for the same id. Get can also add entries later for prefabs found at
        /// category/id.
        /// </summary>
        public class ResInfoDict<TInfo> where TInfo : EntityInfo, new() {
            readonly Dictionary<string, TInfo> dict;
            readonly string category;
            public ResInfoDict(string category) {
                dict = new Dictionary<string, TInfo>();
                this.category = category;

                // A missing CSV gives an empty sequence, so the dictionary then starts with no
                // rows.
                foreach (var e in LoadDatabaseElements(category, false) ?? Enumerable.Empty<CSVTableElement>()) {
                    var id = e.firstCell;
                    var info = CreateInfo(id);
                    info.csvElement = e;
                    Populate(e.GetHeaderValuePairs(), info);
                    dict[id] = info;
                }

                // The root component type is the first generic argument of TInfo's base type. If
                // that base is not generic, GenericTypeArguments is empty and the type scan is
                // skipped.
                var rootCompType = typeof(TInfo).BaseType?.GenericTypeArguments?.FirstOrDefault();
                if (rootCompType != null) {
                    // 将所有 RootComponent 的类建立 Info
                    foreach (var type in types.Values.Where(x => x.Is(rootCompType))) {
                        // The id is the short type name; only componentType is set, so CSV values
                        // already on a matching info are kept.
                        InitInfo(type.Name, type);
                    }
                }

                // 将所有 IEntityIniters 的方法建立 Info
                foreach (var x in EntityInitersBase.GetIniters(category)) {
                    // Initers run after the type scan, so an initer sees componentType already set
                    // for ids that match a component class.
                    InitInfo(x.Key, x.Value);
                }
            }

            /// <summary>
            /// After the initer runs, the info is stored again under info.id. If the initer changed
            /// the id, the info is reachable under both the old and the new key.
            /// </summary>
            internal void InitInfo(string id, Action<EntityInfo> initer) {
                var info = dict.GetOrSet(id, () => CreateInfo(id));
                initer(info);
                dict[info.id] = info;
            }

            internal void InitInfo(string id, Type type) {
                var info = dict.GetOrSet(id, () => CreateInfo(id));
                info.componentType = type;
                dict[info.id] = info;
            }

            /// <summary>
            /// For category "Entity" and id "Slime", resPath becomes "Entity/Slime".
            /// </summary>
            internal TInfo CreateInfo(string id) {
                var info = new TInfo();
                info.id = id;
                info.resPath = $"{category}/{id}";
                return info;
            }

            // works the same way as UnityEngine.Object.Instantiate
            public TInfo GetCloned(string id, bool logError = true) {
                // Any miss is logged by Get; a found entry is returned through Clone<TInfo>()
                // rather than as the stored object.
                var info = Get(id, typeof(Transform), logError);
                return info != null ? info.Clone<TInfo>() : null;
            }

            public TInfo Get(string id, bool logError = true) {
                return Get(id, typeof(Transform), logError);
            }

            /// <summary>
            /// An unknown id whose prefab exists at category/id gets a new entry with the given
            /// behaviourType, and that entry is stored. Later calls then return it whatever
            /// behaviourType they pass. The prefab probe itself is also cached in caches.
            /// </summary>
            public TInfo Get(string id, Type behaviourType, bool logError = true) {
                var info = dict.TryGetValue(id);
                var path = $"{category}/{id}";
                if (info == null && Res.GetPrefab(path, false)) {
                    info = dict[id] = new TInfo() { id = id, resPath = path, componentType = behaviourType };
                }

                HandleInvalidAsset(logError, info, $"{path}({behaviourType})");
                return info;
            }
        }

        #endregion

        #region Effect

        public static ResInfoDict<EffectInfo> effects
        {
            get => GetResInfoDict("Effect", ref main.m_effects);
        }

        ResInfoDict<EffectInfo> m_effects;

        #endregion

        static ResInfoDict<TInfo> GetResInfoDict<TInfo>(string category, ref ResInfoDict<TInfo> cache) where TInfo : EntityInfo, new() {
            // ??= builds the dictionary once per Res instance through the ref to main's field.
            return cache ??= new ResInfoDict<TInfo>(category);
        }

        // 阻塞式加载资源
        public static T Load<T>(string path, bool logError = false) {
            // Folder mode is off, so only exact-path candidates are tried. Enumeration is lazy and
            // FirstOrDefault stops at the first non-null result, so package files win over
            // Resources, and the Builtin package is tried first on desktop.
            var obj = _LoadAll<T>(path, false).FirstOrDefault(x => x != null);
            HandleInvalidAsset(logError, obj, $"{path}({typeof(T).Name})");
            return obj;
        }

        /// <summary>
        /// In folder mode, every file under path in each package is loaded, followed by every
        /// Resources asset under path.
        /// </summary>
        public static IEnumerable<T> LoadAll<T>(string path) {
            return _LoadAll<T>(path);
        }

        private static IEnumerable<T> _LoadAll<T>(string path, bool allowFolder = true) {
            // Null objects become default(T), which Load's non-null filter then skips.
            return _LoadAll(typeof(T), allowFolder, path).Select(x => x != null ? (T)x : default);
        }

        // 支持 Sprite, Texture2D, AudioClip, Transform, Text, byte[] 的加载
        private static IEnumerable<object> _LoadAll(Type type, bool allowFolder, string path) {
            // The switch matches Type.Name, so typeof(byte[]) appears as "Byte[]" and
            // typeof(string) as "String". Byte[] passes no extension list, so only the bare path
            // is tried in single-file mode.
            switch (type.Name) {
                case "Sprite":
                    return LoadAllAssets(path, allowFolder, Asset.spriteExts).Select(x => x.LoadSprite());
                case "Texture2D":
                    return LoadAllAssets(path, allowFolder, Asset.textureExts).Select(x => x.LoadTexture2D());
                case "AudioClip":
                    return LoadAllAssets(path, allowFolder, Asset.audioClipExts).Select(x => x.LoadAudioClip());
                case "Transform":
                    return LoadAllAssets(path, allowFolder, Asset.prefabExts).Select(x => x.LoadOrCreateRuntimePrefab(GetRuntimePrefabParent(path)));
                case "Byte[]":
                    return LoadAllAssets(path, allowFolder).Select(x => x.LoadBytes());
                case "String":
                    return LoadAllAssets(path, allowFolder, Asset.textExts).Select(x => x.LoadText());
            }

            return default;
        }

        /// <summary>
        /// For path "CardArt/a" with folders off, the order is: Packages/{first}/CardArt/a with
        /// each extension in turn, then the bare path, then the same for each later package, and
        /// finally the Resources asset "CardArt/a". Folder mode ignores exts and yields every file
        /// found recursively.
        /// </summary>
        static IEnumerable<Asset> LoadAllAssets(string path, bool allowFolder, string[] exts = null) {
            if (!path.IsNullOrEmpty()) {
                var packages = streamingPackageNames;
                for (var i = 0; i < packages.Length; i++) {
                    var fullPath = packageGroupFolder + "/" + packages[i] + "/" + path;
                    if (allowFolder) {
                        if (Directory.Exists(fullPath)) {
                            var files = GetFiles(fullPath);
                            for (var j = 0; j < files.Length; j++) {
                                yield return Asset.CreateForLocalFile(files[j]);
                            }
                        }
                    } else {
                        if (exts != null) {
                            for (var j = 0; j < exts.Length; j++) {
                                yield return Asset.CreateForLocalFile(fullPath + exts[j]);
                            }
                        }

                        yield return Asset.CreateForLocalFile(fullPath);
                    }
                }
            }

            // 假设 path 是 UnityWeb 包里的资源
            if (!allowFolder) {
                yield return Asset.CreateForUnityAsset(path);
            } else {
                // Folder mode returns every Resources asset under path, each wrapped as an Asset.
                var assets = Resources.LoadAll(path);
                for (var i = 0; i < assets.Length; i++) {
                    yield return Asset.CreateForUnityAsset(assets[i]);
                }
            }
        }

        static string[] GetFiles(string fullFolderPath, string searchPattern = null) {
            // With no pattern, all files in every subfolder are returned.
            return searchPattern == null ? Directory.GetFiles(fullFolderPath, "*.*", SearchOption.AllDirectories) : Directory.GetFiles(fullFolderPath, searchPattern, SearchOption.AllDirectories);
        }


        // 加载 runtime asset 会实例化到此 xx/Prefabs/{loadPath} 路径下
        static Transform GetRuntimePrefabParent(string path) {
            // For path "Effect/Fire", the parent is a child of the Prefabs group found or created
            // from Path.GetDirectoryName, here "Effect".
            return runtimePrefabGroup.FindOrCreateChildGameObject<Transform>(Path.GetDirectoryName(path));
        }

        public static string packageGroupFolder => UnityEngine.Application.streamingAssetsPath + "/Packages";

        static string[] streamingPackageNames => GetOrSetCache(nameof(streamingPackageNames), () => {
            // On Android and iOS the package list is fixed to Builtin without listing any
            // directory. Elsewhere every subfolder is used, with Builtin sorted first; the others
            // keep the order GetDirectories returned. A missing Packages folder leaves only
            // Resources.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                return new[] { "Builtin" };
            } else {
                if (!Directory.Exists(packageGroupFolder)) return new string[0];
                return Directory.GetDirectories(packageGroupFolder).Select(x => Path.GetFileName(x)).OrderBy(x => x == "Builtin" ? 0 : 1).ToArray();
            }
        });

        #region Helper Methods

        private static void HandleInvalidAsset(bool logError, object obj, string category, string id) {
            // Used by DbElemDict, whose messages read "category/id".
            if (logError && obj == null) Debug.LogErrorFormat("Invalid resource '{0}/{1}'", category, id);
        }

        private static void HandleInvalidAsset(object obj, string path) {
            HandleInvalidAsset(true, obj, path);
        }

        private static void HandleInvalidAsset(bool logError, object obj, string path) {
            if (logError && obj == null) Debug.LogErrorFormat("Invalid resource '{0}'", path);
        }

        public static void WriteText(string packageName, string path, string contents) {
            // Cached entries are not updated, so text already read from this file keeps its old
            // value until ClearCaches. File.WriteAllText throws if the package subfolder does not
            // exist.
            File.WriteAllText(packageGroupFolder + "/" + packageName + "/" + path, contents);
        }

        #endregion

        static T GetOrSetCache<T>(string cacheId, Func<T> init, bool logError = true) {
            // GetSprite("CardArt/a") becomes the key "CardArt/a(Sprite)". A null result is stored
            // but treated as a miss, so a missing asset is reloaded and logged again on every
            // call.
            cacheId = $"{cacheId}({typeof(T).Name})";
            var cached = main.caches.TryGetValue(cacheId);
            var cache = cached != null ? (T)cached : default;
            if (cache == null) {
                var newCache = init();
                main.caches[cacheId] = newCache;
                cache = newCache;
            }

            HandleInvalidAsset(logError, cache, cacheId);
            return cache;
        }

        public static void ClearCaches() {
            // main must have a parent, because the replacement Res is created as a new child of
            // that parent and must set main again in its own Awake. The runtime Prefabs group is
            // destroyed along with the old object. The static fieldCaches and types are kept.
            var parent = main.transform.parent;
            DestroyImmediate(main.gameObject);
            parent.CreateChildGameObject<Res>();
        }
    }
}
