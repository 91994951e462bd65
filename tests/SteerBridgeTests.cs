/*
 * Drives the steering ride and the bridge level from the menu by shortcuts, and mixes Actions into
 * the command steps so that game state can be read mid-run into local variables the closures
 * capture. Those values are asserted only after the run returns. Lever and Part turn stage or
 * bridge positions into drag commands, and Count counts whole output lines.
 */
using System;
using System.Text.RegularExpressions;
using pumpkin.display;
using Xunit;

namespace Tests
{
    /// <summary>The steering ride (SteerTrain) and the bridge level (BuildBridge), reached from the menu.</summary>
    public class SteerBridgeTests
    {
        /// <summary>Menu, build train, cargo, tipper, passengers by their right-arrow shortcuts: the ride starts, standing (speed 0 kept).</summary>
        const string ToRide = "wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 1";
        /// <summary>
        /// One more shortcut from the standing ride loads the bridge level.
        /// </summary>
        const string ToBridge = ToRide + "; key RightArrow; wait 3";

        /// <summary>Drags the speed lever to the stage x (content x = stage x + 170 at 1024x768).</summary>
        static string Lever(int stageX) { return "down handleMc; move " + stageX + " 690; up"; }

        /// <summary>Drags a bridge part (by name) to a spot in bridge units.</summary>
        static string Part(string name, float x, float y) { return "down " + name + "; move " + (x - 170) + " " + y + "; up"; }

        /// <summary>Runs the host with commands and, in between, checks (Actions) on the running game.</summary>
        static string Play(params object[] steps) { return HostRun.Play(new string[0], steps); }

        /// <summary>
        /// Multiline anchors with an optional '\r' match whole lines whatever the line ending;
        /// Escape keeps the square brackets literal.
        /// </summary>
        static int Count(string output, string line) { return Regex.Matches(output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count; }
        static DisplayObject Find(string name) { return Host.GameHost.Find(name); }

        [Fact]
        public void RideScrollsPlaysAndLoadsTheBridgeAfterTwentySeconds()
        {
            // musicOut starts at 1, outside the range asserted below, so that check fails if its
            // Action never ran.
            float musicIn = 0, musicOut = 1, ul = 0, mid = 0, bg = 0, bgPan = 0;
            string beforeTwenty = null;
            // After the lever drag and the taps, the layers are sampled ten seconds into the ride
            // and the music nine seconds later, just before twenty.
            string output = Play(ToRide, Lever(600), "wait 2",
                (Action)(() => musicIn = LevelController.Instance.music[2].volume),
                "down draleTraMc; move 968 300; up; tap wisBtnMc; wait 8",
                (Action)(() =>
                {
                    DisplayObjectContainer c = LevelController.Instance.contentHolder;
                    // The content holder's first three children are the scroll layers; the asserts
                    // require layer 0 at 0.3 and layer 1 at 0.6 of layer 2's x.
                    ul = c.getChildAt(0).x; mid = c.getChildAt(1).x; bg = c.getChildAt(2).x;
                    bgPan = ((DisplayObjectContainer)c.getChildAt(2)).getChildAt(0).x;
                }),
                "wait 9",
                (Action)(() => { musicOut = LevelController.Instance.music[2].volume; beforeTwenty = UnityEngine.Application.loadedLevelName; }),
                "wait 1");
            string ride = output.Substring(output.IndexOf("[analytics] SteerTrain started"));
            Assert.Contains("[sound] trainFlute", ride);
            Assert.Contains("[sound] trainWhistle", ride);
            Assert.Equal(0.5f, musicIn, 2);
            Assert.InRange(musicOut, 0f, 0.4f);
            // Before the twenty seconds are up the loaded scene is still lvl_passengers, so the
            // ride runs without loading a scene of its own.
            Assert.Equal("lvl_passengers", beforeTwenty);
            Assert.Equal(0.3f * bg, ul, 1);
            Assert.Equal(0.6f * bg, mid, 1);
            Assert.Equal(-500 + 2340, bgPan);
            Assert.Contains("[scene] lvl_buildBridge", ride);
        }

        [Fact]
        public void BridgeIsBuiltCrossedAndTheRideLoadsTheObstacleLevel()
        {
            int waitingFrame = 0;
            // Both flags start opposite to the values asserted, so an Action that never ran fails
            // the test.
            bool doneBeforeLast = true, done = false;
            float guiY = 1;
            // The parts go 150 bridge units apart; the flag is read once before the fourth part
            // goes in and once after.
            string output = Play(ToBridge,
                Part("bPartOne", 555, 530), Part("bPartTwo", 705, 530), Part("bPartThree", 855, 530),
                (Action)(() => doneBeforeLast = GameGlobals.Instance.bridgeCompleted),
                Part("bPartFour", 1005, 530), "wait 2",
                (Action)(() =>
                {
                    done = GameGlobals.Instance.bridgeCompleted;
                    guiY = Find("driveGUI").y;
                    waitingFrame = ((MovieClip)Find("trackAnimMc")).currentFrame;
                }),
                Lever(600), "wait 6; wait 20.5");
            string bridge = output.Substring(output.IndexOf("[analytics] BuildBridge started"));
            Assert.Equal(4, Count(bridge, "[sound] placePart"));
            Assert.False(doneBeforeLast);
            Assert.True(done);
            Assert.Equal(0, guiY);
            // While the train waits for the lever, the track animation stands on frame 30.
            Assert.Equal(30, waitingFrame);
            // Searched from the second ride start, after the bridge, so the first ride's bridge
            // load is not matched.
            string after = bridge.Substring(bridge.IndexOf("[analytics] SteerTrain started"));
            Assert.Contains("[scene] lvl_obstacle", after);
        }

        [Theory]
        [InlineData(true, false, false, false, "lvl_obstacle")]
        [InlineData(true, true, false, true, "lvl_topDown")]
        [InlineData(true, true, true, true, "lvl_passengers")]
        [InlineData(true, true, true, false, "lvl_endStation")]
        public void RideChoosesTheNextLevelByTheFlags(bool bridge, bool obstacles, bool topDown, bool boarded, string level)
        {
            // The Action sets the flags once the ride has started, and the right-arrow shortcut
            // ends it at once; the first scene line after the ride start is the level chosen.
            string output = Play(ToRide, (Action)(() =>
            {
                GameGlobals g = GameGlobals.Instance;
                g.bridgeCompleted = bridge; g.obstaclesCompleted = obstacles; g.topDownCompleted = topDown; g.boardedPassengers = boarded;
            }), "key RightArrow; wait 0.1");
            string ride = output.Substring(output.IndexOf("[analytics] SteerTrain started"));
            // Group 1 is the scene name; e.g. bridge and obstacles done, top-down not, passengers
            // boarded gives lvl_passengers.
            Assert.Equal(level, Regex.Match(ride, @"\[scene\] (\w+)").Groups[1].Value);
        }

        [Fact]
        public void RideCountsTwentySecondsOnlyAboveSpeedFifty()
        {
            string atSlow = null, beforeTwenty = null;
            // Lever at content x 605: speed 40, the ride stands by. Then 615: speed 57.75, and the count starts.
            string output = Play(ToRide, Lever(435), "wait 25",
                (Action)(() => atSlow = UnityEngine.Application.loadedLevelName), Lever(445), "wait 19.5",
                (Action)(() => beforeTwenty = UnityEngine.Application.loadedLevelName), "wait 1");
            Assert.Equal("lvl_passengers", atSlow);
            Assert.Equal("lvl_passengers", beforeTwenty);
            Assert.Contains("[scene] lvl_buildBridge", output);
        }

        [Fact]
        public void BridgePartFitsOnlyItsOwnPlaceWithinTheDropDistance()
        {
            float[] one = null, two = null, three = null, four = null;
            bool doneTooEarly = true, done = false;
            // The shortcut and 0.3 seconds reach the bridge level while its parts panel is still
            // moving in.
            string output = Play(ToRide, "key RightArrow; wait 0.3",
                Part("bPartOne", 555, 530), "wait 3",  // while the panel comes in: not taken
                (Action)(() => one = new[] { Find("bPartOne").x, Find("bPartOne").y }),
                Part("bPartOne", 555, 530),
                Part("bPartTwo", 555, 530),          // on part one's place: back to the panel
                Part("bPartThree", 855 + 140, 530),  // 140 from its place: fixed there
                Part("bPartFour", 1005 + 160, 530),  // 160 from its place: back to the panel
                (Action)(() =>
                {
                    two = new[] { Find("bPartTwo").x, Find("bPartTwo").y };
                    three = new[] { Find("bPartThree").x, Find("bPartThree").y };
                    four = new[] { Find("bPartFour").x, Find("bPartFour").y };
                }),
                Part("bPartTwo", 705, 530), "wait 0.5",
                (Action)(() => doneTooEarly = GameGlobals.Instance.bridgeCompleted),
                Part("bPartFour", 1005, 530), "wait 0.5",
                (Action)(() => done = GameGlobals.Instance.bridgeCompleted));
            // Rejected parts return to the panel (y 96); part three, 140 units off, is placed at
            // its own spot, and part four, 160 off, is not.
            Assert.Equal(new float[] { 298, 96 }, one);
            Assert.Equal(new float[] { 554, 96 }, two);
            Assert.Equal(new float[] { 855, 530 }, three);
            Assert.Equal(new float[] { 1066, 96 }, four);
            // Two wrong-place sounds, from parts two and four; the drop made while the panel was
            // coming in adds none.
            Assert.Equal(2, Count(output, "[sound] placePartWrong"));
            Assert.False(doneTooEarly);
            Assert.True(done);
        }
    }
}
