/*
 * Tests CameraHandler against camera frames read from a file. Each test points the proxy at a pose
 * image and activates it, then keeps calling update until the face record meets a condition. Every
 * test that activates the camera successfully deactivates it in finally, so the native camera is
 * released even when an assertion fails. The tests cover face tracking in the mirrored frame,
 * failed activation without a file, and holding, then wiping, the position when faces vanish.
 */
using System;
using EfromTibet;
using Microsoft.Xna.Framework;
using Xunit;
using static EfromTibet.Tests.GameSession;

namespace EfromTibet.Tests
{
    /// <summary>
    /// CameraHandler over the real OpenCV proxy, with the stubs/camera frames standing in for the
    /// camera.
    /// </summary>
    public class CameraHandlerTests
    {
        static CameraHandler.FaceRecord Face(CameraHandler camera, Func<CameraHandler.FaceRecord, bool> wanted, string what)
        {
            // One update is one poll. The record returned is the one that met the condition; a
            // timeout fails the test.
            Until(() => { camera.update(); return wanted(camera.face); }, what);
            return camera.face;
        }

        [Fact]
        public void TracksTheFaceInTheMirroredFrame()
        {
            UseCameraFile("rest");
            var camera = new CameraHandler();
            camera.buildTexture = true;
            camera.activate();
            try
            {
                Assert.True(camera.active);
                Assert.Equal(320, camera.cameraSize.Width);
                Assert.Equal(240, camera.cameraSize.Height);

                // In rest.jpg the face is about 69 pixels wide around (161, 118); mirrored, its
                // centre is near 320 - 161.
                Rectangle face = Face(camera, f => f.currentlyPopulated, "a face").position;
                // The ranges allow ±10 around the mirrored centre 159 and the row 118, with a
                // height of 70 ± 10.
                Assert.InRange(face.X, 149, 169);
                Assert.InRange(face.Y, 108, 128);
                Assert.InRange(face.Height, 60, 80);
                // The face rectangle is square.
                Assert.Equal(face.Width, face.Height);

                // right.jpg has the face to the image's left: mirrored, the player leans right.
                Pose("right");
                // At rest X is near 159, so X above 200 shows the face has moved to the right.
                Face(camera, f => f.currentlyRecognized && f.position.X > 200, "the face to move right");

                var pixels = Field<Color[]>(camera, "m_internal_pixelData");
                // One Color per camera pixel: 320 × 240 = 76800.
                Assert.Equal(320 * 240, pixels.Length);
            }
            finally
            {
                camera.deactivate();
            }
            Assert.False(camera.active);
        }

        [Fact]
        public void AMissingCameraFileMakesActivateThrow()
        {
            UseCameraFile(null);
            var camera = new CameraHandler();
            // ThrowsAny also accepts a type derived from Exception, which Assert.Throws<Exception>
            // would reject.
            Assert.ThrowsAny<Exception>(() => camera.activate());
            Assert.False(camera.active);
        }

        [Fact]
        public void FramesWithNoFaceKeepThePositionForTenPollsThenWipeIt()
        {
            UseCameraFile("rest");
            var camera = new CameraHandler();
            camera.activate();
            try
            {
                Rectangle seen = Face(camera, f => f.currentlyRecognized, "a face").position;
                // The frame count of the last poll that saw a face, used below to count the empty
                // polls.
                int lastWithFace = camera.frame_count;

                Pose("noface");
                // The first empty poll keeps the position; only the eleventh wipes it.
                var held = Face(camera, f => !f.currentlyRecognized, "an empty poll");
                Assert.True(held.currentlyPopulated);
                Assert.Equal(seen, held.position);

                var wiped = Face(camera, f => !f.currentlyPopulated, "the position to be wiped");
                Assert.Equal(new Rectangle(-1, -1, -1, -1), wiped.position);
                // Ten empty polls hold the position and the eleventh wipes it, so at least 11
                // polls have passed.
                Assert.True(camera.frame_count - lastWithFace >= 11);
                Assert.True(camera.active);
            }
            finally
            {
                camera.deactivate();
            }
        }
    }
}
