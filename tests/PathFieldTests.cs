/*
 * Checks PathField, a cost field spread from an origin cell over a Map up to a step distance.
 * GetValue reads a cell's cost, GetPathTo lists cells from the origin to a target,
 * GetReverseTargetCell gives the neighbour one step back toward the origin, and Update re-centres
 * the field. Values are step costs where a straight step adds 1 and a diagonal 1.5, plus 0.01, so
 * the origin reads 0.01 and a wall cell reads 0.
 */
using TileEngine;
using TileEngine.Pathfinding;
using TileEngine.TileMap;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PathFieldTests
    {
        static VoxelResource Wall()
        {
            // Each call builds its own manager around one 8x16x8 block named wall and returns that
            // resource; adding it to a cell makes the cell impassable.
            return TestWorld.Manager(TestWorld.Block("wall", 8, 16, 8, new Color32(70, 70, 70, 255))).GetResource("wall");
        }

        [Fact]
        public void PathFieldLeadsFromItsOriginAroundWalls()
        {
            Map map = TestWorld.Floor(5, 1, 5, TestWorld.Manager(TestWorld.Block("floor", 8, 2, 8, new Color32(1, 2, 3, 255))).GetResource("floor"));
            VoxelResource wall = Wall();
            // Walls at (1,0,1) and (2,0,1) block the straight line from the origin (1,0,0) to
            // (1,0,2), so the path has to bend through column x=0.
            map[1, 0, 1].AddTile(wall);
            map[2, 0, 1].AddTile(wall);
            var field = new PathField(map[1, 0, 0], 4);

            // (2,0,0) is one straight step from the origin: 1.00 plus the 0.01 that every reached
            // value carries.
            Assert.Equal(1.01f, field.GetValue(map[2, 0, 0]));
            Assert.Equal(0f, field.GetValue(map[1, 0, 1]));
            MapCell[] path = field.GetPathTo(map[1, 0, 2]);
            // Four straight steps, 4.01 below; the diagonals (1,0,0)->(0,0,1) and (0,0,1)->(1,0,2)
            // are not taken because each would cut past the wall at (1,0,1).
            Assert.Equal(new[] { map[1, 0, 0], map[0, 0, 0], map[0, 0, 1], map[0, 0, 2], map[1, 0, 2] }, path);
            Assert.Equal(4.01f, field.GetValue(map[1, 0, 2]));
            Assert.Same(map[0, 0, 2], field.GetReverseTargetCell(map[1, 0, 2]));
            Assert.Null(field.GetReverseTargetCell(map[1, 0, 0]));
        }

        [Fact]
        public void StraightAndDiagonalStepsCost100And150AndNeverCutCorners()
        {
            // With a wall at (1,0,0), (1,0,1) costs two straight steps (2.01) because the diagonal
            // from the origin would clip the wall, while (1,0,2) is reached by one straight and
            // one diagonal step, 1 + 1.5 = 2.5.
            var map = new Map(4, 1, 4);
            map[1, 0, 0].AddTile(Wall());
            var field = new PathField(map[0, 0, 0], 3);
            Assert.Equal(1.01f, field.GetValue(map[0, 0, 1]));
            Assert.Equal(2.01f, field.GetValue(map[1, 0, 1]));
            Assert.Equal(2.51f, field.GetValue(map[1, 0, 2]));
            // 3.51 is 2.0 + 1.5 by the diagonal from (1,0,1), or equally 2.5 + 1 from (1,0,2).
            Assert.Equal(3.51f, field.GetValue(map[2, 0, 2]));
        }

        [Fact]
        public void TheFieldReachesDistanceCellsEachWayAndNoFurther()
        {
            var map = new Map(9, 1, 9);
            // Distance 2 from (4,0,4): two steps out along each axis gives three cells counting
            // the origin, while (7,0,4) and (1,0,4) are three steps away and unreached.
            var field = new PathField(map[4, 0, 4], 2);
            Assert.Equal(3, field.GetPathTo(map[6, 0, 4]).Length);
            Assert.Equal(3, field.GetPathTo(map[2, 0, 4]).Length);
            Assert.Equal(3, field.GetPathTo(map[4, 0, 6]).Length);
            Assert.Equal(3, field.GetPathTo(map[4, 0, 2]).Length);
            Assert.Null(field.GetPathTo(map[7, 0, 4]));
            Assert.Null(field.GetReverseTargetCell(map[1, 0, 4]));
            // A null target gives a null path rather than throwing.
            Assert.Null(field.GetPathTo(null));
        }

        [Fact]
        public void UpdateRecomputesTheFieldAroundANewOrigin()
        {
            var map = new Map(5, 1, 5);
            var field = new PathField(map[0, 0, 0], 2);
            // Update moves the origin to (2,0,2); (0,0,0) is then two diagonals away, 1.5 * 2 =
            // 3.0.
            field.Update(map[2, 0, 2]);
            Assert.Equal(3.01f, field.GetValue(map[0, 0, 0]));
            Assert.Equal(0.01f, field.GetValue(map[2, 0, 2]));
            Assert.Equal(new[] { map[2, 0, 2], map[1, 0, 1], map[0, 0, 0] }, field.GetPathTo(map[0, 0, 0]));
        }

        [Fact]
        public void CustomOpenCheckAndPenaltyShapeTheField()
        {
            var map = new Map(4, 1, 4);
            // The third argument decides which cells are open; (1,0,0) is shut out and reads 0.
            var closed = new PathField(map[0, 0, 0], 3, cell => cell != map[1, 0, 0]);
            Assert.Equal(0f, closed.GetValue(map[1, 0, 0]));
            // 3.01 matches two diagonals through (1,0,1), so a cell closed by this check does not
            // stop a diagonal from passing beside it.
            Assert.Equal(3.01f, closed.GetValue(map[2, 0, 0]));
            Assert.DoesNotContain(map[1, 0, 0], closed.GetPathTo(map[2, 0, 0]));

            // The fourth argument adds a penalty per step: a straight step costs 100 + 50, and
            // 2.26 at (1,0,1) fits one diagonal whose penalty is scaled like the step, 150 + 75 =
            // 225.
            var costly = new PathField(map[0, 0, 0], 3, null, cell => 50);
            Assert.Equal(1.51f, costly.GetValue(map[1, 0, 0]));
            Assert.Equal(2.26f, costly.GetValue(map[1, 0, 1]));
        }
    }
}
