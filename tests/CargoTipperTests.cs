using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The cargo level (LoadCargo) and the tipper level (Tipper), reached from the start with the build
    /// level's right-arrow train: a passenger cart, a two-section cargo cart and a tipper cart.</summary>
    public class CargoTipperTests
    {
        const string ToCargo = "wait 3; tap mcPlay; wait 5; key RightArrow; ";
        // The train stops with the front section under the crane, and the crane has unloaded it by 10.5 s.
        const string LoadBoth = ToCargo + "wait 11.5; tap clickCatcherCargo; tap craneMc; wait 6; tap clickCatcherCargo; tap craneMc; wait 5; ";
        const string Lever = "down handleMc; move guiref; up; ";
        const string ToTipper = LoadBoth + Lever + "wait 23; ";

        static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }

        /// <summary>The output after the last line that starts with marker.</summary>
        static string After(string output, string marker) { return output.Substring(output.LastIndexOf("\n" + marker) + 1); }

        [Fact]
        public void CargoCartIsLoadedAndTheTrainDrivesOffToTheTipper()
        {
            string output = HostRun.Run(LoadBoth + "dump driveGUI; wait 3; dump pos_ref; " + Lever + "wait 12; dump secondCart");
            Assert.Contains("driveGUI 1/1 - 0 0 visible", output);
            int waited = output.IndexOf("\npos_ref 1/1");
            Assert.True(waited > 0 && output.IndexOf("[scene] lvl_tipper") > waited);
            Assert.Equal(4, Count(output, "[sound] alterTrain"));
            Assert.Equal(4, Count(output, "[sound] trainWrench2"));
            // Both sections keep the loaded cargo (one choice step on from the default) in the tipper level.
            Assert.Equal(2, Count(After(output, "secondCart"), "contentMc 3/5 - 0 0 visible"));
        }

        [Fact]
        public void TipperCartIsFilledAndTheTrainDrivesOffToThePassengers()
        {
            string output = HostRun.Run(ToTipper + "tap clickCatcherTipperMc; wait 2; tap clickCatcherTipperMc; wait 4; dump driveGUI; "
                + "dump thirdCart; wait 3; dump pos_ref; " + Lever + "wait 12; tap thirdCart; wait 1; dump cargoMc");
            Assert.Contains("driveGUI 1/1 - 0 0 visible", output);
            Assert.Contains("cargoMc 21/30 Click_anim 0 0 visible\n    contentMc 1/1 - 0 0 visible\n    contenttopMc 1/1 - 0 0 visible", output);
            int waited = output.IndexOf("\npos_ref 1/1");
            Assert.True(waited > 0 && output.IndexOf("[scene] lvl_passengers") > waited);
            Assert.True(GameGlobals.Instance.tipperCompleted);
            // tipperCompleted makes a tap on the tipper cart play its click animation in the later level.
            Assert.Contains("[sound] TipperCartClick", output);
            Assert.StartsWith("cargoMc 30/30 Click_anim", After(output, "cargoMc"));
        }

        [Fact]
        public void CargoCartGivesAFrontThenABackStopAndTheChoiceWrapsAround()
        {
            string output = HostRun.Run(ToCargo + "wait 10.5; dump trackpos_ref; tap clickCatcherCargo; tap clickCatcherCargo; "
                + "tap clickCatcherCargo; tap clickCatcherCargo; dump craneMc; tap craneMc; wait 6; dump trackpos_ref; dump craneMc");
            // Front stop: pos_ref.x + |cart.x + w/2| = 680 + |-500 + 55|; back stop 680 + |-500 - 55|.
            Assert.Matches(@"trackpos_ref 1/1 - 112[5-6](\.\d)? 600", output);
            Assert.Matches(@"trackpos_ref 1/1 - 123[5-6](\.\d)? 600", output);
            // Four steps from the default 2 wrap round the five choices to 1, and that is what the front section gets.
            Assert.Contains("sectionMc 2/2 - 0 330 visible\n    contentMc 1/5 - 0 0 visible", output);
            string crane = After(output, "craneMc");
            Assert.StartsWith("craneMc 65/300 section_off_done", crane);
            string cart = After(output, "  secondCart");
            Assert.Contains("backMc 2/2 - -60 0 hidden", cart);
            Assert.Contains("frontMc 2/2 - 60 0 visible\n        contentMc 1/5 - 0 0 visible", cart);
        }

        [Fact]
        public void BigCargoCartsGiveOneStopEachTheChoiceWrapsAndTheSteeringRideFollows()
        {
            // Three big-cargo carts built by hand (panel cart 3 dropped on the slots; the train dragged for the third).
            string drop = "down 3; move {0} 476; up; ";
            string build = "wait 3; tap mcPlay; wait 16; " + string.Format(drop, 485) + string.Format(drop, 110)
                + "down 860 500; move 1600 500; up; " + string.Format(drop, 411) + "wait 3; " + Lever;
            string nine = string.Concat(System.Linq.Enumerable.Repeat("tap clickCatcherCargo; ", 9));
            string output = HostRun.Run(build + "wait 22; dump trackpos_ref; dump craneMc; " + nine + "dump craneMc; tap craneMc; wait 9; "
                + "dump trackpos_ref; tap clickCatcherCargo; tap craneMc; wait 9; dump trackpos_ref; tap clickCatcherCargo; tap craneMc; "
                + "wait 3; " + Lever + "wait 9; dump locomotive");
            // Stops with each cart's origin under pos_ref: 680 + 250, 500, 750.
            Assert.Matches(@"trackpos_ref 1/1 - 930 600[^$]*trackpos_ref 1/1 - 1180 600[^$]*trackpos_ref 1/1 - 1430 600", output);
            // Unloaded: the choice starts on option 2; nine steps wrap round the ten options to 1.
            Assert.Contains("craneMc 230/300 big_off_done 680 60 visible\n  sectionMc 2/10", output);
            Assert.Contains("craneMc 230/300 big_off_done 680 60 visible\n  sectionMc 1/10", output);
            Assert.Equal(6, Count(output, "[sound] trainWrench2"));
            // No tipper or passenger cart: the steering ride follows, and the carts keep their cargo.
            Assert.Contains("[analytics] SteerTrain started", output);
            string train = After(output, "locomotive");
            Assert.Contains("firstCart 3/5 - -250 0 visible\n    bodyMc 1/1 - 0 0 visible\n    backwheelMc 1/1 - -70 -25 visible\n    "
                + "frontwheelMc 1/1 - 70 -25 visible\n    hiliteMc 2/2 - 0 0 visible\n    cargoMc 1/10 - 0 0 visible", train);
            Assert.Equal(2, Count(train, "cargoMc 3/10 - 0 0 visible"));
        }

        [Fact]
        public void CraneWaitsForACargoChoiceAndTheHintsFollowTheSteps()
        {
            string output = HostRun.Run(ToCargo + "wait 8; tap clickCatcherCargo; wait 2.5; tap craneMc; dump craneMc; dump FingerCargoMc; "
                + "wait 4.5; dump FingerCargoMc; wait 1; dump FingerCargoMc; tap clickCatcherCargo; dump FingerCargoMc; wait 4.8; "
                + "dump FingerCrainMc; wait 0.5; dump FingerCrainMc; tap craneMc; dump FingerCrainMc; wait 1; dump craneMc");
            // A cargo tap while the train drives and a crane tap before any choice do nothing.
            Assert.Contains("craneMc 65/300 section_off_done", output);
            Assert.Equal(2, Count(output, "[sound] alterTrain"));
            Assert.Matches(@"FingerCargoMc \S+ - 700 470 hidden\s+FingerCargoMc \S+ - 700 470 hidden\s+FingerCargoMc \S+ - 700 470 visible\s+"
                + @"\[sound\] alterTrain\s+FingerCargoMc \S+ - 700 470 hidden", output);
            Assert.Matches(@"FingerCrainMc \S+ - 900 200 hidden\s+FingerCrainMc \S+ - 900 200 visible\s+\[sound\] alterTrain\s+"
                + @"FingerCrainMc \S+ - 900 200 hidden", output);
            Assert.Contains("section_on", After(output, "craneMc"));
        }

        [Fact]
        public void TipperIgnoresTapsWhileTheTrainMovesAndEachTipFillsOneLayer()
        {
            string output = HostRun.Run(LoadBoth + Lever + "wait 14; tap clickCatcherTipperMc; wait 8; dump trackpos_ref; dump stopLightMc; dump driveGUI; "
                + "tap clickCatcherTipperMc; wait 2; dump cargoMc; wait 5; dump FingerTipperMc; tap clickCatcherTipperMc; wait 2; dump cargoMc; "
                + "dump stopLightMc; wait 5; dump pos_ref");
            string tipper = After(output, "[analytics] Tipper started");
            Assert.Equal(2, Count(tipper, "[sound] alterTrain"));
            // The passenger and cargo carts are passed by: the only stop has the tipper cart under the tipper (680 + 750).
            Assert.Matches(@"trackpos_ref 1/1 - 143[01](\.\d)? 600", tipper);
            Assert.Contains("stopLightMc 2/4", tipper);
            Assert.Contains("driveGUI 1/1 - 0 512 visible", tipper);
            Assert.Contains("cargoMc 11/30 Fill_anim02 0 0 visible\n  contentMc 1/1 - 0 0 visible\n  contenttopMc 1/1 - 0 0 hidden", tipper);
            Assert.Matches(@"FingerTipperMc \S+ - 720 320 visible", tipper);
            Assert.Contains("cargoMc 21/30 Click_anim 0 0 visible\n  contentMc 1/1 - 0 0 visible\n  contenttopMc 1/1 - 0 0 visible", tipper);
            Assert.Contains("stopLightMc 4/4", tipper);
            // Filled, but the lever is untouched: the train waits.
            Assert.DoesNotContain("[scene] lvl_passengers", output);
        }
    }
}
