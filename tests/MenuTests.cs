/*
 * Each test boots the host through HostRun with typed command strings, then checks the printed log
 * lines and the game state the run leaves behind. Most tests call HostRun several times, each run
 * longer than the last, so that one command list stops just before an event and the next goes past
 * it. Test parallelization is off for the assembly, so static state such as
 * Application.targetFrameRate, Host.GameHost.Find and LevelController.Instance is read after a run
 * with no other test running.
 */
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void BootStartsAnalyticsAndLoadsTheMenu()
        {
            // One second after boot is enough for the analytics start, the frame-rate setting and
            // the menu scene load checked below.
            string output = HostRun.Run("wait 1");
            Assert.Contains("[analytics] session started", output);
            // Read from the static Application after the run ends, so it holds the value boot
            // left.
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Contains("[scene] lvl_mainMenu", output);
        }

        [Fact]
        public void KindleFlipsTheOrientationAndLoadsTheMenuSixSecondsLater()
        {
            // With the device argument, the menu is still unloaded at 5.5 seconds and loaded at
            // 6.5, which brackets the six-second delay.
            string early = HostRun.Run("wait 5.5", "--device", "Amazon KFOT");
            Assert.Contains("[orientation] LandscapeRight", early);
            Assert.Contains("[orientation] AutoRotation", early);
            Assert.DoesNotContain("[scene] lvl_mainMenu", early);
            // Guards the orientation switch: any exception text printed during these steps fails
            // the test.
            Assert.DoesNotContain("Exception", early);
            Assert.Contains("[scene] lvl_mainMenu", HostRun.Run("wait 6.5", "--device", "Amazon KFOT"));
        }

        [Fact]
        public void PlaySlidesTheButtonAndLoadsTheBuildTrainLevel()
        {
            HostRun.Run("wait 0.2");
            // Find returns a DisplayObject, so it is cast to MovieClip to read y; at 0.2 seconds
            // the button has not yet reached its resting place.
            Assert.True(((MovieClip)Host.GameHost.Find("mcPlay")).y > 800, "the button starts below the screen");
            HostRun.Run("wait 1.8");
            // After two seconds in all the slide has ended at y 560, compared to one decimal
            // place.
            Assert.Equal(560f, ((MovieClip)Host.GameHost.Find("mcPlay")).y, 1);
            // Tapped once the button rests: the promo overlay shows and hides, the button sound
            // plays and the button starts sliding away.
            string output = HostRun.Run("wait 2; tap mcPlay; wait 0.5");
            MovieClip play = (MovieClip)Host.GameHost.Find("mcPlay");
            Assert.Contains("[promo] show", output);
            Assert.Contains("[sound] btn_sound", output);
            Assert.Contains("[promo] hide", output);
            Assert.True(play.y > 560, "the button slides out");
            // Three seconds after the tap the build-train level loads; the right-arrow key at 0.5
            // seconds reaches the same level as a shortcut.
            Assert.Contains("[scene] lvl_buildTrain", HostRun.Run("wait 2; tap mcPlay; wait 3"));
            Assert.Contains("[scene] lvl_buildTrain", HostRun.Run("wait 0.5; key RightArrow"));
        }

        [Fact]
        public void PlayReleasedBeforeTheOverlayKeepsItHidden()
        {
            // A tap at 0.2 seconds, while the button is still sliding in, never brings the promo
            // overlay up.
            string output = HostRun.Run("wait 0.2; tap mcPlay; wait 2");
            Assert.DoesNotContain("[promo] show", output);
        }

        [Fact]
        public void QuitDialogOpensClosesAndHoldsTheMenuAtDone()
        {
            // Escape pressed right after the play tap opens the quit dialog, and even four seconds
            // later the pending level load has not happened.
            string output = HostRun.Run("wait 1; tap mcPlay; key Escape; wait 4");
            Assert.True(LevelController.Instance.showingQuitMenu());
            Assert.Equal("on", ((MovieClip)LevelController.Instance.contentHolder.getChildByName("mcDialogQuit")).currentLabel);
            Assert.DoesNotContain("[scene] lvl_buildTrain", output);
            // Tapping No closes the dialog, the held play tap then goes through to the build-train
            // level, and nothing quits.
            output = HostRun.Run("wait 1; tap mcPlay; key Escape; wait 4; tap mcDialogQuitNo; wait 1");
            Assert.Contains("[scene] lvl_buildTrain", output);
            Assert.DoesNotContain("[quit]", output);
            // Yes quits: nothing typed after it runs.
            output = HostRun.Run("wait 1; key Escape; wait 1; tap mcDialogQuitYes; wait 1; dump");
            // TrimEnd drops the trailing newline, so [quit] must be the last printed line: the
            // dump typed after Yes printed nothing.
            Assert.EndsWith("[quit]", output.TrimEnd());
            // A held back key opens the dialog once, and it stays open.
            output = HostRun.Play(new string[0], "wait 1", (System.Action)(() => Input.SetKey(KeyCode.Escape, true)), "wait 3");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "showing Quit!"));
            Assert.True(LevelController.Instance.showingQuitMenu());
        }

        [Fact]
        public void GoingToTheBackgroundTellsTheAnalytics()
        {
            Assert.Contains("[analytics] app paused", HostRun.Run("wait 2; pause"));
        }

        [Fact]
        public void BackgroundTapsPlayTheirSoundsAndAnimationsAndTheSunBounceBlocksTrees()
        {
            // Tapping the tree at once after the sun, during the sun's bounce (scale above 1),
            // plays no tree sound.
            string output = HostRun.Run("wait 1; tap solMc; tap duploTree1Mc; wait 0.1");
            Assert.Contains("[sound] bg_sun", output);
            Assert.DoesNotContain("[sound] bg_tree2", output);
            Assert.True(((MovieClip)Host.GameHost.Find("solMc")).scaleX > 1);
            // After one more second the sun's bounce is over (scale back to 1 to two places), so
            // the later taps all play their sounds and animations.
            output = HostRun.Run("wait 1; tap solMc; tap sky1Mc; wait 1; tap duploTree1Mc; tap crainMc; tap dyrSheepMc; tap dyrChickenMc; wait 0.1");
            Assert.Equal(1f, ((MovieClip)Host.GameHost.Find("solMc")).scaleX, 2);
            Assert.Contains("[sound] bg_sky", output);
            Assert.Contains("[sound] bg_tree2", output);
            Assert.Contains("[sound] bg_crane", output);
            Assert.Contains("[sound] bg_sheep", output);
            Assert.Contains("[sound] bg_chicken", output);
            Assert.Equal("click", ((MovieClip)Host.GameHost.Find("duploTree1Mc")).currentLabel);
            Assert.True(((MovieClip)Host.GameHost.Find("duploTree1Mc")).scaleX > 1, "the tree bounces");
            Assert.Equal("click", ((MovieClip)Host.GameHost.Find("dyrSheepMc")).currentLabel);
            Assert.True(((MovieClip)Host.GameHost.Find("crainMc")).isPlaying);
        }
    }
}
