/*
 * Loads one asset as a prefab, sprite, texture, audio clip, text or bytes, and also writes or
 * deletes it on disk. An asset comes from one of three sources. It may be an object handed in
 * directly, in which case path is null. It may be a Resources entry looked up by its path without
 * the extension. Otherwise it is a URL fetched synchronously through SendWWW. LoadSprite sends
 * .ase files through LoadOrCreateRuntimePrefab, which reads LoadBytes and fills a SpriteAnimator.
 * Other image files go through LoadTexture2D instead.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using System.IO;
using System;

namespace GameCore
{
    public class Asset
    {
        public string path;
        /// <summary>
        /// Set only by CreateForUnityAsset(Object); every loader treats a Unity asset with a null
        /// path as meaning this object is used instead of Resources.Load.
        /// </summary>
        Object loadedRes;
        
        // readonly properties
        public string ext => Path.GetExtension(path);
        /// <summary>
        /// Resources.Load takes paths without an extension, so "Sprites/hero.png" becomes
        /// "Sprites/hero" for each Resources lookup below.
        /// </summary>
        public string pathNoExt => Path.ChangeExtension(path, null);
        public string url => GetUrl();
        string GetUrl()
        {
            if (!isLocalFile || path.Contains("file://"))
                return path;
            return "file://" + path;
        }

        // The file name without extension
        public string name => Path.GetFileNameWithoutExtension(path);
        public string nameWithExt => Path.GetFileName(path);

        public int pixelsPerUnit = 100;

        public bool isLocalFile { get; private set; }
        public bool isUnityAsset { get; private set; }
        public bool isNetworkAsset { get; private set; }

        /// <summary>
        /// Private, so an asset comes only from the factories, each of which sets one source flag.
        /// </summary>
        Asset(string path)
        {
            this.path = path;
        }

        public static Asset CreateForLocalFile(string path)
        {
            return new Asset(path) { isLocalFile = true };
        }

        public static Asset CreateForUnityAsset(string path)
        {
            return new Asset(path) { isUnityAsset = true };
        }

        public static Asset CreateForUnityAsset(Object loadedRes)
        {
            return new Asset(null) { isUnityAsset = true, loadedRes = loadedRes };
        }

        //=================================================
        // spriteExts
        //=================================================
        public static string[] spriteExts = new[] { ".ase", ".png", ".jpg"};
        /// <summary>
        /// Extensions keep the leading dot that Path.GetExtension returns; the checks against ext
        /// below are case-sensitive, so ".ASE" is not treated as an Aseprite file.
        /// </summary>
        public static string[] textureExts = new[] { ".ase", ".png", ".jpg"};
        public static string[] textExts = new[] { ".txt", ".lua", ".csv", ".alivescript", ".json", ".ason" };
        public static string[] audioClipExts = new[] { ".wav", ".ogg", ".mp3" };
        public static string[] prefabExts = new[] { ".ase" };

        /// <summary>
        /// Unity assets return the loaded or Resources object's transform without instantiating it.
        /// Otherwise the bytes are fetched, and only an .ase file gives a result: a new child of
        /// parent, named after the file, with a SpriteRenderer and a SpriteAnimator filled by
        /// LoadAse. Any other extension, or a failed load, returns null.
        /// </summary>
        public Transform LoadOrCreateRuntimePrefab(Transform parent = null)
        {
            if(isUnityAsset)
            {
                if (path == null)
                    return (this.loadedRes as GameObject)?.transform;
                return Resources.Load<Transform>(pathNoExt);
            }

            Transform prefab = null;
            var bytes = LoadBytes();
            if(bytes != null)
            {
                if (ext == ".ase")
                {
                   prefab= parent.CreateChildGameObject<Transform>();
                   prefab.name = name;

                    prefab.AddComponent<SpriteRenderer>();

                    var comp = prefab.AddComponent<SpriteAnimator>();
                    comp.LoadAse(bytes, pixelsPerUnit);
                }
            }

            return prefab;
        }

        static T InstantiatePrefab<T>( T obj, Transform parent) where T:Component
        {
            return Object.Instantiate(obj, parent);
        }

        /// <summary>
        /// An .ase file goes through LoadOrCreateRuntimePrefab; any other file is decoded by
        /// LoadTexture2D and turned into a sprite, and a failed load gives null.
        /// </summary>
        public Sprite LoadSprite()
        {
            if(isUnityAsset)
            {
                if (path == null)
                    return this.loadedRes as Sprite;
                return Resources.Load<Sprite>(pathNoExt);
            }

            if (ext == ".ase")
            {
                // Builds a whole object just to read the animator's first frame sprite; the object
                // goes once it is read.
                var prefab = LoadOrCreateRuntimePrefab()?.GetComponent<SpriteAnimator>();
                if (prefab == null)
                {
                    return null;
                }
                Object.Destroy(prefab.gameObject);
                return prefab.GetFirstAnimationFrameSprite();

            }

            var texture = LoadTexture2D();
            if (!texture)
                return null;

            return texture.ToSprite();
        }

        public UnityEngine.Texture2D LoadTexture2D()
        {
            if (isUnityAsset)
            {
                if (path == null)
                    return this.loadedRes as Texture2D;
                return Resources.Load<Texture2D>(pathNoExt);
            }

            var bytes = LoadBytes();
            if (bytes == null)
                return null;

            // Starts at 1x1 because LoadImage resizes the texture to the decoded image; point
            // filtering keeps pixel art sharp.
            var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, true);
            tex.LoadImage(bytes);
            tex.filterMode = FilterMode.Point;
            tex.mipMapBias = 0;
            return tex;
        }

        public AudioClip LoadAudioClip()
        {
            if(isUnityAsset)
            {
                if (path == null)
                    return this.loadedRes as AudioClip;
                return Resources.Load<AudioClip>(pathNoExt);
            }

            // Unknown extensions fall back to WAV.
            var type = AudioType.WAV;
            switch (ext)
            {
                case ".wav": type = AudioType.WAV; break;
                case ".ogg": type = AudioType.OGGVORBIS; break;
                case ".mp3": type = AudioType.MPEG; break;
            }
            using (var www = SendWWW(() => UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(url, type)))
            {
                var d = www?.downloadHandler as UnityEngine.Networking.DownloadHandlerAudioClip;
                return d?.audioClip;
            }
        }

        public string LoadText()
        {
            if(isUnityAsset)
            {
                // A TextAsset is tried first, then a GameTextAsset; the result is null when the
                // object is neither.
                if (path == null)
                    return (this.loadedRes as TextAsset)?.text ?? (this.loadedRes as GameTextAsset)?.text;
                return Resources.Load<TextAsset>(pathNoExt)?.text ?? Resources.Load<GameTextAsset>(pathNoExt)?.text;
            }

            using (var www = SendWWW(() => UnityEngine.Networking.UnityWebRequest.Get(url)))
            {
                if (www == null)
                    return null;
                return www.downloadHandler.text;
            }
        }

        public byte[] LoadBytes()
        {
            if(isUnityAsset)
            {
                if (path == null)
                    return (this.loadedRes as TextAsset)?.bytes ?? (this.loadedRes as BytesAsset)?.bytes;
                return Resources.Load<TextAsset>(pathNoExt)?.bytes ?? Resources.Load<BytesAsset>(pathNoExt)?.bytes;
            }

            using (var www = SendWWW(()=>UnityEngine.Networking.UnityWebRequest.Get(url)))
            {
                if (www == null)
                    return null;
                return www.downloadHandler.data;

            }
        }

        /// <summary>
        /// Runs a request to completion on the calling thread: it starts the request and spins
        /// until isDone, so the caller blocks for the whole transfer. On error the request is
        /// disposed and null is returned; otherwise the caller owns it and must dispose it, which
        /// each caller here does with using.
        /// </summary>
        UnityEngine.Networking.UnityWebRequest SendWWW(Func<UnityEngine.Networking.UnityWebRequest> method)
        {
            var loader = method.Invoke();
            loader.SendWebRequest();
            while(!loader.isDone)
            {
            }

            if (!loader.error.IsNullOrEmpty())
            {
                loader.Dispose();
                return null;
            }
            return loader;
        }

        public void WriteAllText(string text)
        {
            // Missing parent folders are created first, so writing into a new subfolder works.
            var dir = Path.GetDirectoryName(path);
            if(!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(path, text);
        }

        public void WriteAllBytes(byte[] bytes)
        {
            // Unlike WriteAllText, this creates no folder, so the directory must already exist.
            File.WriteAllBytes(path, bytes);
        }

        public void DeleteFile()
        {
            // A missing file is skipped, so deleting twice does nothing the second time.
            if(File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

}
