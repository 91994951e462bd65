using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The build-train level (BuildTrain) and the speed controls (SpeedGUI), played from the menu.</summary>
    public class BuildTrainTests
    {
        // At 1024x768 the train stops with its slots at stage x 485, 110 and -265; a dragged cart's origin
        // hangs 124 px below the pointer, so a drop at pointer y 476 lands on the rail (y 600).
        const string ToPanel = "wait 3; tap mcPlay; wait 16; ";
        static string Drop(string cart, float x) { return "down " + cart + "; move " + x + " 476; up; "; }
        // Panel carts: 1 passenger, 2 cargo, 3 big cargo, 4 tipper. The third slot comes on screen once the
        // train is dragged right to its limit (locomotive at stage x 1536: slots 1161, 786, 411).
        static string Build(string a, string b, string c)
        {
            return ToPanel + Drop(a, 485) + Drop(b, 110) + "down 860 500; move 1600 500; up; " + Drop(c, 411) + "wait 3; ";
        }
        const string PullLever = "down handleMc; move 600 700; up; ";

        static string Line(string output, string name)
        {
            return output.Split('\n').Last(l => l.TrimStart().StartsWith(name + " "));
        }
        static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }

        [Fact]
        public void BuildsAThreeCartTrainAndDepartsToTheLevelTheCartsChoose()
        {
            string output = HostRun.Run("wait 3; tap mcPlay; wait 24; dump FingerMenuMc; "
                + Drop("2", 485) + Drop("1", 110) + "down 860 500; move 1600 500; up; " + Drop("4", 411)
                + "wait 6; dump stopLightMc; dump driveGUI; dump locomotive; " + PullLever + "wait 8");

            int entered = output.IndexOf("[sound] enterTrain"), stopped = output.IndexOf("[sound] trainStop");
            Assert.True(entered > 0 && stopped > entered && stopped < output.IndexOf("[sound] placeCart"));
            Assert.Contains("visible", Line(output, "FingerMenuMc"));      // panel hint after 5 s
            Assert.Equal(4, Count(output, "[sound] placeCart"));            // three drops and the press on the train
            Assert.StartsWith("stopLightMc 4/4", Line(output, "stopLightMc").Trim());
            Assert.Contains("driveGUI 1/1 - 0 0 visible", output);          // speed controls slid up
            Assert.Contains("640 640 visible", output);                      // speed hint
            Assert.Contains("firstCart 2/5", output);
            Assert.Contains("secondCart 1/5", output);
            Assert.Contains("thirdCart 4/5", output);
            Assert.Contains("[scene] lvl_loadCargo", output);
            Assert.True(GameGlobals.Instance.gotCargo && GameGlobals.Instance.gotTipperCargo && GameGlobals.Instance.gotPassenger);
            Assert.Equal(300f, GameGlobals.Instance.speed);
        }

        [Fact]
        public void SpeedControlsHornWhistleAndLever()
        {
            // Horn cord (rests at stage 928..1008 x 0..150): pulled down and further down, released.
            string output = HostRun.Run(Build("2", "1", "3") + "dump handleMc; dump locomotive; wait 2; dump locomotive; "
                + "down 968 75; move 968 200; move 968 260; dump draleTraMc; up; wait 1; dump draleTraMc; "
                + "tap wisBtnMc; dump wisBtnMc; down handleMc; move 512 700; dump handleMc");
            SpeedGUI gui = (SpeedGUI)UnityEngine.GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");
            Assert.Equal(175f, gui.getSpeed(), 3);   // lever at guiref's centre: (100 + 0) * 1.75

            string[] lines = output.Split('\n');
            Assert.StartsWith("handleMc 1/1 - 598 740", lines.First(l => l.Contains("handleMc")).Trim()); // start: left clamp
            string[] loco = lines.Where(l => l.StartsWith("locomotive ")).ToArray();
            Assert.Equal(loco[0], loco[1]);          // speed 0 until the lever is touched: the train stands
            Assert.Equal(1, Count(output, "[sound] trainFlute"));
            string[] horn = lines.Where(l => l.Contains("draleTraMc")).ToArray();
            Assert.Contains(" 1098 185 ", horn[0]);  // follows the pointer down
            Assert.Contains(" 1098 0 ", horn[1]);    // springs back on release
            Assert.Contains("[sound] trainWhistle", output);
            Assert.Contains(" click ", Line(output, "wisBtnMc"));
            Assert.StartsWith("handleMc 1/1 - 682 740", Line(output, "handleMc").Trim());
        }

        [Fact]
        public void DropsCountWithin150OfASlotAndAFilledSlotIsReplaced()
        {
            // 140 from slot 1: placed; 160 from slot 2: not; the tipper replaces the cargo cart in slot 1
            // without counting, so the passenger cart makes two carts and the light stays red.
            string output = HostRun.Run(ToPanel + Drop("2", 485 + 140) + Drop("3", 110 + 160) + "wait 0.5; dump secondCart; "
                + Drop("4", 485) + Drop("1", 110) + "wait 1; dump locomotive; dump stopLightMc");
            Assert.Equal(3, Count(output, "[sound] placeCart"));
            Assert.StartsWith("secondCart 5/5", output.Split('\n').First(l => l.Contains("secondCart")).Trim());
            Assert.Contains("firstCart 4/5", output);
            Assert.Contains("secondCart 1/5", output);
            Assert.StartsWith("stopLightMc 2/4", Line(output, "stopLightMc").Trim());
        }

        [Fact]
        public void TapsToggleDoorsAndLookAndAVerticalDragRemovesACart()
        {
            // A full train is built, then its middle cart (stage x 786) is dragged up a little (snaps back)
            // and then far (removed): the light turns red and the panel comes back.
            string output = HostRun.Run(Build("2", "1", "3") + "tap 1161 500; dump firstCart; tap 1536 500; "
                + "down 786 500; move 786 420; up; wait 0.1; dump secondCart; "
                + "down 786 500; move 786 250; up; wait 2.5; dump");
            string[] lines = output.Split('\n');
            string doors = lines.First(l => l.Trim().StartsWith("backMc"));
            Assert.StartsWith("backMc 1/2", doors.Trim());                        // doors: last frame -> first
            Assert.StartsWith("locomotive 2/4", Line(output, "locomotive").Trim()); // next look
            Assert.StartsWith("secondCart 1/5", lines.First(l => l.Trim().StartsWith("secondCart")).Trim());
            Assert.StartsWith("secondCart 5/5", Line(output, "secondCart").Trim());
            Assert.StartsWith("stopLightMc 2/4", Line(output, "stopLightMc").Trim());
            Assert.Contains("(unnamed) 1/1 - 0 -50 visible", output);              // the panel is back
        }

        [Fact]
        public void NextLevelIsTipperBeforePassengers()
        {
            string tipper = HostRun.Run(Build("1", "4", "1") + PullLever + "wait 8");
            Assert.Contains("[scene] lvl_tipper", tipper);
            string passengers = HostRun.Run(Build("1", "1", "1") + PullLever + "wait 8");
            Assert.Contains("[scene] lvl_passengers", passengers);
            Assert.DoesNotContain("lvl_loadCargo", tipper + passengers);
        }
    }
}
