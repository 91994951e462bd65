using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using pumpkin.display;
using Xunit;

namespace Tests
{
    /// <summary>The top-down track puzzle (TopDown), reached through the menu and the build-train screen's LeftArrow key.</summary>
    public class TopDownTests
    {
        const string ToTopDown = "wait 3; tap mcPlay; wait 5; key LeftArrow; wait 5";

        static int Frame(string output, string name)
        {
            Match m = Regex.Match(output, @"^\s*" + name + @" (\d+)/", RegexOptions.Multiline);
            Assert.True(m.Success, name + " not in the display list");
            return int.Parse(m.Groups[1].Value);
        }

        static float X(string output, string name)
        {
            Match m = Regex.Match(output, @"^\s*" + name + @" \S+ \S+ (\S+) ", RegexOptions.Multiline);
            Assert.True(m.Success, name + " not in the display list");
            return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>Shortest path of open cells (names "col row") from the start row to the exit row, read from a dump.</summary>
        static List<string> Route(string dump)
        {
            int startRow = Frame(dump, "leftGfxMc") - 1, endRow = Frame(dump, "rightGfxMc") - 1;
            HashSet<string> blocked = new HashSet<string>();
            foreach (Match m in Regex.Matches(dump, @"^\s*([0-4][0-3]) ([5-8])/13", RegexOptions.Multiline))
                blocked.Add(m.Groups[1].Value);
            string from = "0" + startRow, to = "4" + endRow;
            Dictionary<string, string> back = new Dictionary<string, string> { [from] = null };
            Queue<string> queue = new Queue<string>(new[] { from });
            while (queue.Count > 0)
            {
                string cell = queue.Dequeue();
                int c = cell[0] - '0', r = cell[1] - '0';
                foreach (int[] d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
                {
                    int nc = c + d[0], nr = r + d[1];
                    string next = "" + nc + nr;
                    if (nc < 0 || nc > 4 || nr < 0 || nr > 3 || blocked.Contains(next) || back.ContainsKey(next)) continue;
                    back[next] = cell;
                    queue.Enqueue(next);
                }
            }
            List<string> route = new List<string>();
            for (string cell = to; cell != null; cell = back[cell]) route.Insert(0, cell);
            Assert.Equal(from, route[0]);
            return route;
        }

        /// <summary>Hover and press the start cell, drag centre to centre along the route, then on into the finish if asked.</summary>
        static string Stroke(List<string> route, bool intoFinish)
        {
            string s = "move " + route[0] + "; down " + route[0];
            for (int i = 1; i < route.Count; i++) s += "; move " + route[i];
            return s + (intoFinish ? "; move end" : "") + "; up";
        }

        [Fact]
        public void DrawingARouteToTheFinishDrivesTheTrainThroughAndHandsOverToTheRide()
        {
            string before = HostRun.Play(new string[0], HostRun.Seed(1), ToTopDown + "; dump");
            Assert.Contains("[analytics] TopDown started", before);
            Assert.Equal(2, Frame(before, "start"));
            Assert.Equal(2, Frame(before, "end"));
            Assert.Equal(2, Frame(before, "stopLightMc"));
            Assert.InRange(X(before, "locomotive"), 225, 227);       // drove in and stopped on the start tile
            Assert.True(X(before, "firstCart") < X(before, "locomotive"));
            List<string> route = Route(before);

            string output = HostRun.Play(new string[0], HostRun.Seed(1), ToTopDown + "; " + Stroke(route, true) + "; wait 1.5; dump; wait 1.5; dump locomotive; dump firstCart; wait 20");
            string accepted = output.Substring(output.IndexOf("[sound] StoplightPress"));
            Assert.Equal(4, Frame(accepted, "stopLightMc"));
            Assert.Contains("clearBtn 1/1 - 1070 725 hidden", accepted);
            foreach (string cell in route) Assert.Contains(Frame(accepted, cell), new[] { 2, 4 });
            // The carts are the ones built: passenger, cargo and tipper (BuildTrain's LeftArrow sets them).
            Assert.Equal(1, Frame(accepted, "firstCart"));
            Assert.Equal(2, Frame(accepted, "secondCart"));
            Assert.Equal(4, Frame(accepted, "thirdCart"));
            string driving = accepted.Substring(accepted.IndexOf("\nlocomotive "));
            Assert.True(X(driving, "locomotive") > 300);
            Assert.True(X(driving, "firstCart") < X(driving, "locomotive"));
            Assert.True(GameGlobals.Instance.topDownCompleted);
            Assert.Contains("[analytics] SteerTrain started", output);
        }

        [Fact]
        public void ARouteThatMissesTheFinishIsNotAcceptedAndClearWipesIt()
        {
            List<string> route = Route(HostRun.Play(new string[0], HostRun.Seed(2), ToTopDown + "; dump"));
            // Released on the exit cell without leaving it into the finish: the exit cell opens nowhere.
            string output = HostRun.Play(new string[0], HostRun.Seed(2), ToTopDown + "; " + Stroke(route, false) + "; wait 3; dump; tap clearBtn; wait 0.5; dump; "
                + Stroke(route, true) + "; wait 0.5; dump stopLightMc");
            string[] dumps = output.Split("(unnamed) - - 0 0 visible");
            string missed = dumps[1], cleared = dumps[2];
            Assert.Equal(2, Frame(missed, "stopLightMc"));
            Assert.InRange(X(missed, "locomotive"), 225, 227);       // the train waits at the start
            Assert.Contains(Frame(missed, route[0]), new[] { 2, 4 });    // the drawn part is laid as track
            Assert.DoesNotContain("StoplightPress", dumps[0] + missed);

            foreach (string cell in route) Assert.Equal(1, Frame(cleared, cell));
            Assert.Equal(225 + 150 / 4f, X(cleared, "locomotive"));   // back on the start tile
            Assert.True(X(cleared, "firstCart") < X(cleared, "locomotive"));
            Assert.DoesNotContain("StoplightPress", cleared.Substring(0, cleared.IndexOf("thirdCart")));

            Assert.Contains("stopLightMc 4/4", output);              // the wiped grid takes a new route
        }

        [Fact]
        public void TheCartsShowTheCargoLoadedEarlier()
        {
            // Build (RightArrow gives passenger, cargo, tipper carts), load the cargo cart's front section,
            // then skip on through the levels (steering rides between them) to lvl_topDown.
            string commands = "wait 3; tap mcPlay; wait 5; key RightArrow; wait 8; tap clickCatcherCargo; wait 1; tap craneMc; wait 12; "
                + "tap clickCatcherCargo; wait 1; tap craneMc; wait 12";
            for (int i = 0; i < 8; i++) commands += "; key RightArrow; wait 3";
            string output = HostRun.Run(commands + "; wait 2; dump secondCart");
            Assert.Contains("[scene] lvl_topDown", output);
            MovieClip loaded = (GameGlobals.Instance.locomotive.getChildByName("secondCart") as MovieClip).getChildByName("frontMc") as MovieClip;
            int content = (loaded.getChildByName("contentMc") as MovieClip).currentFrame;
            Assert.NotEqual(1, content);
            string cart = output.Substring(output.LastIndexOf("secondCart "));
            Assert.Equal(2, Frame(cart, "secondCart"));
            Assert.Equal(loaded.currentFrame, Frame(cart, "frontTvMc"));
            Assert.Equal(content, Frame(cart, "contentTvMc"));
        }
    }
}
