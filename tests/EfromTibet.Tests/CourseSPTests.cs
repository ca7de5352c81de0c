/*
 * Exercises CourseSP directly, with no game window. The tests build a course of depth 12000 with
 * trees at chosen Z values and check how Z maps to partitions and how begin and next walk one
 * partition.
 */
using EfromTibet;
using Xunit;

namespace EfromTibet.Tests
{
    /// <summary>The rules of CourseSP that the play engine's drawing and collisions rest on.</summary>
    public class CourseSPTests
    {
        static CourseSP Course()
        {
            var course = new CourseSP();
            // Depth 12000 gives three partitions 5000 deep: 0–4999, 5000–9999 and 10000–14999. Z
            // 15000 lies outside them, so its partition is -1.
            Assert.True(course.initialize(12000));
            return course;
        }

        static Tree1 At(float z)
        {
            var tree = new Tree1();
            tree.pos.Z = z;
            return tree;
        }

        [Fact]
        public void PartitionsZAndRefusesAnAddPastTheLastPartition()
        {
            var course = Course();
            Assert.Equal(3, course.numPartitions);
            Assert.Equal(0, course.getPartitionLocatedIn(4999));
            Assert.Equal(1, course.getPartitionLocatedIn(5000));
            Assert.Equal(2, course.getPartitionLocatedIn(new Microsoft.Xna.Framework.Vector3(0, 0, 12000)));
            Assert.Equal(-1, course.getPartitionLocatedIn(15000));

            // The refused add stores nothing, so partition 2 stays empty and begin returns null.
            Assert.False(course.add(At(15000)));
            Assert.Null(course.begin(2));
        }

        [Fact]
        public void BeginAndNextWalkOnePartitionFarthestToNearestAfterSort()
        {
            var course = Course();
            // Five of these fall in partition 1; 100 is in partition 0 and 10500 in partition 2.
            float[] zs = { 5100, 9900, 10500, 7000, 5000, 8000, 100 };
            foreach (var z in zs)
                Assert.True(course.add(At(z)));
            course.sortFarthestToNearest();

            var seen = new System.Collections.Generic.List<float>();
            for (var actor = course.begin(1); actor != null; actor = course.next())
                seen.Add(actor.pos.Z);
            Assert.Equal(new float[] { 9900, 8000, 7000, 5100, 5000 }, seen);
            // Once the partition is used up, next keeps returning null.
            Assert.Null(course.next());

            // begin starts a fresh walk in another partition; partition 0 holds only the tree at
            // 100.
            Assert.Equal(100, course.begin(0).pos.Z);
            Assert.Null(course.next());
        }
    }
}
