/*
 * Builds small components and utilities in code and checks their results, either by direct calls
 * or after advancing the host with Run for some frames. The areas covered are Bezier spline
 * evaluation, CSV parsing (quotes, short rows, culture), JSON save round trips, regex replacement,
 * time span formatting, 2D ground checks, and a group of behaviours such as following,
 * billboarding, spawning and trigger listening. Vectors are compared with Near, which accepts a
 * distance below 0.01. Any error logged and not expected fails the test when it is disposed.
 */
using UnityEngine;
using Xunit;

namespace GameCore.Tests
{
    public class ComponentTests : GameTest
    {
        [Fact]
        public void BezierSplineEvaluatesItsPointsInWorldSpace()
        {
            // The spline sits at y = 5, so each expected point is the local point plus this
            // offset, e.g. local (0.5, 0, 0) becomes (0.5, 5, 0).
            var spline = new GameObject("Spline").AddComponent<BezierSpline>();
            spline.transform.position = new Vector3(0, 5, 0);
            spline.AddPoint();
            spline.AddPoint();
            // Inserting at index 1 and then removing index 1 is expected to leave the curve
            // unchanged, since the later checks still see the segment from (0, 0, 0) to (1, 0, 0).
            spline.InsertPoint(1, new Vector3(9, 9, 9));
            spline.RemovePoint(1);
            // In Straight mode the curve is expected to be the plain segment, so t = 0.5 gives the
            // midpoint and the direction at any t is Vector3.right.
            spline.SetAllPointMode(BezierControlPointMode.Straight);
            Near(new Vector3(0, 5, 0), spline.Evaluate(0));
            Near(new Vector3(0.5f, 5, 0), spline.Evaluate(0.5f));
            Near(new Vector3(1, 5, 0), spline.Evaluate(1));
            Near(Vector3.right, spline.EvaluateNormal(0.3f));

            var point = spline.controlPoints[0];
            // In Mirror mode the end tangent is the negation of the start tangent: (-2, 1, 0)
            // gives (2, -1, 0).
            point.mode = BezierControlPointMode.Mirror;
            point.tangentStart = new Vector3(-2, 1, 0);
            Near(new Vector3(2, -1, 0), point.tangentEnd);
        }

        [Fact]
        public void CsvTableReadsQuotedCellsAndEscapedQuotes()
        {
            // Row 1 holds a quoted comma, doubled quotes and a quoted line break. Row 2 holds a
            // cell with a leading space and an empty last cell before the final newline.
            var table = new CSVTable("id,name,text\n1,\"a, b\",\"say \"\"hi\"\"\nthen\"\n2, c,\n");
            Assert.Equal("a, b", table.GetElement("1").GetString("name"));
            // The doubled quotes become one quote, and the newline inside the quotes stays in the
            // cell instead of ending the row.
            Assert.Equal("say \"hi\"\nthen", table.GetElement("1").GetString("text"));
            // The leading space of " c" is trimmed.
            Assert.Equal("c", table.GetElement("2").GetString("name"));
            Assert.Equal("", table.GetElement("2").GetString("text"));
        }

        /// <summary>
        /// The count lives in a private field marked SerializeField, and data is declared as
        /// object, so a round trip only works if the private field and the runtime type are both
        /// written.
        /// </summary>
        public class SavedThing { [SerializeField] int m_count; public object data; public int count { get => m_count; set => m_count = value; } }
        public class SavedPoint { public int x; }
        public class SavedTaggedPoint : SavedPoint { public string tag; }

        [Fact]
        public void SaveDataKeepsPrivateMarkedFieldsAndRuntimeTypes()
        {
            var json = GameJsonUtility.ToJson(new SavedThing { count = 3, data = new SavedTaggedPoint { x = 1, tag = "t" } });
            var back = GameJsonUtility.FromJson<SavedThing>(json);
            Assert.Equal(3, back.count);
            // IsType checks the exact type, so data read back as the base SavedPoint or as a plain
            // object would fail here.
            var point = Assert.IsType<SavedTaggedPoint>(back.data);
            Assert.Equal((1, "t"), (point.x, point.tag));
        }

        [Fact]
        public void CsvTryGetVectorOfAMissingHeaderIsZero()
        {
            // The quoted cell "1,2" gives two components, and the missing z is 0.
            var table = new CSVTable("id,pos\n1,\"1,2\"\n");
            Assert.Equal(new Vector3(1, 2, 0), table.GetElement("1").TryGetVector("pos"));
            // TryGetVector on a header the table lacks returns Vector3.zero instead of throwing.
            Assert.Equal(Vector3.zero, table.GetElement("1").TryGetVector("size"));
        }

        [Fact]
        public void CsvRowShorterThanTheHeaderReadsItsMissingCellsAsEmpty()
        {
            // The row has two cells for three headers, so "hp" has no cell at all.
            var row = new CSVTable("id,name,hp\n1,a\n").GetElement("1");
            Assert.Equal("a", row.GetString("name"));
            Assert.Equal("", row.TryGetString("hp"));
            Assert.Equal(0, row.TryGetInt("hp"));
        }

        [Fact]
        public void CsvNumbersReadTheSameUnderACommaDecimalCulture()
        {
            // Under de-DE, "1.5" would read as fifteen tenths only with invariant parsing, and the
            // comma in "0.5,2" must still split vector components.
            UnderCommaDecimalCulture(() =>
            {
                var row = new CSVTable("id,speed,pos\n1,1.5,\"0.5,2\"\n").GetElement("1");
                Assert.Equal(1.5f, row.GetFloat("speed"));
                Assert.Equal(new Vector3(0.5f, 2, 0), row.GetVector("pos"));
            });
        }

        [Fact]
        public void MatchesReplaceEachMatchWhenTheReplacementChangesTheLength()
        {
            var text = "a1b22c333";
            // The matches "1", "22" and "333" are each replaced by the three characters "<n>", so
            // the text grows by 2, then 1, then 0. Each later match must be placed after the
            // earlier growth for the result to come out right.
            Assert.Equal("a<n>b<n>c<n>", text.RegexMatches(@"\d+").Replace(text, "<n>"));
        }

        [Fact]
        public void TimeSpanMillisecondsArePaddedToThreeDigits()
        {
            // The arguments are days 0, hours 0, minutes 1, seconds 2 and milliseconds 5. The
            // expected text pads 5 to "005", while 123 already has three digits.
            var span = new System.TimeSpan(0, 0, 1, 2, 5);
            Assert.Equal("01:02.005", span.ToString(false, true, true, true));
            Assert.Equal("01:02.123", new System.TimeSpan(0, 0, 1, 2, 123).ToString(false, true, true, true));
        }

        [Fact]
        public void GroundCheckIgnoresTheObjectsOwnCollider()
        {
            // Body and floor share layer 10, which the mask includes, so the body's own collider
            // matches the mask and must be skipped by the checker.
            var body = new GameObject("Body") { layer = 10 };
            body.AddComponent<BoxCollider2D>();
            var checker = body.AddComponent<Collider2DCollisionChecker>();
            checker.groundLayerMask = new LayerMask { value = 1 << 10 };
            Run("frames 1");
            Assert.False(checker.isGrounded);
            var floor = new GameObject("Floor") { layer = 10 };
            // With unit box colliders, the body's bottom is at -0.5 and the floor's top at -0.52,
            // a gap of 0.02 that the check is expected to bridge.
            floor.transform.position = new Vector3(0, -1.02f, 0);
            floor.AddComponent<BoxCollider2D>();
            Run("frames 1");
            Assert.True(checker.isGrounded);
        }

        [Fact]
        public void SimpleGroundCheckEndsWhenTheBodyWalksOffItsGround()
        {
            var body = new GameObject("Body") { layer = 10 };
            body.AddComponent<BoxCollider2D>();
            var checker = body.AddComponent<Collider2DCollisionChecker>();
            checker.simpleMode = true;
            checker.groundLayerMask = new LayerMask { value = 1 << 10 };
            var floor = new GameObject("Floor") { layer = 10 };
            // The floor's top is at -0.48, so the two boxes overlap by 0.02.
            floor.transform.position = new Vector3(0, -0.98f, 0);
            floor.AddComponent<BoxCollider2D>();
            Run("frames 1");
            Assert.True(checker.isGrounded);
            // At x = 3 the body no longer overlaps the floor, which spans -0.5 to 0.5 in x, so the
            // grounded state must clear.
            body.transform.position = new Vector3(3, 0, 0);
            Run("frames 1");
            Assert.False(checker.isGrounded);
        }

        [Fact]
        public void SmallComponentsMoveAndSpawnAsTheirCodeSays()
        {
            // The MainCamera tag makes this camera the one Camera.main returns, and its 30 degree
            // tilt is what the billboard is expected to copy.
            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.eulerAngles = new Vector3(30, 0, 0);
            var board = new GameObject("Board").AddComponent<BillboardRotation>();
            var parent = new GameObject("Parent").transform;
            var child = new GameObject("Child").AddComponent<SetParentOnStart>();
            // The parent is set before the first frame runs, so it is in place when the child
            // starts.
            child.parent = parent;
            var follow = new GameObject("Follower").AddComponent<Follow>();
            var spawned = new GameObject("Spark").AddComponent<BoxCollider>();
            var bomb = new GameObject("Bomb").AddComponent<SpawnOnDestroy>();
            bomb.target = spawned;
            bomb.transform.position = new Vector3(4, 0, 0);
            Run("frames 1");
            // The follower locks onto the parent at the origin, then the parent moves to (2, 0,
            // 0), and after 120 frames the follower must be there.
            follow.SetTargetImmediately(parent);
            parent.position = new Vector3(2, 0, 0);
            // Destroying the bomb is expected to spawn a copy of its target at the bomb's position
            // (4, 0, 0).
            Object.Destroy(bomb.gameObject);
            Run("frames 120");
            Near(cam.transform.eulerAngles, board.transform.eulerAngles);
            Assert.Same(parent, child.transform.parent);
            Near(new Vector3(2, 0, 0), follow.transform.position);
            // The template collider itself is excluded, so only a spawned copy at (4, 0, 0)
            // satisfies this.
            Assert.Contains(Object.FindObjectsOfType<BoxCollider>(), x => x != spawned && x.transform.position == new Vector3(4, 0, 0));
        }
        [Fact]
        public void ListenersAndDetectorsReportWhatTouchesThem()
        {
            var zone = new GameObject("Zone");
            zone.AddComponent<BoxCollider>().isTrigger = true;
            var listener = zone.AddComponent<TriggerEventListener>();
            Collider entered = null;
            listener.onTriggerEnter = x => entered = x;
            var detector = new GameObject("Eye").AddComponent<LinecastDetector>();
            detector.transform.position = new Vector3(0, 0, -3);
            // The line runs from the detector's position, (0, 0, -3) to (0, 0, 3) in world space,
            // and passes through the box at the origin.
            detector.lines.Add(new LinecastDetector.Line { start = Vector3.zero, end = new Vector3(0, 0, 6) });
            var box = new GameObject("Box").AddComponent<BoxCollider>();
            Run("frames 2");
            Assert.Same(box, entered);
            Assert.True(detector.detected);
            // Moving both the box and the zone up to y = 9 keeps the box inside the zone while
            // taking it off the line.
            box.transform.position = new Vector3(0, 9, 0);
            zone.transform.position = new Vector3(0, 9, 0);
            Run("frames 2");
            Assert.False(detector.detected);
        }
    }
}
