using System.Linq;
using pumpkin.display;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The passenger station (Passengers in lvl_passengers) and its ticket punch. Stage points at 1024x768 (content x - 170):
    /// head of the queue 510 525, passenger at the desk 390 525, punch hand 670 600, ticket 390 330; cart 1 front 741 370,
    /// back 621 370; a passenger dragged with the pointer at y 300 lights cart 1's back seat at x 640.
    /// </summary>
    public class PassengersTests
    {
        /// <summary>Menu, build-train, cargo and tipper shortcuts: a train of passenger, cargo and tipper cart (2 seats).</summary>
        const string ByShortcuts = "wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 9";
        /// <summary>Tap the head of the queue, then tap the punch hand twice (lock, punch).</summary>
        const string Punch = "; tap 510 525; wait 3; tap 670 600; wait 0.5; tap 670 600; wait 3";
        const string Leave = "; down handleMc; move 760 690; up; wait 9";
        /// <summary>Steering ride, bridge, obstacles and top-down puzzle by their shortcuts, back to the station.</summary>
        const string ToNextStation = "; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 3"
            + "; key RightArrow; wait 3; key RightArrow; wait 3; key RightArrow; wait 9";
        static readonly string[] Names = { "passOldLadyMc", "pasBoyMc", "pasChaufforMc", "pasDadMc", "pasMomMc", "pasPinkGirlMc" };

        static MovieClip Seat(string cart, string seat)
        {
            MovieClip c = Host.GameHost.Find(cart) as MovieClip;
            return c.getChildByName(seat).getChildByName("passagersMc") as MovieClip;
        }

        static MovieClip Clip(string path) { return Host.GameHost.Find(path) as MovieClip; }

        static string Rider(MovieClip passagersMc) { return passagersMc.visible ? Names[passagersMc.currentFrame - 1] : null; }

        static int[] Boarded() { return Enumerable.Range(0, 6).Except(GameGlobals.Instance.lsRemainingPassengerIdxs).ToArray(); }

        [Fact]
        public void BoardsTheFirstStationsPassengersAndLeaves()
        {
            // Three passenger carts dragged from the panel (the third after dragging the train right), the lever, then the station.
            string output = HostRun.Run("wait 3; key RightArrow; wait 14; down 1; move 485 560; up; wait 1; down 1; move 110 560; up; wait 1"
                + "; down 860 540; move 1260 540; up; wait 1; down 1; move 135 560; up; wait 3" + Leave + "; wait 11"
                + string.Concat(Enumerable.Repeat(Punch + "; tap 390 525; wait 1", 4)) + "; dump stopLightMc; wait 1.5; dump driveGUI" + Leave);
            Assert.Contains("Stationnumber: 1", output);
            Assert.Contains("Number of passengers to line up: 4", output);
            Assert.Equal(4, output.Split("PunchScene punchDone!").Length - 1);
            Assert.Contains("Aaaaallll aboard!\n[sound] StoplightPress", output);
            Assert.Contains("stopLightMc 4/4", output);
            Assert.Contains("driveGUI 1/1 - 0 0 visible", output);
            Assert.Contains("[analytics] SteerTrain started", output);
            // Tapped aboard, each takes the first vacant seat, front before back, cart by cart: carts 1 and 2 fill, cart 3 stays empty.
            string[] seated = { Rider(Seat("firstCart", "frontMc")), Rider(Seat("firstCart", "backMc")),
                                Rider(Seat("secondCart", "frontMc")), Rider(Seat("secondCart", "backMc")) };
            Assert.Null(Rider(Seat("thirdCart", "frontMc")));
            Assert.Equal(Boarded().Select(i => Names[i]).OrderBy(n => n), seated.OrderBy(n => n));
            Assert.Equal(2, GameGlobals.Instance.lsRemainingPassengerIdxs.Count);
            Assert.Equal(4, GameGlobals.Instance.numPassengersOnBoard);
            Assert.Equal(4, GameGlobals.Instance.currentNumPassengersOnBoard);
            Assert.True(GameGlobals.Instance.boardedPassengers);
            Assert.False(GameGlobals.Instance.atStation);
            Assert.Equal(2, GameGlobals.Instance.passengerStationNumber);
        }

        [Fact]
        public void DraggedPassengerTakesTheLitSeatAndHintsFollowTheSteps()
        {
            string output = HostRun.Run(ByShortcuts + "; wait 3; dump Finger1Mc" + Punch + "; wait 17; dump Finger4Mc"
                + "; down 390 525; move 640 300; wait 0.1; up; wait 0.1");
            Assert.Contains("Number of passengers to line up: 1", output);
            Assert.Matches(@"Finger1Mc \S+ - 680 380 visible", output);
            // Step 4's drag hand, about 10 s after the step-2 delay ran out, moves toward cart 1 (the middle cart is a cargo cart).
            Assert.Matches(@"Finger4Mc \S+ finger_\S+ [\d.]+ [\d.]+ visible", output);
            // Over cart 1's back seat it lights (scale 1.4, craneDrop); on release the rider sits there, not in the vacant front.
            Assert.Contains("[sound] clickHold\n[sound] craneDrop\n[sound] clickRelease\nAaaaallll aboard!", output.Replace("\r", ""));
            MovieClip back = Seat("firstCart", "backMc");
            Assert.Equal(Names[Boarded()[0]], Rider(back));
            Assert.Null(Rider(Seat("firstCart", "frontMc")));
            Assert.Equal(1f, (back.parent as MovieClip).scaleX);
            Assert.Equal(0.5f, GameGlobals.Instance.passengerScaleInTrain);
        }

        [Fact]
        public void PunchHandFollowsTheDragLocksNearTheTicketAndPunchesOnTheNextPress()
        {
            string output = HostRun.Run(ByShortcuts + "; tap 510 525; wait 3; wait 10; dump Finger2Mc"
                + "; down 670 600; wait 0.2; dump clickHandMc; move 300 600; move 470 410; wait 0.2; dump klipperMc; up; wait 12; dump Finger3Mc"
                + "; tap 470 410; wait 1.2; dump TicketManMc; dump passOldLadyMc");
            Assert.Matches(@"Finger2Mc \S+ - 780 540 visible", output);
            // Pressed at its start, D = 9 steps away: the last move frame minus 9.
            Assert.Contains("clickHandMc 11/31 move 760 520 visible", output);
            // The tip may not go more than 150 left of the ticket; the drag to the ticket locks before any release.
            Assert.Contains(" Not within bounds!", output);
            Assert.Matches(@"klipperMc 14/27 lockPose 0 0 visible\s+clickHandMc 21/31 push 560 330 visible", output);
            Assert.Matches(@"Finger3Mc \S+ - 780 540 visible", output);
            Assert.Contains("onClickHandMove\n[sound] holePunch", output.Replace("\r", ""));
            Assert.Contains("PunchScene punchDone!", output);
            Assert.Matches(@"TicketManMc (4[1-9]|5\d|60)/61 cut", output);
            Assert.Null(Clip("klipperMc"));
            Assert.Contains("Ready to move passenger into cart", output);
        }

        [Fact]
        public void RidersAreDroppedOffAtTheNextStationsAndTheTrainLeavesTheLastEmpty()
        {
            // Station 1: the rider goes to the back seat. Station 2: the empty front ignores a press, the back rider is
            // dropped, the new passenger is tapped into the first vacant seat (front). Station 3: the back seat emptied at
            // station 2 stays empty; dropping the front rider empties the train and turns the light green.
            string output = HostRun.Run(ByShortcuts + Punch + "; down 390 525; move 640 300; up; wait 1" + Leave + ToNextStation
                + "; tap 741 370; wait 1; dump stopLightMc; tap 621 370; wait 1" + Punch + "; tap 390 525; wait 1" + Leave
                + "; key RightArrow; wait 9; tap 621 370; wait 1; dump stopLightMc; tap 741 370; wait 1");
            string[] stations = output.Split("Stationnumber: ");
            Assert.Equal(4, stations.Length);
            Assert.DoesNotContain("Dropping passenger", stations[1]);
            Assert.Equal(1, stations[2].Split("Dropping passenger").Length - 1);
            Assert.Contains("stopLightMc 2/4", stations[2]);
            Assert.Contains("Number of passengers to line up: 1", stations[2]);
            Assert.Matches(@"stopLightMc 2/4[^\n]*\s+Dropping passenger\s+\[sound\] StoplightPress", stations[3]);
            Assert.Equal(1, stations[3].Split("Dropping passenger").Length - 1);
            Assert.False(Seat("firstCart", "frontMc").visible);
            Assert.False(Seat("firstCart", "backMc").visible);
            Assert.Equal(1, GameGlobals.Instance.numPassengersOnBoard);
            Assert.Equal(0, GameGlobals.Instance.currentNumPassengersOnBoard);
            Assert.False(GameGlobals.Instance.boardedPassengers);
            Assert.Equal(3, GameGlobals.Instance.passengerStationNumber);
            // The rider dropped here stands on the platform at half scale, idling.
            MovieClip rider = Host.GameHost.Find("bgPassengerMc").parent.getChildByName(Names[GameGlobals.Instance.lsRemainingPassengerIdxs[0]]) as MovieClip;
            Assert.True(rider.visible);
            Assert.Equal(600f, rider.y);
            Assert.Equal(0.5f, rider.scaleX);
            Assert.Equal("idle", rider.currentLabel);
        }
    }
}
