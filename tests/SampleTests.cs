/*
 * Runs the host with the sample scene name as its argument and checks the sample objects'
 * transforms at chosen times and the info GUI's output, then calls two static helpers directly.
 */
using pumpkin.uniSWFInternal;
using pumpkin.uniSWFInternal.utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SampleTests
    {
        static Transform Object(string name) { return GameObject.Find(name).transform; }

        [Fact]
        public void MoveSampleMovesTwoUnitsAlongXAndBack()
        {
            // The start is checked to three decimal places; the times 1.2 and 2.2 seconds, checked
            // to one place, catch the far end (x 2) and the return (x 0).
            HostRun.Run("wait 0.1", "iTweenSample");
            Assert.Equal(0f, Object("MoveSample").position.x, 3);
            HostRun.Run("wait 1.2", "iTweenSample");
            Assert.Equal(2f, Object("MoveSample").position.x, 1);
            HostRun.Run("wait 2.2", "iTweenSample");
            Assert.Equal(0f, Object("MoveSample").position.x, 1);
        }

        [Fact]
        public void RotateSampleTurnsAQuarterTurnAboutXAndBack()
        {
            HostRun.Run("wait 0.4", "iTweenSample");
            Assert.Equal(0f, Object("RotateSample").eulerAngles.x, 3);
            // After 1.45 seconds the x angle is within two degrees of a quarter turn, and y has
            // not changed.
            HostRun.Run("wait 1.45", "iTweenSample");
            Assert.InRange(Object("RotateSample").eulerAngles.x, 88f, 92f);
            Assert.Equal(0f, Object("RotateSample").eulerAngles.y, 3);
        }

        [Fact]
        public void SampleInfoShowsItsLabelsAndOpensTheSite()
        {
            // gui prints the sample's labels and button presses the button with that caption; the
            // open request is printed as a [url] line.
            string output = HostRun.Run("wait 0.1; gui; button http://itween.pixelplacement.com", "iTweenSample");
            Assert.Contains("visit: | [http://itween.pixelplacement.com]", output);
            Assert.Contains("[url] http://itween.pixelplacement.com", output);
        }

        [Fact]
        public void PowerOfTwoRules()
        {
            // Up rounds to the next power of two and Down to the previous one, and exact powers
            // stay unchanged; 100 gives 128 and 64, and values of 1 or less give 1.
            Assert.Equal(64, TextureMathUtils.UpToPower2(64));
            Assert.Equal(64, TextureMathUtils.DownToPower2(64));
            Assert.Equal(128, TextureMathUtils.UpToPower2(100));
            Assert.Equal(64, TextureMathUtils.DownToPower2(100));
            Assert.Equal(1, TextureMathUtils.UpToPower2(1));
            Assert.Equal(1, TextureMathUtils.UpToPower2(-5));
        }

        [Fact]
        public void ProCheckStaysOff()
        {
            Assert.False(UniSWFLicense.isPro());
        }
    }
}
