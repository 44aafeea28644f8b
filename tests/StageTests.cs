/*
 * Checks the first stage against its map data: spawn cells, teams, starting stats, HUD text, wall
 * cells in the grid and which unit acts first. Two tests build a Pathfinder and a Tilemap by hand,
 * so path search and Tiled gid decoding are checked without a scene. The other tests enter the
 * stage and read its units by name through Unit.
 */
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace GameCore.Tests
{
    public class StageTests : GameTest
    {
        [Fact]
        public void EnteringTheStageBuildsMapTeamsAndHuds()
        {
            EnterFirstStage();

            Assert.Equal(new Vector3(1, 0, 1), Unit("Player0").position.value);
            Assert.Equal(new Vector3(1, 0, 3), Unit("Player1").position.value);
            Assert.Equal(new Vector3(7, 0, 5), Unit("Mob0").position.value);
            Assert.Equal(new Vector3(5, 0, 6), Unit("Mob1").position.value);
            // Character 201 is on the map but belongs to neither the player team nor the mob team.
            Assert.Equal(StageScene.neutralTeamId, Character.all.Single(x => x.id == "201").teamId);
            Assert.Equal(20f, Unit("Player0").hp.value);
            Assert.Equal(4f, Unit("Player1").stamina.value);
            Assert.Equal("20/20", Unit("Player0").uiPlayerHud.hpText.text);
            Assert.Equal("3/3", Unit("Player0").uiPlayerHud.energyText.text);
            Assert.Equal("6/6", Unit("Mob0").uiWorldHud.hpText.text);
            Assert.NotNull(Find("Env/Objects/Wall"));
            // The first player unit takes the first turn and starts in its card-using phase.
            Assert.Same(Unit("Player0"), StageScene.main.curTurnCha.value);
            Assert.True(Unit("Player0").IsPhase(Character.Phase.UseCard));
        }

        [Fact]
        public void WallsBlockTheGridAndUnitsSpawnOnWalkableCells()
        {
            EnterFirstStage();
            var env = Util.sceneEnv;
            // The map's wall runs along x 3, z 2..5.
            Assert.False(env.IsWalkable(new Vector3(3, 0, 3)));
            Assert.True(env.IsWalkable(new Vector3(2, 0, 3)));
            Assert.All(Character.all, x => Assert.False(env.pathfinder.IsStaticObstacle(x.position.value)));
            // The number of distinct positions equals the unit count, so no two units share a
            // cell.
            Assert.Equal(Character.all.Count, Character.all.Select(x => x.position.value).Distinct().Count());

            // Asked to stand inside the wall, a unit is put on the nearest free cell.
            var mob = StageScene.main.CreateCharacter("101", StageScene.mobTeamId, StageScene.playerTeamId, new Vector3(3, 0, 3));
            Assert.NotEqual(new Vector3(3, 0, 3), mob.position.value);
            Assert.False(env.pathfinder.IsStaticObstacle(mob.position.value));
            // The larger of the x and z offsets from (3, 3) is 1, so the unit lands in one of the
            // eight cells around the wall cell.
            Assert.Equal(1f, Mathf.Max(Mathf.Abs(mob.position.value.x - 3), Mathf.Abs(mob.position.value.z - 3)));
        }

        [Fact]
        public void PathSearchGoesRoundAWall()
        {
            // The grid is 5 by 1 by 5, and the loop walls off x 2 for z 0 to 3, which leaves (2,
            // 0, 4) as the only gap.
            var pathfinder = new Pathfinder(new Vector3Int(5, 1, 5));
            for (int z = 0; z < 4; z++) pathfinder.SetStaticObstacle(new Vector3(2, 0, z));

            var path = pathfinder.FindPath(new Vector3(0, 0, 0), new Vector3(4, 0, 0));

            Assert.Equal(new Vector3(0, 0, 0), path.First());
            Assert.Equal(new Vector3(4, 0, 0), path.Last());
            Assert.Contains(new Vector3(2, 0, 4), path);
            // Each consecutive pair is one unit apart to 3 decimals, so the path steps only along
            // x or z and never diagonally.
            Assert.All(path.Zip(path.Skip(1)), s => Assert.Equal(1f, Vector3.Distance(s.First, s.Second), 3));

            // Closed from edge to edge, there is no way through.
            pathfinder.SetStaticObstacle(new Vector3(2, 0, 4));
            Assert.Empty(pathfinder.FindPath(new Vector3(0, 0, 0), new Vector3(4, 0, 0)));
        }

        [Fact]
        public void TiledGidsPickTheirTilesetAndDirection()
        {
            var map = new Tilemap { tilesets = new[] { new Tileset { firstGid = 1, tileCount = 5 }, new Tileset { firstGid = 6, tileCount = 5 } } };
            // Gid 5 is the last tile of the first tileset, 6 the first of the second.
            Assert.Equal(4u, map.GetTilesetIdFromGid(5, out var tileset));
            Assert.Same(map.tilesets[0], tileset);
            Assert.Equal(0u, map.GetTilesetIdFromGid(6, out tileset));
            Assert.Same(map.tilesets[1], tileset);

            // Diagonal flip turns right into down the rows (+z); with the horizontal flip too, Tiled's 90° turn, still +z.
            Near(new Vector3(0, 0, 1), Tilemap.GidToDirectionXZ(0x20000002));
            Near(new Vector3(0, 0, 1), Tilemap.GidToDirectionXZ(0xA0000002));
            // 0x60000002 sets the diagonal and vertical flip bits together, which points the tile
            // the opposite way, along -z.
            Near(new Vector3(0, 0, -1), Tilemap.GidToDirectionXZ(0x60000002));
        }

        [Fact]
        public void HpNeverGoesAboveItsMaximum()
        {
            EnterFirstStage();
            var cha = Unit("Player1");
            cha.hp.value = 10;
            cha.Heal(9);
            // 10 + 9 would be 19, but Player1's maximum is 14, so the heal stops there.
            Assert.Equal(14f, cha.hp.value);
        }
    }
}
