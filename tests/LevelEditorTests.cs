/*
 * Drives the level editor by typed input and by direct RoomData and EntityData calls, and checks
 * room files, brush snapping, per-group erasing and the upgrade of old entity data. The
 * constructor holds the bytes of any existing room files in memory and deletes them, so each test
 * starts with no rooms. Dispose runs the base checks inside try, then deletes what the test wrote
 * and writes the held files back. If there was no rooms folder at the start, it removes the
 * GameAssets folder instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore.LevelEditors;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameCore.Tests
{
    /// <summary>
    /// The editor writes rooms into the Assets folder (as in the Unity editor); each test puts that folder back as it was.
    /// </summary>
    public class LevelEditorTests : GameTest
    {
        static readonly string assets = Path.Combine(Application.dataPath, "GameAssets");
        static readonly string rooms = Path.Combine(assets, "Resources", "LevelEditor", "Rooms");
        readonly Dictionary<string, byte[]> kept;

        public LevelEditorTests()
        {
            // kept is null when the rooms folder did not exist, and Dispose uses that to choose
            // between deleting GameAssets and restoring the files.
            kept = Directory.Exists(rooms) ? Directory.GetFiles(rooms).ToDictionary(f => f, File.ReadAllBytes) : null;
            if (kept != null) foreach (var f in kept.Keys) File.Delete(f);
        }

        public override void Dispose()
        {
            // The base Dispose may throw on logged errors, and the finally block still restores
            // the folder.
            try { base.Dispose(); }
            finally {
                if (kept == null) Directory.Delete(assets, true);
                else {
                    foreach (var f in Directory.GetFiles(rooms)) File.Delete(f);
                    foreach (var kv in kept) File.WriteAllBytes(kv.Key, kv.Value);
                }
            }
        }

        static bool IsOn(string path) => Find(path).GetComponent<Toggle>().isOn;

        /// <summary>
        /// Reads a room's saved JSON file and returns its entity positions in saved order.
        /// </summary>
        static Vector3[] SavedPositions(string id) =>
            GameJsonUtility.FromJson<RoomData>(File.ReadAllText(Path.Combine(rooms, id + ".json"))).entities.Select(x => x.position).ToArray();

        [Fact]
        public void PaintedRoomsAndSettingsSurviveARoomSwitchAndARestart()
        {
            Start("LevelEditor", "frames 3");
            Assert.Null(Find("Rooms/Viewport/Content/0"));
            // The two News make rooms 0 and 1. The stroke presses on (1, 0, 1) and drags through
            // (1, 0, 0) to (0, 0, 0), painting three cells in that order. Pressing again after
            // switching to room 1 paints (0, 0, 0) there.
            Run("click Rooms/Viewport/Content/New", "click Rooms/Viewport/Content/New", "click Rooms/Viewport/Content/0",
                "click RoomInspector/Groups/Floor", "click Prefabs/Viewport/Content/Grass",
                "world 1 0 1", "down BackScreenPointerChecker", "world 1 0 0", "world 0 0 0", "up",
                "click Rooms/Viewport/Content/1", "down BackScreenPointerChecker", "up");
            // Opening room 1 saved room 0 as painted and left room 1's file as it was.
            Assert.Equal(new[] { new Vector3(1, 0, 1), new Vector3(1, 0, 0), Vector3.zero }, SavedPositions("0"));
            // Room 1's file still has no entities at this point, even though a cell was just
            // painted in it.
            Assert.Empty(SavedPositions("1"));

            // The same cell and prefab as the last stroke of room 0 were painted in room 1, and the first eraser stroke of
            // a new start on (0, 0) erases.
            Start("LevelEditor", "frames 3");
            // After the restart the last room and prefab are selected again.
            Assert.True(IsOn("Rooms/Viewport/Content/1"));
            Assert.True(IsOn("Prefabs/Viewport/Content/Grass"));
            Assert.Equal(new[] { Vector3.zero }, SavedPositions("1"));
            Run("key E", "world 0 0 0", "down BackScreenPointerChecker", "up");
            // The eraser stroke leaves room 1's Floor group with no children.
            Assert.Equal(0, Find("LevelEditor/LevelEditor/1/Floor").transform.childCount);
        }

        [Fact]
        public void BrushSnapsThePointerToTheNearestCell()
        {
            Start("LevelEditor", "frames 3", "click Rooms/Viewport/Content/New", "click Rooms/Viewport/Content/New",
                "click Rooms/Viewport/Content/0", "click RoomInspector/Groups/Wall", "click Prefabs/Viewport/Content/Brick",
                "world 1.4 0 -0.6", "down BackScreenPointerChecker", "up");
            Assert.Equal(new Vector3(1, 0, -1), Find("LevelEditor/LevelEditor/0/Wall/Brick").transform.localPosition);
        }

        [Fact]
        public void ErasingRemovesOnlyThatGroupsEntityAtTheCell()
        {
            Start("LevelEditor", "frames 3");
            var room = new RoomData { id = "r" };
            room.Load(Find("LevelEditor").transform);
            room.SetEntity("Grass", "Floor", Vector3.zero);
            room.SetEntity("Rock", "Obstacle", Vector3.zero);
            // A null prefab erases, and only in the Floor group, so the Rock in Obstacle at the
            // same cell remains.
            room.SetEntity(null, "Floor", Vector3.zero);
            Assert.Equal("Rock", room.entities.Single().prefabId);
            Assert.Equal(0, room.transform.Find("Floor").childCount);
            Assert.Equal(1, room.transform.Find("Obstacle").childCount);
        }

        [Fact]
        public void OldEntityDataMovesItsGroundPointFromXYToXZ()
        {
            Start("LevelEditor", "frames 3");
            // Version 1 data stores the ground point in x and y. Loading moves y to z, (3, 5, 0)
            // becomes (3, 0, 5), and raises the version to 2.
            var e = new EntityData { prefabId = "Grass", groupId = "Floor", position = new Vector3(3, 5, 0), version = 1 };
            e.Load(Find("LevelEditor").transform);
            Assert.Equal(new Vector3(3, 0, 5), e.position);
            Assert.Equal(new Vector3(3, 0, 5), e.transform.localPosition);
            Assert.Equal(2, e.version);
        }
    }
}
