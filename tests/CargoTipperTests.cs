using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The cargo level (LoadCargo) and the tipper level (Tipper), reached from the start with the build
    /// level's right-arrow train (a passenger cart, a two-section cargo cart and a tipper cart) or a train built by hand.</summary>
    public class CargoTipperTests
    {
        const string ToCargo = "wait 3; tap mcPlay; wait 5; key RightArrow; ";
        // The train stops with the front section under the crane, and the crane has unloaded it by 10.5 s.
        const string LoadBoth = ToCargo + "wait 11.5; tap clickCatcherCargo; tap craneMc; wait 6; tap clickCatcherCargo; tap craneMc; wait 5; ";
        const string Lever = "down handleMc; move guiref; up; ";
        const string ToTipper = LoadBoth + Lever + "wait 23; ";

        /// <summary>Builds a train by hand in the build level (panel carts: 1 passenger, 2 cargo, 3 big cargo, 4 tipper;
        /// the train is dragged right for the third slot) and pulls the lever.</summary>
        static string Depart(string a, string b, string c)
        {
            string drop = "down {0}; move {1} 476; up; ";
            return "wait 3; tap mcPlay; wait 16; " + string.Format(drop, a, 485) + string.Format(drop, b, 110)
                + "down 860 500; move 1600 500; up; " + string.Format(drop, c, 411) + "wait 3; " + Lever;
        }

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
            // Three big-cargo carts built by hand.
            string build = Depart("3", "3", "3");
            string nine = string.Concat(Enumerable.Repeat("tap clickCatcherCargo; ", 9));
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
        public void TipperSkipsOtherCartsFillsEachTipperCartInTurnAndWaitsForTheLever()
        {
            // Tipper, passenger and tipper carts built by hand; a tap while the train drives in is ignored.
            string tip = "tap clickCatcherTipperMc; wait 2; ";
            string output = HostRun.Run(Depart("4", "1", "4") + "wait 13; " + tip + "wait 3.5; dump trackpos_ref; dump stopLightMc; dump driveGUI; "
                + tip + "dump firstCart/cargoMc; " + tip + "dump firstCart/cargoMc; dump trackpos_ref; wait 5; dump trackpos_ref; "
                + tip + "dump thirdCart/cargoMc; " + tip + "dump thirdCart/cargoMc; dump stopLightMc; "
                + "wait 2; dump driveGUI; dump trackpos_ref; " + Lever + "wait 9");
            string tipper = After(output, "[analytics] Tipper started");
            Assert.Equal(4, Count(tipper, "[sound] alterTrain"));
            // Stops with the first cart's origin under pos_ref (680 + 250), moving on, the third cart's stop (680 + 750),
            // and no move after the filling until the lever is dragged.
            float[] x = Regex.Matches(tipper, @"trackpos_ref 1/1 - (\S+) 600")
                .Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(4, x.Length);
            Assert.InRange(x[0], 930f, 931.5f);
            Assert.InRange(x[1], 931.5f, 1429f);
            Assert.InRange(x[2], 1430f, 1431.5f);
            Assert.Equal(x[2], x[3]);
            // Each tip fills one layer: two tips for each tipper cart.
            string[] cargo = Regex.Matches(tipper, @"cargoMc (\S+) \S+ 0 0 visible\n  contentMc 1/1 - 0 0 (\w+)\n  contenttopMc 1/1 - 0 0 (\w+)")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value).ToArray();
            Assert.Equal(new[] { "11/30 visible hidden", "21/30 visible visible", "11/30 visible hidden", "21/30 visible visible" }, cargo);
            Assert.Matches(@"^stopLightMc 2/4[^$]*\nstopLightMc 4/4", tipper.Substring(tipper.IndexOf("stopLightMc")));
            Assert.Matches(@"driveGUI 1/1 - 0 512 visible[^$]*driveGUI 1/1 - 0 0 visible", tipper);
            int waited = output.LastIndexOf("\ntrackpos_ref");
            Assert.True(waited > 0 && output.IndexOf("[scene] lvl_passengers") > waited);
        }
    }
}
