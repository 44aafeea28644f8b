/*
 * Exercises small Unity helper components and extension methods on objects built inside each test.
 * It covers transform followers and repeaters, state set on enable, selection or mouse hits,
 * singletons cleared on quit, particle turning, and 2D trigger and collision relays. It also
 * covers sweep detectors, camera copying and clamping, spline drawing, singleton scene loading,
 * entity reloading, and UI, collider and sprite helpers. Each test builds its objects, advances
 * the frame loop with Run and then checks the resulting transforms, hits or properties.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace GameCore.Tests
{
    public class Component2Tests : GameTest
    {
        /// <summary>
        /// Empty singleton, so the test can check how Instance creates, names and clears an object.
        /// </summary>
        public class Keeper : Singleton<Keeper> { }

        [Fact]
        public void ChildSimulatorFollowsItsParentsMoveTurnAndScale()
        {
            var parent = new GameObject("Parent").transform;
            parent.localScale = new Vector3(2, 2, 2);
            var child = new GameObject("Child").AddComponent<ChildSimulator>();
            // The child starts at (4,0,0) under parent scale 2; the first Run lets it take that
            // offset before the parent changes.
            child.transform.position = new Vector3(4, 0, 0);
            child.parent = parent;
            Run("frames 1");
            parent.localScale = new Vector3(3, 3, 3);
            parent.rotation = Quaternion.Euler(0, 90, 0);
            Run("frames 1");
            // The offset of 4 scaled by 3/2 gives 6 along x, and turning 90 degrees about y takes
            // +x to -z, giving (0,0,-6); the child's scale follows as 3/2 = 1.5.
            Near(new Vector3(0, 0, -6), child.transform.position);
            Near(new Vector3(1.5f, 1.5f, 1.5f), child.transform.localScale);
        }

        [Fact]
        public void RepeaterStepsAheadWhileThePlayerStaysAndKeepsItsLastSegments()
        {
            var segment = new GameObject("Segment").transform;
            var repeater = Repeater.Create(segment, Vector2.right, Vector2.zero, new Vector2(10, 10));
            int repeats = 0;
            repeater.onRepeat += x => repeats++;
            var player = new GameObject("Runner") { tag = "Player" }.AddComponent<BoxCollider2D>(); // solid: the repeater is the trigger
            // A body 1000 units wide keeps overlapping the repeater however far it steps.
            player.size = new Vector2(1000, 1);
            Run("frames 10");
            Assert.True(repeats > 5);
            // Each repeat moves the repeater one step of 10 to the right, so its x is 10 times the
            // repeat count.
            Assert.Equal(10f * repeats, repeater.transform.position.x, 3);
            // However many repeats ran, exactly five segment copies are left.
            Assert.Equal(5, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Segment(Clone)"));
        }

        [Fact]
        public void SmallPartsSetTheirStateOnEnableSelectionAndMouse()
        {
            var es = new GameObject("EventSystem").AddComponent<EventSystem>();
            var toggle = new GameObject("Toggle").AddComponent<Toggle>();
            toggle.isOn = false;
            toggle.gameObject.AddComponent<SetToggleOnOnSelected>();
            // Selecting the toggle switches it on; this is checked only after the later Run.
            es.SetSelectedGameObject(toggle.gameObject);

            var label = new GameObject("Label");
            // The component is added while the object is inactive, so SetFontFilterMode applies
            // Point on activation and the font texture shows it at once.
            label.SetActive(false);
            var text = label.AddComponent<Text>();
            label.AddComponent<SetFontFilterMode>().mode = FilterMode.Point;
            label.SetActive(true);
            Assert.Equal(FilterMode.Point, text.font.material.mainTexture.filterMode);

            var speaker = new GameObject("Speaker");
            speaker.SetActive(false);
            var random = speaker.AddComponent<RandomPlayAudioClipOnEnable>();
            random.audioSource = speaker.AddComponent<AudioSource>();
            random.clips = new[] { Resources.Load<AudioClip>("Sound/A"), Resources.Load<AudioClip>("Sound/B") };
            // Activation plays one of the two clips, chosen at random.
            speaker.SetActive(true);
            Assert.True(random.audioSource.isPlaying);
            Assert.Contains(random.audioSource.clip, random.clips);

            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 10, 0);
            // The camera looks straight down from y 10 onto a unit box at x 2, whose top lies at y
            // 0.5.
            cam.transform.eulerAngles = new Vector3(90, 0, 0);
            new GameObject("Box").AddComponent<BoxCollider>().transform.position = new Vector3(2, 0, 0);
            var cursor = new GameObject("Cursor").AddComponent<SetPositionToMouseRayHit>();
            // Moves the mouse onto the world point on the box's top, so the cursor should land on
            // the ray hit there.
            Run("world 2 0.5 0");
            Near(new Vector3(2, 0.5f, 0), cursor.transform.position);
            Assert.True(toggle.isOn);

            // The first Instance access creates an object named after the type, later accesses
            // return that object, and quitting clears it.
            var keeper = Keeper.Instance;
            Assert.Same(keeper, Keeper.Instance);
            Assert.Equal("Keeper", keeper.name);
            Host.Quit();
            Assert.Null(Keeper.Instance);
        }

        [Fact]
        public void ParticlesTurnAlongTheirVelocity()
        {
            var ps = new GameObject("Sparks").AddComponent<ParticleSystem>();
            ps.gameObject.AddComponent<ParticleLookAtVelocity>();
            ps.SetParticles(new[] { new ParticleSystem.Particle { velocity = Vector3.right } }, 1);
            Run("frames 1");
            var particles = new ParticleSystem.Particle[1];
            ps.GetParticles(particles);
            // Facing +x is a 90 degree turn about y.
            Near(new Vector3(0, 90, 0), particles[0].rotation3D);
        }

        [Fact]
        public void Listeners2DRelayTriggersAndCollisionsThatPassTheirConditions()
        {
            var zone = new GameObject("Zone").AddComponent<BoxCollider2D>();
            zone.isTrigger = true;
            var trigger = zone.gameObject.AddComponent<TriggerEventListener2D>();
            var entered = new System.Collections.Generic.List<Collider2D>();
            Collider2D exited = null;
            // Only colliders named Body pass the enter condition.
            trigger.enterCondition = x => x.name == "Body";
            trigger.onTriggerEnter = entered.Add;
            trigger.onTriggerExit = x => exited = x;
            var body = new GameObject("Body").AddComponent<BoxCollider2D>();
            var listener = body.gameObject.AddComponent<Collider2DEventListener>();
            Collider2D touched = null;
            Collision2D hit = null;
            listener.onTriggerEnter = x => touched = x;
            listener.onCollisionEnter = x => hit = x;
            var wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
            // Two unit boxes 0.9 apart overlap by 0.1, so the body collides with the solid wall
            // while it lies inside the zone trigger.
            wall.transform.position = new Vector3(0.9f, 0, 0);
            Run("frames 1");
            Assert.Equal(new[] { body }, entered);
            Assert.Same(zone, touched);
            Assert.Same(wall, hit.collider);
            // co holds the listener's own collider.
            Assert.Same(body, listener.co);
            // Moving the body up to y 9 takes it out of the zone and raises the exit.
            body.transform.position = new Vector3(0, 9, 0);
            Run("frames 1");
            Assert.Same(body, exited);
        }

        [Fact]
        public void DetectorsSeeWhatLiesAlongTheirSweepFacingTheirDirection()
        {
            var feet = new GameObject("Feet").AddComponent<ColliderDetector>();
            feet.transform.position = new Vector3(0, 3, 0);
            // Sweeps a 0.2 box from y 3 down by 3 to the ground at the origin; the default normal
            // range is expected to accept the ground's top.
            feet.settings.Add(new ColliderDetector.Settings { end = new Vector3(0, -3, 0), size = Vector3.one * 0.2f, hitNormalRange = new ColliderDetector.NormalRange() });
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();

            var feet2D = new GameObject("Feet2D").AddComponent<ColliderDetector2D>();
            feet2D.transform.position = new Vector3(50, 3, 0);
            feet2D.setting.end = new Vector2(0, -3);
            var ground2D = new GameObject("Ground2D").AddComponent<BoxCollider2D>();
            ground2D.transform.position = new Vector3(50, 0, 0);
            var mist = new GameObject("Mist").AddComponent<BoxCollider2D>();
            mist.isTrigger = true;
            // A trigger at y 1.8 lies between the 2D detector and its ground, yet the expected hit
            // is the ground, so triggers are passed over.
            mist.transform.position = new Vector3(50, 1.8f, 0);
            Run("frames 1");
            Assert.Same(ground, feet.hit.collider);
            Assert.Same(ground2D, feet2D.hit.collider);

            // With detecting off, the 3D detector reports nothing.
            feet.detecting = false;
            // Setting the normal range's direction to down leaves the ground's upward-facing top
            // outside it, so nothing is detected.
            feet2D.setting.hitNormalRange.direction = -Vector2.up;
            Run("frames 1");
            Assert.False(feet.detected);
            Assert.False(feet2D.detected);
        }

        [Fact]
        public void CamerasCopyTheMainCameraAndStayInsideTheirRect()
        {
            var main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            main.transform.position = new Vector3(1, 2, 3);
            main.transform.eulerAngles = new Vector3(10, 20, 0);
            main.orthographicSize = 7;
            // After a frame the copy holds the main camera's position, rotation and orthographic
            // size.
            var copy = new GameObject("UICamera").AddComponent<CopyFromMainCamera>().GetComponent<Camera>();

            var cam2D = new GameObject("Camera2D").AddComponent<Camera>();
            cam2D.orthographic = true;
            cam2D.transform.position = new Vector3(100, -100, -10);
            var clamp = cam2D.gameObject.AddComponent<CameraClamp>();
            clamp.cam = cam2D;
            clamp.clampingRect = new Rect(0, 0, 40, 20);
            Run("frames 1");
            Near(main.transform.position, copy.transform.position);
            Near(main.transform.eulerAngles, copy.transform.eulerAngles);
            Assert.Equal(7f, copy.orthographicSize);
            // At size 5 and 16:9 the view reaches 5 up and down and 5 x 16/9 ≈ 8.9 left and right
            // of centre, so x 100 clamps to 40 − 8.9 and y −100 clamps to 5.
            Near(new Vector3(40 - 5 * 16f / 9, 5, -10), cam2D.transform.position);
            clamp.clampingRect = new Rect(0, 0, 0, 20); // no width: x is free
            cam2D.transform.position = new Vector3(100, 50, -10);
            Run("frames 1");
            // With zero width only y is clamped: 50 becomes 20 − 5 = 15.
            Near(new Vector3(100, 15, -10), cam2D.transform.position);
        }

        [Fact]
        public void SplineLineRendererDrawsTheSplineInLocalSpace()
        {
            var spline = new GameObject("Path").AddComponent<BezierSpline>();
            spline.AddPoint();
            spline.AddPoint();
            var line = spline.gameObject.AddComponent<SplineLineRenderer>();
            // Run-time updates are on, so the line is rebuilt during the frame.
            line.updateInRuntime = true;
            line.subdivision = 50;
            Run("frames 1");
            var points = new Vector3[0];
            spline.EvaluateAll(5, ref points);
            // The subdivision of 50 reads back as 5 after the frame, which is why the points are
            // evaluated at 5 for comparison.
            Assert.Equal(5f, line.subdivision);
            // The line uses local space, so its positions are relative to the spline object.
            Assert.False(line.GetComponent<LineRenderer>().useWorldSpace);
            Assert.True(points.Length > 2);
            Assert.Equal(points.Length, line.GetComponent<LineRenderer>().positionCount);
        }

        [Fact]
        public void SceneLoadsAsOneSingletonObjectUntilUnloaded()
        {
            var loader = new GameObject("Loader").AddComponent<PrefabInstance>();
            GameObject first = null, second = null;
            SceneManagerUtility.LoadSceneAsSingleton(loader, "Overlay", x => first = x);
            Run("frames 2");
            SceneManagerUtility.LoadSceneAsSingleton(loader, "Overlay", x => second = x);
            Run("frames 2");
            Assert.Equal("Overlay", first.name);
            // Asking for the loaded scene again returns the same root object instead of loading a
            // second copy.
            Assert.Same(first, second);
            Assert.Single(SceneManagerUtility.GetAllScenes()); // merged into the active scene
            SceneManagerUtility.UnloadSingletonScene("Overlay");
            Run("frames 1");
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null,
            // checking the plain reference, would not.
            Assert.True(first == null);
        }

        [Fact]
        public void EntityReloadsAtTheSceneRootWhenItHasNoParent()
        {
            Start("", "frames 10");
            var info = new EntityInfo { id = "NavPathLine", resPath = "Entity/NavPathLine" };
            info.Reload(); // nothing loaded yet: at the origin, no parent
            var first = info.transform;
            Assert.Null(first.parent);
            // A second reload destroys the first transform and builds a fresh one, again at the
            // root and named by the id.
            info.Reload();
            Assert.True(first == null);
            Assert.Null(info.transform.parent);
            Assert.Equal("NavPathLine", info.transform.name);
        }

        [Fact]
        public void HudPositionsAnchorsAndSpritesFollowTheExtensionRules()
        {
            var cam = new GameObject("WorldCamera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0, 0, -10);
            var canvas = new GameObject("Canvas").AddComponent<RectTransform>();
            // A root canvas spans the screen in pixels: a point three quarters across lands at x 1440.
            Near(new Vector3(1440, 540, 0), canvas.WorldToUIPosition(cam, new Vector3(2.5f * 16f / 9, 0, 0)));

            var panel = new GameObject("Panel").AddComponent<RectTransform>();
            // SetAnchor comes last and resets the pivot, so the MiddleRight pivot does not
            // survive; stretching across the top leaves a width delta of 0 and the −20 offset.
            panel.SetPivot(PivotPresets.MiddleRight).SetAnchor(AnchorPresets.StretchHorizontalTop, 0, -20); // pivot: the anchors' midpoint
            Assert.Equal((new Vector2(0, 1), new Vector2(1, 1), 0f, new Vector2(0, -20), new Vector2(0.5f, 1)),
                (panel.anchorMin, panel.anchorMax, panel.sizeDelta.x, panel.anchoredPosition, panel.pivot));
            // A 4x2 texture's sprite is pivoted at its centre in pixels, (2,1).
            Assert.Equal(new Vector2(2, 1), new Texture2D(4, 2).ToSprite().pivot);
        }

        [Fact]
        public void BoxRectsRoundTripAndADestroyedSpriteMeshIsRebuiltOnce()
        {
            var box = new GameObject("Box").AddComponent<BoxCollider2D>();
            // SetLocalRect returns the collider, so the call chains, and the rect it stores reads
            // back unchanged.
            Assert.Equal(new Rect(-1, 1, 4, 2), box.SetLocalRect(new Rect(-1, 1, 4, 2)).GetLocalRect());
            var sprite = new Texture2D(4, 2).ToSprite();
            // Destroying the mesh makes GetMesh rebuild it, and the second call returns that same
            // rebuilt mesh.
            Object.DestroyImmediate(sprite.GetMesh());
            Assert.Same(sprite.GetMesh(), sprite.GetMesh());
        }
    }
}
