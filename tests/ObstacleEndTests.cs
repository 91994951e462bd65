/*
 * These tests cover the obstacle level and the end station, reached either by right-arrow
 * shortcuts from the menu or by starting a scene directly by name. When a scene starts directly,
 * GiveTrain runs as the first step and stands in for the build level: it puts a locomotive with
 * three carriages into GameGlobals and seeds Random, so the obstacle roll can be chosen.
 * SeedRolling finds a seed for a wanted roll. Count and Pieces read back the lines printed by dump
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ObstacleEndTests
    {
        /// <summary>
        /// The scene name is the only host argument, and the steps follow as in HostRun.Play.
        /// </summary>
        static string Run(string scene, params object[] steps) { return HostRun.Play(new[] { scene }, steps); }

        /// <summary>The train as the build level leaves it (locomotive on the given look, three carriages), and the dice set.</summary>
        static Action GiveTrain(int look, int seed) => () =>
        {
            // The locomotive's frame (look) is one of the inputs that pick the obstacle, as the
            // roll table test below shows.
            MovieClip loco = new MovieClip("flas/train_carriages.swf:locomotive");
            loco.gotoAndStop(look);
            for (int i = 1; i <= 3; i++)
                loco.addChild(new MovieClip("flas/train_carriages.swf:carriage") { name = new[] { "", "firstCart", "secondCart", "thirdCart" }[i], x = -250 * i });
            GameGlobals.Instance.locomotive = loco;
            // Seeded last, inside the step that runs before any wait, so the level's first Random
            // draw is the one SeedRolling tested.
            UnityEngine.Random.InitState(seed);
        };

        /// <summary>A seed whose first Random.Range(1, 4) is the given roll.</summary>
        static int SeedRolling(int roll)
        {
            // The integer Random.Range(1, 4) excludes 4, so only 1, 2 or 3 comes up; the loop has
            // no bound and stops at the first seed whose first draw equals roll.
            for (int seed = 0; ; seed++)
            {
                UnityEngine.Random.InitState(seed);
                if (UnityEngine.Random.Range(1, 4) == roll) return seed;
            }
        }

        /// <summary>Boot, then right-arrow shortcuts through the levels before (8 reach the obstacle, 12 the end station).</summary>
        static string Shortcuts(int n) => "wait 3" + string.Concat(Enumerable.Repeat("; key RightArrow; wait 1", n));

        /// <summary>
        /// Splitting on '\n' alone leaves any '\r' at line ends; TrimEnd removes it so whole lines
        /// compare equal.
        /// </summary>
        static int Count(string output, string line) => output.Split('\n').Count(l => l.TrimEnd() == line);

        /// <summary>The confetti pieces printed by each `dump mcConfettiHolder`.</summary>
        static List<int> Pieces(string output)
        {
            List<int> counts = new List<int>();
            // A dump header line starts a new count, and each following line indented four spaces
            // with "(unnamed)" adds one piece to it; the Count check skips such lines before the
            // first header.
            foreach (string line in output.Split('\n'))
                if (line.StartsWith("mcConfettiHolder")) counts.Add(0);
                else if (counts.Count > 0 && line.StartsWith("    (unnamed)")) counts[counts.Count - 1]++;
            return counts;
        }

        [Fact]
        public void ObstacleIsClearedAndTheTrainDrivesOffIntoTheSteeringRide()
        {
            // Whichever obstacle came up is tapped: the crossing once, a pump twice (one full pass each).
            string output = HostRun.Run(Shortcuts(8) + "; wait 7.5; dump trackpos_ref; tap clickCatcherBoom; tap waterMc; tap gassMc; wait 3; " +
                                        "tap waterMc; tap gassMc; wait 3.5; dump trackpos_ref; down handleMc; move 600 700; up; wait 10");
            // Only output from the obstacle start onward is checked, so sounds from the earlier
            // levels are not counted.
            string obstacle = output.Substring(output.IndexOf("[analytics] Obstacle started"));
            Assert.Contains("[sound] trainStop", obstacle);
            // This run sets no seed, so either obstacle kind may come up and either sound is
            // accepted.
            Assert.True(obstacle.Contains("[sound] alterTrain") || obstacle.Contains("[sound] gasFill"));
            Assert.Equal(1, Count(obstacle, "[sound] StoplightPress"));
            // Stopped before the obstacle, and still there once cleared until the lever is pulled.
            string[] stops = obstacle.Split('\n').Where(l => l.StartsWith("trackpos_ref")).ToArray();
            Assert.Equal(2, stops.Length);
            Assert.Equal(stops[0], stops[1]);
            // The steering ride must start after the stop light is pressed, not before.
            Assert.Contains("[analytics] SteerTrain started", obstacle.Substring(obstacle.IndexOf("[sound] StoplightPress")));
            Assert.True(GameGlobals.instance.obstaclesCompleted);
        }

        [Fact]
        public void TrainArrivesAtTheEndStationConfettiFallsThinsOutAndTheMenuReturns()
        {
            // trainGuyMc is dumped twice 0.6 seconds apart, and the confetti holder twice 2.9
            // seconds apart, to catch each change as it happens.
            string output = HostRun.Run(Shortcuts(12) + "; wait 1.9; dump trainGuyMc; wait 0.6; dump trainGuyMc; wait 4.8; dump mcConfettiHolder; " +
                                        "wait 2.9; dump mcConfettiHolder; wait 0.5");
            string end = output.Substring(output.IndexOf("[analytics] EndStation started"));
            Assert.Contains("[sound] trainStop", end);
            // The visible dump must come before the hidden one in the end-station output.
            Assert.Matches("trainGuyMc .* visible\n(.|\n)*trainGuyMc .* hidden", end);
            List<int> pieces = Pieces(end);
            Assert.Equal(2, pieces.Count);
            // The first count is 120 to 160 pieces; the second is at least 10 fewer yet not zero,
            // so the confetti thins out rather than vanishing at once.
            Assert.InRange(pieces[0], 120, 160);
            Assert.InRange(pieces[1], 1, pieces[0] - 10);
            Assert.Contains("[scene] lvl_mainMenu", end);
            Assert.Null(GameObject.Find("goConfettiScrapsHolder"));
            Assert.False(GameGlobals.instance.firstTimePlaying);
        }

        [Fact]
        public void ObstacleKindFollowsTheRollAndTheLocomotiveLook()
        {
            // (roll, locomotive frame) -> the tap target of the obstacle shown
            foreach ((int roll, int look, string shown) in new[] { (1, 4, "clickCatcherBoom"), (2, 1, "gassMc"), (3, 4, "gassMc"), (2, 2, "waterMc"), (3, 3, "waterMc") })
            {
                // Five separate runs, one per row; the 0.2-second wait is long enough for the
                // chosen obstacle's tap target to exist.
                Run("lvl_obstacle", GiveTrain(look, SeedRolling(roll)), "wait 0.2");
                foreach (string name in new[] { "clickCatcherBoom", "waterMc", "gassMc" })
                    Assert.True((Host.GameHost.Find(name) != null) == (name == shown), $"roll {roll}, look {look}: {name}");
            }
        }

        [Fact]
        public void PumpTakesTwoPassesAndTapsAreIgnoredOnceTheLeverIsSet()
        {
            // Look 2 with roll 2 gives the water pump; after the lever is set the last tap must
            // leave waterMc on frame 1 at its start label.
            string output = Run("lvl_obstacle", GiveTrain(2, SeedRolling(2)), "wait 7.5; tap waterMc; wait 3; dump stopLightMc; tap waterMc; wait 3.5; " +
                                "dump stopLightMc; down handleMc; move 600 700; up; tap waterMc; wait 0.5; dump waterMc");
            Assert.Contains("[sound] gasFill", output);
            // Only the output before StoplightPress is searched, so the 2/4 light after the first
            // pass is checked before the second pass.
            Assert.Contains("stopLightMc 2/4", output.Substring(0, output.IndexOf("[sound] StoplightPress")));
            Assert.Contains("stopLightMc 4/4", output);
            Assert.Equal(2, Count(output, "[sound] gasHose"));
            Assert.Contains("waterMc 1/90 start", output);
        }

        [Fact]
        public void ShowerStopsSpawningAtItsMaximumAndPiecesRetireOnlyAfterStop()
        {
            // Set inside the first Action and captured by the later ones, which all run within
            // this one host run.
            ConfettiShower shower = null;
            Run("lvl_obstacle", GiveTrain(2, 0), () =>
            {
                // The component is added by its type name and cast with as, then init starts the
                // shower.
                shower = new GameObject("goConfettiShowerHolder").AddComponent("ConfettiShower") as ConfettiShower;
                shower.init();
            }, "wait 10", () =>
            {
                // Ten seconds in, there are 250 scraps and the shower's state reads 2.
                Assert.Equal(250, GameObject.Find("goConfettiScrapsHolder").GetComponents<ConfettiScrap>().Length);
                Assert.Equal(2, shower.state);
            }, "wait 10", () =>
            {
                // Ten seconds later there are still 250 children, so no piece retires while the
                // shower runs; after stop and 12 more seconds none remain.
                Assert.Equal(250, shower.mc.numChildren);
                shower.stop();
            }, "wait 12", () => Assert.Equal(0, shower.mc.numChildren));
        }
    }
}
