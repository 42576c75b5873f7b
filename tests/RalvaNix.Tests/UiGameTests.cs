/*
 * Tests UI game logic that runs without WPF: arcade schedules, result winners and draws, and
 * saving a game and loading it back. The arcade tests build a schedule with Create and check that
 * activations stay in time windows and never overlap per team or per target. The results tests
 * feed score lists into the view model for a scenario name and check which player wins. The
 * history test writes a full game to a temp file and compares every field after loading it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalvaNix.Core;
using RalvaNix.UI;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// Game logic of the UI that loads without WPF: the arcade schedule, the results' winner and
    /// draw, and the saved game history
    /// </summary>
    public class UiGameTests
    {
        /// <summary>
        /// Gives count targets on channel 1, numbered 1 to count.
        /// </summary>
        static List<IRadioFrequencyTarget> Targets(int count) => Enumerable.Range(1, count)
            .Select(i => (IRadioFrequencyTarget)new RadioFrequencyTarget(new TargetDeviceId(1, i), false)).ToList();

        /// <summary>
        /// Frames are sorted by start, and each frame must start no earlier than the previous one
        /// ends (start plus activity). For example, 1000 with 500 ms ends at 1500, so a next start
        /// of 1500 passes and 1499 fails.
        /// </summary>
        static void AssertNoOverlap(IEnumerable<IGameFrame> frames)
        {
            var sorted = frames.OrderBy(f => f.MillisecondsCountFromStart).ToList();
            for (int i = 1; i < sorted.Count; i++)
            {
                Assert.True(sorted[i].MillisecondsCountFromStart >= sorted[i - 1].MillisecondsCountFromStart + sorted[i - 1].ActivityDurationMilliseconds,
                    $"{sorted[i - 1]} overlaps {sorted[i]}");
            }
        }

        [Fact]
        public void ArcadeRoundKeepsActivationsInsideItsWindowAndEachTeamOnOneTarget()
        {
            var players = new List<IPlayer> { new Player(TeamEnum.Red, 1), new Player(TeamEnum.Blue, 2) };
            const int interval = 2000, duration = 20000, activity = 500;

            // The plan is random: several rounds make a start inside the padding show up.
            for (int run = 0; run < 30; run++)
            {
                // Each run builds a fresh flow, since the plan is random and a single run may not
                // expose a bad start.
                var flow = new ArcadeGameFlow(players, Targets(3), TimeSpan.FromMilliseconds(duration),
                    TimeSpan.FromMilliseconds(interval), TimeSpan.FromMilliseconds(activity), new CancellationTokenSource(), false);

                Assert.True(flow.Create().Ok);
                Assert.NotEmpty(flow.TargetsFrames);
                Assert.All(flow.TargetsFrames, f =>
                {
                    Assert.Equal(activity, f.ActivityDurationMilliseconds);
                    // With a 2000 ms interval, 20000 ms duration and 500 ms activity, starts must
                    // fall from 1000 to 20000 - 1000 + 1 - 500 = 18501, inclusive.
                    Assert.InRange(f.MillisecondsCountFromStart, interval / 2, duration - interval / 2 + 1 - activity);
                });
                // No team may have two activations overlapping in time.
                foreach (var team in flow.TargetsFrames.GroupBy(f => f.Team))
                {
                    AssertNoOverlap(team);
                }
                // No target may have two activations overlapping in time.
                foreach (var target in flow.TargetsFrames.GroupBy(f => f.Target))
                {
                    AssertNoOverlap(target);
                }
            }
        }

        [Fact]
        public void ArcadeBackgroundColoursFillIdleTimeWithFreeTeams()
        {
            var players = new List<IPlayer> { new Player(TeamEnum.Red, 1) };
            // Passing true as the last argument turns on background frames; four targets and one
            // team leave idle targets to colour.
            var flow = new ArcadeGameFlow(players, Targets(4), TimeSpan.FromSeconds(20),
                TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(500), new CancellationTokenSource(), true);

            Assert.True(flow.Create().Ok);
            // Background frames are the ones marked as not processable.
            var background = flow.TargetsFrames.Where(f => !f.CanBeProcessed).ToList();
            Assert.NotEmpty(background);
            // Background frames never use Red, the only playing team, while every processable
            // frame is Red.
            Assert.DoesNotContain(background, f => f.Team == TeamEnum.Red);
            Assert.All(flow.TargetsFrames.Where(f => f.CanBeProcessed), f => Assert.Equal(TeamEnum.Red, f.Team));
            // Background and game frames together must still never overlap on one target.
            foreach (var target in flow.TargetsFrames.GroupBy(f => f.Target))
            {
                AssertNoOverlap(target);
            }
        }

        /// <summary>
        /// Player i gets team number i and id i + 1; statistics are keyed by that id.
        /// </summary>
        static GameStatistic Statistic(params int[] scores)
        {
            var players = scores.Select((s, i) => new Player((TeamEnum)i, i + 1)).ToList();
            var statistic = new GameStatistic(players);
            for (int i = 0; i < scores.Length; i++)
            {
                statistic.Statistics[i + 1].Score = scores[i];
            }
            return statistic;
        }

        [Fact]
        public void AscendingResultsPickTheHighestScoreAndADrawOnTheTwoHighest()
        {
            // Under "Arcade" the highest score, 8, wins, and because two players share it the
            // result is a draw.
            var results = new GameResultsViewModel("Arcade", Statistic(8, 3, 8), null, null);

            Assert.Equal(8, results.PlayerStatistic.Score);
            Assert.True(results.IsDraw);
        }

        [Fact]
        public void DescendingResultsPickTheLowestPositiveScoreAndJudgeTheDrawByThatRule()
        {
            // Scores 5 and 5 tie at the top, but in Descending mode 2 is best and alone.
            var results = new GameResultsViewModel("ObstacleCourse", Statistic(0, 5, 2, 5), null, null);

            Assert.Equal(3, results.PlayerStatistic.Player.PlayerId);
            Assert.False(results.IsDraw);

            // Here 3 is the lowest positive score and two players share it, so this result is a
            // draw.
            Assert.True(new GameResultsViewModel("ObstacleCourse", Statistic(0, 3, 3, 8), null, null).IsDraw);
        }

        [Fact]
        public void SavedGameReadsBackWithItsStatisticAndFrames()
        {
            // Only the first player is given a name; after loading, the second reads back as
            // "Player".
            var players = new List<Player> { new Player(TeamEnum.Red, 1, true, "Ann"), new Player(TeamEnum.Blue, 2) };
            var statistic = new GameStatistic(players);
            statistic.Statistics[1].Score = 4;
            statistic.Statistics[1].Shots = 6;
            statistic.Statistics[2].Shots = 3;

            var targets = Targets(2);
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            var flow = new CommonGameFlow(targets, players.Cast<IPlayer>().ToList(), TimeSpan.FromSeconds(60));
            flow.SetStartTime(start);
            // targets[1] is target number 2, which is why the loaded frame shows 2.
            flow.AddTargetFrame(new GameFrame(TeamEnum.Red, targets[1], 1500, 700));
            // The shot frame has no activity duration, which formats as empty and leaves the
            // trailing space expected below.
            flow.AddShot(new GameFrame(TeamEnum.Blue, targets[0], 2300));
            flow.GameStopTime = start.AddSeconds(60);

            // The game is written to a temp file and read back, and the finally block deletes the
            // file even when an assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                new HistoryGame(statistic, flow, "TrainingMode").Serialize(file);
                var game = HistoryGameProvider.LoadGame(file);

                Assert.Equal("TrainingMode", game.Scenario);
                Assert.Equal(new[] { "1 Red Ann 4 6", "2 Blue Player 0 3" },
                    game.Statistic.Statistics.Values.Select(s => $"{s.Player.PlayerId} {s.Player.Team} {s.Player.Name} {s.Score} {s.Shots}"));

                var loaded = game.GameFlow;
                Assert.Equal(start, loaded.GameStartTime);
                Assert.Equal(start.AddSeconds(60), loaded.GameStopTime);
                // The duration read back is the 60 seconds passed to the flow constructor.
                Assert.Equal(TimeSpan.FromSeconds(60), loaded.GameDuration);
                Assert.Equal(new[] { 1, 2 }, loaded.Targets.Select(t => t.TargetDeviceId.TargetNumber));
                Assert.Equal(new[] { 1, 2 }, loaded.Players.Select(p => p.PlayerId));
                Assert.Equal(new[] { "Red 2 1500 700" }, loaded.TargetsFrames.Select(f => $"{f.Team} {f.Target.TargetDeviceId.TargetNumber} {f.MillisecondsCountFromStart} {f.ActivityDurationMilliseconds}"));
                Assert.Equal(new[] { "Blue 1 2300 " }, loaded.ShotsFrames.Select(f => $"{f.Team} {f.Target.TargetDeviceId.TargetNumber} {f.MillisecondsCountFromStart} {f.ActivityDurationMilliseconds}"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
