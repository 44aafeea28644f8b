/*
 * Plays sprite animations on a SpriteRenderer or UI Image, and builds those animations from
 * Aseprite file bytes. LoadAse parses the file and picks one of three modes. A layer named @UI or
 * @ImportLayers gives a hierarchy of child objects, one per layer. Several frames or any frame tag
 * give one animation per tag. Otherwise a single frame is sliced into sprites inside an _Atlas
 * animation. Playback hands the chosen SpriteAnimation this component's frame callback, and Update
 * advances it by Time.deltaTime unless paused.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace GameCore
{
    public class SpriteAnimator : MonoBehaviour, ITimeline
    {
        /// <summary>
        /// Serialized but hidden; OnEnable uses it to find the animation to resume, and
        /// Play(string) compares against it to avoid restarting the same name.
        /// </summary>
        [HideInInspector] public string playingAnimationName;
        public List<SpriteAnimation> animations;

        public SpriteAnimation playingAnimation { get; private set; }
        public bool isPlaying => playingAnimation != null && !paused;

        /// <summary>
        /// Setting time writes it to the playing animation and then runs Update at once, which
        /// advances it by Time.deltaTime, or by zero while paused.
        /// </summary>
        public float time { get { return playingAnimation == null ? 0 : playingAnimation.time; } set { if (playingAnimation != null) playingAnimation.time = value; Update(); } }
        public float duration { get { return playingAnimation == null ? 0 : playingAnimation.duration; } }
       
        /// <summary>
        /// Set by Stop and cleared by Play(); while true, Update passes a zero delta, so the
        /// current frame stays.
        /// </summary>
        public bool paused { get; private set; }

        public SpriteRenderer sr { get; set; }
        public Image image { get; set; }

        /// <summary>
        /// When true, becoming invisible disables the component and becoming visible enables it
        /// again, which through OnEnable restarts the playing animation from time zero.
        /// </summary>
        public bool allowCulling { get; set; }
        public bool imageUseNativeRect { get; set; }

        public const string atlasAnimName = "_Atlas";

        public List<SpriteAnimation> GetAnimations()
        {
            return this.animations;
        }

        void OnBecameVisible()
        {
            if (allowCulling)
                enabled = true;
        }

        void OnBecameInvisible()
        {
            if (allowCulling)
                enabled = false;
        }

        void Start()
        {
            CacheComponents();
        }

        /// <summary>
        /// A SpriteRenderer wins over an Image: the Image is looked up only when neither is set
        /// yet, and values already assigned through the properties are kept.
        /// </summary>
        void CacheComponents()
        {
            if (!sr)
                sr = GetComponent<SpriteRenderer>();
            if (!sr && !image)
                image = GetComponent<Image>();
        }

        void OnEnable()
        {
            // Re-finds the animation by name, falls back to the one Elem picks from the list, and
            // restarts it through Playback, which ignores null.
            if (playingAnimationName != null)
                playingAnimation = FindAnimation(playingAnimationName);
            if (animations != null)
                Playback(playingAnimation != null ? playingAnimation : animations.Elem());
        }
        void OnDisable()
        {

        }

        /// <summary>
        /// A name equal to the one already playing does nothing, so calling this every frame does
        /// not restart the animation; Playback forces a restart.
        /// </summary>
        public void Play(string animName)
        {
            if (playingAnimationName == animName)
                return;
            Playback(animName);
        }

        public void Play(SpriteAnimation anim)
        {
            if (anim == null || anim.frames == null)
                return;
            if (playingAnimation == anim)
                return;
            Playback(anim);
        }

        public void Playback(string animName)
        {
            var anim = FindAnimation(animName);
            if (anim == null || anim.frames == null)
                return;

            Playback(anim);
        }

        /// <summary>
        /// Always restarts. playingAnimation is assigned before time is set, so the time setter
        /// targets the new animation. The animation is then reset to zero, and only afterwards gets
        /// this animator's frame and command callbacks.
        /// </summary>
        public void Playback(SpriteAnimation anim)
        {
            if (anim == null || anim.frames == null)
                return;

            playingAnimationName = anim.name;
            playingAnimation = anim;
            time = 0;

            anim.Reset();
            playingAnimation.time = 0f;

            playingAnimation.processFrame = ProcessFrame;
            playingAnimation.invokeFrameCommand = InvokeCommand;
        }

        public bool IsPlaying(string animName)
        {
            return playingAnimationName == animName;
        }

        /// <summary>
        /// Same as FindAnimation, but logs a warning when nothing matches.
        /// </summary>
        public SpriteAnimation GetAnimation(string animName)
        {
            var anim = this.FindAnimation(animName);
            if (anim == null)
            {   
                Debug.LogWarningFormat("Could not find animation by name '{0}'", animName);
                return null;
            }
            return anim;
        }

        /// <summary>
        /// Linear search; with duplicate names the first in the list wins, and a null list gives
        /// null.
        /// </summary>
        public SpriteAnimation FindAnimation(string animName)
        {
            if (this.animations == null)
                return null;
            for (int i = 0; i < this.animations.Count; i++)
            {
                var anim = this.animations[i];
                if (anim.name == animName)
                {
                    return anim;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the current frame's sprite without advancing time; it first starts animations[0]
        /// when nothing is playing, and caches the renderer in case Start has not run yet.
        /// </summary>
        public void Evaluate()
        {
            if (playingAnimation == null && animations != null && animations.Count > 0) Play(animations[0]);

            CacheComponents();
            if (playingAnimation != null)
                ProcessFrame(playingAnimation.currentFrame);
        }

        void Update()
        {
            var anim = playingAnimation;
            if (anim == null)
                return;

            var dt = !paused ? Time.deltaTime : 0;
            anim.Update(dt);
        }

        void ProcessFrame(SpriteAnimationFrame frame)
        {
            SetSprite(frame?.sprite);
        }

        void InvokeCommand(SpriteAnimationFrame frame, Command command)
        {
        }

        void SetSprite(Sprite sprite)
        {
            if (sr)
            {
                sr.sprite = sprite;
            }
            else if (image)
            {
                image.sprite = sprite;
                if (imageUseNativeRect && sprite)
                {
                    // Converts the pixel pivot into the 0..1 range that RectTransform uses, e.g.
                    // pivot (16,8) on a 32x16 sprite gives (0.5,0.5).
                    image.rectTransform.pivot = sprite.pivot / new Vector2(sprite.rect.width, sprite.rect.height);
                    image.SetNativeSize();
                }
            }
        }

        /// <summary>
        /// Only pauses: the animation, its time and the shown frame are kept, and Play() resumes
        /// from there.
        /// </summary>
        public void Stop()
        {
            paused = true;
        }

        /// <summary>
        /// Play(playingAnimation) returns early because that animation is already playing, so this
        /// resumes instead of restarting.
        /// </summary>
        public void Play()
        {
            paused = false;
            Play(playingAnimation);
        }

        public void LoadAse(byte[] bytes, int pixelsPerUnit = 100)
        {
            var aseFile = Aseprite.ASEParser.Parse(bytes);
            // Bytes that fail to parse leave the animator unchanged.
            if (aseFile == null) return;

            var size = new Rect(0, 0, aseFile.width, aseFile.height);
            var pivot = Vector2.one * 0.5f;
            var border = Vector4.zero;
            var isUI = aseFile.layers.FirstOrDefault((x) => x.layerName == "@UI") != null;
            // A layer named @UI makes the predicate true for every layer, so UI mode always
            // implies import-layers mode; @ImportLayers alone gives SpriteRenderer children.
            var importLayersMode = aseFile.layers.FirstOrDefault((x) =>  isUI || x.layerName == "@ImportLayers") != null;

            if (importLayersMode)
            {
                // In this mode sprites are keyed by cel, one per layer image, and all of them also
                // go into a single Layers animation.
                var atlasBuilded = AtlasGenerator.GenerateAtlas(aseFile, pivot, pixelsPerUnit, importLayersMode);
                var sprites = atlasBuilded.sprites;

                var anim = this.AddAnimation("Layers");
                anim.SetFrames(sprites.Select(x => new SpriteAnimationFrame { sprite = x.Value }).ToList());

                var t = this.transform;
                // Sorted by layer index, so i, which becomes sortingOrder below, rises with the
                // index and later layers draw above earlier ones.
                aseFile.layers.Sort((a, b) => a.index > b.index ? 1 : -1);

                // NOTE: can not handle layerGroup features
                // layerGroup cell can only be handled because layerGroup is 1hierarchy parent
                var childs = new List<KeyValuePair<Transform, int>>();

                // A child is created for every layer of every frame, so a file with 3 frames and 4
                // layers gives 12 children.
                foreach (var f in aseFile.frames)
                {
                    for (int i = 0; i < aseFile.layers.Count; i++)
                    {
                        var l = aseFile.layers[i];
                        var cel = f.cels.TryGetValue(l.index);
                        Transform child = null;
                        if (cel != null)
                        {
                            var sprite = sprites.TryGetValue(cel);
                            // but left top is (0,0)
                            var x = cel.x - aseFile.width * 0.5f + cel.width * pivot.x;
                            var y = cel.y - aseFile.height * 0.5f + cel.height * pivot.y;
                            y = aseFile.height - y - aseFile.height;
                            var pos = new Vector2(x, y);

                            if (isUI)
                            {
                                var go = t.CreateChildGameObject<Image>();
                                go.transform.localPosition = pos;
                                go.sprite = sprite;
                                go.SetNativeSize();
                                child = go.transform;
                            }
                            else
                            {
                                var go = t.CreateChildGameObject<SpriteRenderer>();
                                // SpriteRenderer children are placed in world units, so pixel
                                // positions are divided by pixelsPerUnit; the UI children above
                                // stay in pixels.
                                go.transform.localPosition = pos / pixelsPerUnit;
                                go.sprite = sprite;
                                go.sortingOrder = i;
                                child = go.transform;
                            }

                            child.name = l.layerName;
                            // Hidden Aseprite layers become inactive objects rather than being
                            // skipped.
                            child.gameObject.SetActive(l.visible);
                        }
                        else
                        {
                            // A layer with no cel in this frame still gets an empty transform, so
                            // deeper layers have something to be parented to.
                            var go = t.CreateChildGameObject<Transform>();
                            child = go.transform;
                            child.name = l.layerName;
                        }

                        childs.Add(new KeyValuePair<Transform, int>(child, l.childLevel));
                    }
                }

                // naive way to find layerGroup transform. start from 0 childLevel needed
                foreach (var kv in childs)
                {
                    // Each child is parented to the last entry at or before it whose childLevel is
                    // one lower, or to this transform when there is none. E.g. levels 0, 1, 1, 0
                    // put both level-1 children under the first level-0 child. Because the search
                    // only looks backwards, a group must come before its members in the list.
                    kv.Key.SetParent(childs.Take(childs.IndexOf(kv) + 1).LastOrDefault((x) => x.Value == kv.Value - 1).Key ?? t);
                }
            }
            else
            {
                var frame0 = aseFile.frames.GetElement(0);
                // Several frames or any frame tag mean an animated sprite; a single untagged frame
                // falls to the slice-atlas branch.
                if (aseFile.frames.Count > 1 || aseFile.frameTags.Count > 0)
                {
                    // Only the first slice of frame 0 shapes every sprite: its bounds set the
                    // size, its centre the nine-slice border, and its pivot the sprite pivot.
                    var slice = frame0.slices.GetElement(0);
                    if (slice != null)
                    {
                        var bounds = slice.keys[0].bounds;
                        size = bounds == null ? default(Rect) : new Rect(bounds.x, bounds.y, bounds.w, bounds.h);
                        if (slice.keys[0].center != null)
                        {
                            // The border uses Sprite order left, bottom, right, top; e.g. bounds
                            // 32x32 with centre x 2, y 6, w 20, h 16 give (2, 10, 10, 6).
                            border = new Vector4(
                                slice.keys[0].center.x,
                                slice.keys[0].bounds.h - slice.keys[0].center.y - slice.keys[0].center.h,
                                slice.keys[0].bounds.w - slice.keys[0].center.w - slice.keys[0].center.x,
                                slice.keys[0].center.y);
                        }
                        if (slice.keys[0].pivot != null)
                        {
                            pivot = new Vector2(
                                slice.keys[0].pivot.x / size.width,
                                slice.keys[0].pivot.y / size.height);
                        }
                    }

                    // The pivot's y is measured from the top, while Unity pivots measure up from
                    // the bottom, so 0.25 becomes 0.75; the default 0.5 is unchanged.
                    pivot.y = 1f - pivot.y;
                    var atlasBuilded = AtlasGenerator.GenerateAtlas(aseFile, pivot, pixelsPerUnit, importLayersMode, border);
                    var sprites = atlasBuilded.sprites;

                    var frameTags = aseFile.frameTags.ToList();
                    // Without tags the whole file becomes one Default animation, which IsAnimLoop
                    // makes looping.
                    if (frameTags.Count == 0) frameTags.Add(new Aseprite.FrameTag { name = "Default", from = 0, to = aseFile.frames.Count - 1 });

                    var prevLayerIndex = -1;
                    foreach (var ftag in frameTags)
                    {
                        // A tag like "Attack#l" gives the name Attack and the parameters l;
                        // without a '#' the parameters are empty.
                        var name_cmd = ftag.name.Split('#');
                        var animName = name_cmd[0];
                        var animParams = name_cmd.GetElement(1) ?? "";

                        var anim = new SpriteAnimation();
                        anim.name = animName;
                        anim.loop = IsAnimLoop(anim.name, animParams);
                        for (int i = ftag.from; i <= ftag.to; i++)
                        {
                            var frame = aseFile.frames[i];

                            string code = null;

                            foreach (var cel in frame.cels.Values)
                            {
                                var layer = aseFile.layers.Find((x) => x.index == cel.layerIndex);
                                if (layer.layerName.StartsWith("@") && prevLayerIndex != layer.index)
                                {
                                    var commands = layer.layerName.Remove(0, 1).Split(';');
                                    foreach (var args in commands)
                                    {
                                        var r = new Rect(cel.x, aseFile.height - cel.y - cel.height, cel.width, cel.height);
                                        r.position -= Vector2.Scale(pivot, new Vector2(aseFile.width, aseFile.height));
                                    }
                                    prevLayerIndex = layer.index;
                                }

                                // When several cels carry user data, the last one iterated
                                // supplies the frame's code.
                                if (cel.userData != null)
                                    code = cel.userData;
                            }

                            // In this mode sprites are keyed by frame, one sprite per whole frame.
                            var sprite = sprites.TryGetValue(frame);
                            // Frame durations are in milliseconds, so 100 becomes 0.1 seconds.
                            var aniFrame = new SpriteAnimationFrame
                            {
                                sprite = sprite,
                                duration = frame.duration / 1000f,
                                code = code
                            };

                            anim.frames.Add(aniFrame);
                        }

                        // Tag animations are added after any already in the list, so loading twice
                        // adds them twice.
                        if (animations == null) animations = new List<SpriteAnimation>();
                        animations.Add(anim);
                    }
                }
                else
                {
                    // Single untagged frame: a texture is built from the file, and every slice of
                    // frame 0 is cut from it into one or more sprites.
                    aseFile.FlipY();
                    var tex = aseFile.CreateTexture();
                    // atlas slice
                    foreach (var s in frame0.slices)
                    {
                        Aseprite.Slice.Rect r = s.keys[0].bounds; // could be null
                        Aseprite.Slice.Rect b = s.keys[0].center;
                        Aseprite.Slice.Vector2 p = s.keys[0].pivot;

                        Rect frame = default;
                        if (r != null)
                        {
                            frame.xMin = r.x;
                            frame.yMin = r.y;
                            frame.width = r.w;
                            frame.height = r.h;
                        }

                        var sliceBorder = Vector4.zero;
                        if (b != null)
                        {
                            sliceBorder.x = b.x;
                            sliceBorder.y = r.h - b.y - b.h;
                            sliceBorder.z = r.w - b.w - b.x;
                            sliceBorder.w = b.y;
                        }

                        var slicePivot = Vector2.one * 0.5f;
                        if (p != null)
                        {
                            // Converts the pixel pivot to a fraction, e.g. pivot (8, 4) on a 16x8
                            // slice gives (0.5, 0.5).
                            slicePivot = new Vector2(p.x / frame.width, p.y / frame.height);
                        }

                        var name_cmd = s.name.Split('#');
                        var name = name_cmd.GetElement(0);
                        var cols = 1;
                        var rows = 1;
                        var indexOffset = 0;
                        if (name_cmd.Length == 2)
                        {
                            // Slice names encode a grid after '#': "tile#8+4x2" gives offset 8, 4
                            // columns and 2 rows, so sprites tile8 to tile15; anything after '$'
                            // is dropped. Counts that fail to parse or are zero become 1, since
                            // TryParse writes 0 on failure.
                            var idxs = name_cmd[1].Split('$')[0].Split('x');
                            var colsRows = idxs[0];
                            var colsStart = idxs[0].Split('+'); // colsStart = 0+16 to 16
                            if (colsStart.Length == 2)
                            {
                                int.TryParse(colsStart[0], out indexOffset);
                                colsRows = colsStart[1];
                            }
                            int.TryParse(colsRows, out cols);
                            if (cols <= 0) cols = 1;
                            int.TryParse(idxs.GetElement(1), out rows);
                            if (rows <= 0) rows = 1;
                        }

                        var nameWithoutCommands = name_cmd[0];
                        // if it has 'x' grid layout then create grid layout sprites
                        var total = cols * rows;
                        for (int j = 0; j < total; j++)
                        {
                            var rr = frame;
                            rr.width = frame.width / cols;
                            rr.height = frame.height / rows;
                            rr.x = frame.x + rr.width * (j % cols);
                            // Cells are numbered left to right from the top row: for 2x2 cells in
                            // a slice 32 pixels high, j 0 and 1 sit at y + 16 and j 2 and 3 at y +
                            // 0.
                            rr.y = frame.y + rr.height * (rows - j / cols - 1);

                            var pp = slicePivot;
                            if (p != null)
                            {
                                // The same pixel pivot is reused inside each cell, e.g. p.x 8 in a
                                // 32-wide slice split into 2 columns gives 8 / 16 = 0.5.
                                pp.x = p.x / (frame.width / cols);
                                pp.y = p.y / (frame.height / rows);
                            }

                            var indexSpriteId = nameWithoutCommands;
                            if (total > 1)
                                indexSpriteId += indexOffset + j;

                            var sprite = Sprite.Create(tex, rr, pp, pixelsPerUnit, 0, SpriteMeshType.FullRect, sliceBorder);
                            // Grids of more than one cell get the offset index as a suffix.
                            sprite.name = indexSpriteId;
                            // Every slice sprite goes into the animation Elem picks from the list,
                            // or into a new _Atlas animation when that gives null.
                            var anim = animations?.Elem();
                            if (anim == null)
                                anim = AddAnimation(atlasAnimName);
                            if (anim.frames == null)
                                anim.frames = new List<SpriteAnimationFrame>();
                            anim.frames.Add(new SpriteAnimationFrame { sprite = sprite });

                        }
                    }
                }
            }
        }

        public Sprite GetFirstAnimationFrameSprite()
        {
            return animations?.Elem()?.frames?.Elem()?.sprite;
        }

        public SpriteAnimation AddAnimation(string animName)
        {
            if (animations == null)
                animations = new List<SpriteAnimation>();
            var a = new SpriteAnimation { name = animName };
            animations.Add(a);
            return a;
        }

        /// <summary>
        /// Looping is chosen by words such as Idle, Walk or Run found anywhere in the name,
        /// ignoring case, or by the parameters: any parameter text containing an l, such as "l" or
        /// "loop", loops.
        /// </summary>
        private bool IsAnimLoop(string animName, string parameters)
        {
            return
                animName.ContainsIgnoreCase("Default") ||
                animName.ContainsIgnoreCase("Idle") ||
                animName.ContainsIgnoreCase("Move") ||
                animName.ContainsIgnoreCase("Walk") ||
                animName.ContainsIgnoreCase("Run") ||
                animName.ContainsIgnoreCase("Say") ||
                animName.ContainsIgnoreCase("Interact") ||
                parameters.ContainsIgnoreCase("l") ||
                parameters.ContainsIgnoreCase("loop");
        }
    }
}
