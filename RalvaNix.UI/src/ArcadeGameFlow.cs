/*
 * Builds and holds the schedule of an arcade round: which team's frame runs on which target at
 * what millisecond offset, plus the shots recorded during play. Create retries CreateGameFlow with
 * shrinking padding until every team slot fits, and CreateGameFlow uses GetAvailableRanges to find
 * free windows per target and team. When background mode is on, it also fills idle time on each
 * target through CreateTargetFramesWithBackgroundColor and GetRanges. TargetsFrames and
 * ShotsFrames stay null until a Create call succeeds, so AddShot and AddTargetFrame must come
 * after it. State, start and stop times are set from outside, and state changes are announced
 * through StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class ArcadeGameFlow : IGameFlow
    {
        /// <summary>
        /// With no players, no targets, a game under 10 seconds or an average interval under one
        /// second, the constructor returns before assigning anything, so every property keeps its
        /// default: null Players and Targets and zero durations.
        /// </summary>
        public ArcadeGameFlow(
            List<IPlayer> players,
            List<IRadioFrequencyTarget> targets,
            TimeSpan gameDuration,
            TimeSpan averageInterval,
            TimeSpan targetActivityDuration,
            CancellationTokenSource targetsWorkerCancellationToken,
            bool useBackgroundColorsMode
        )
        {
            if (
                players == null ||
                players.Count == 0 ||
                targets == null ||
                targets.Count == 0 ||
                gameDuration.TotalSeconds < 10 ||
                averageInterval.TotalMilliseconds < 1000
            )
            {
                return;
            }

            Players = players;
            Targets = targets;
            GameDuration = gameDuration;
            AverageInterval = averageInterval;
            TargetActivityDuration = targetActivityDuration;
            _targetsWorkerCancellationToken = targetsWorkerCancellationToken;
            _useBackgroundColorsMode = useBackgroundColorsMode;
        }

        public event Action<IGameFrame> NewShotReceived;
        public event Action<IGameFrame> NewTargetFrameReceived;
        public event Action<IGameFrame> TargetFrameChanged;
        public event Action<GameFlowStateEnum> StateChanged;
        private CancellationTokenSource _targetsWorkerCancellationToken;
        /// <summary>
        /// When true, CreateGameFlow also fills the time around scheduled frames on every target
        /// with background frames.
        /// </summary>
        private bool _useBackgroundColorsMode;

        /// <summary>
        /// Sorted by MillisecondsCountFromStart when built; AddTargetFrame later appends without
        /// re-sorting.
        /// </summary>
        public List<IGameFrame> TargetsFrames { get; private set; }

        /// <summary>
        /// Replaced with an empty list on each successful CreateGameFlow and filled by AddShot.
        /// </summary>
        public List<IGameFrame> ShotsFrames { get; private set; }

        public List<IPlayer> Players { get; }
        public List<IRadioFrequencyTarget> Targets { get; }
        public TimeSpan GameDuration { get; }
        public TimeSpan AverageInterval { get; }
        public TimeSpan TargetActivityDuration { get; }

        public DateTime? GameStartTime { get; private set; }
        public GameFlowStateEnum State { get; private set; }
        public DateTime? GameStopTime { get; set; }

        /// <summary>
        /// State is assigned before StateChanged is raised, so handlers that read State see the new
        /// value.
        /// </summary>
        public void ChangeState(GameFlowStateEnum state)
        {
            State = state;
            StateChanged?.Invoke(state);
        }

        public void SetStartTime(DateTime startTime)
        {
            GameStartTime = startTime;
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter this flow's schedule.
        /// </summary>
        public List<IGameFrame> GetAllTargetsFrames()
        {
            return TargetsFrames;
        }

        /// <summary>
        /// Tries paddings from half the average interval minus 100 down to 100 in steps of 100 and
        /// keeps the first success; a 3000 ms interval gives 1400, 1300, … 100, up to 14 attempts.
        /// Wider padding widens each exclusion span, so it is tried first. If the starting value is
        /// below 100 the loop never runs and the initial failure is returned. On failure a
        /// localized modal is shown before returning.
        /// </summary>
        public IResult Create()
        {
            var result = Result.GenerateFail("Failed to create game flow");
            for (var i = (AverageInterval.TotalMilliseconds / 2 - 100).ToInt(); i >= 100; i = i - 100)
            {
                result = CreateGameFlow(i);
                if (result.Ok)
                {
                    break;
                }
            }

            if (!result.Ok)
            {
                ModalController.Instance.ShowLocalizedOkMessageUsingTitles("CannotCreateGameTitle",
                    "CannotCreateGameMessage");
            }

            return result;
        }

        /// <summary>
        /// Builds one candidate schedule for the given padding and fails as soon as any team slot
        /// finds no target with room; TargetsFrames and ShotsFrames are only assigned at the end,
        /// so a failed attempt leaves them untouched.
        /// </summary>
        private IResult CreateGameFlow(int padding)
        {
            var targetActivityDuration = TargetActivityDuration.TotalMilliseconds.ToInt();
            var gameDurationMs = GameDuration.TotalMilliseconds;
            var averageIntervalMs = AverageInterval.TotalMilliseconds;
            var frames = new List<IGameFrame>();

            var teams = Players.Select(p => p.Team).ToList();

            // Frames are placed within averageInterval/2 to gameDuration − averageInterval/2 + 1;
            // a 60000 ms game with a 3000 ms interval gives 1500 to 58501.
            var minTeamIntervalMs = (averageIntervalMs / 2d).ToInt();
            var maxTeamIntervalMs = (gameDurationMs - averageIntervalMs / 2d + 1).ToInt();

            //targetNumber, teamNumber, excludedRangesMs
            var excludedRanges = new MultiKeyDictionary<IRadioFrequencyTarget, TeamEnum, List<IntValuesRange>>();
            foreach (var target in Targets)
            {
                // Every target gets an empty exclusion list for each player team up front, so
                // later lookups by any target and team always find one.
                excludedRanges.Add(target, new Dictionary<TeamEnum, List<IntValuesRange>>());
                foreach (var team in teams)
                {
                    excludedRanges[target][team] = new List<IntValuesRange>();
                }
            }

            // The smaller of the target and team counts is the most frames that can run at once,
            // because the exclusions below allow each target and each team only one active frame
            // at a time.
            var multiplier = Targets.Count > teams.Count ? teams.Count : Targets.Count;

            // Frames per team: with the window above, 2 teams and 3 targets, floor(57001 / 3000 /
            // 2) = 9, times the multiplier 2, gives 18, so teamsFrames below holds 36 slots, 18
            // per team.
            var countFrames = Math.Floor((maxTeamIntervalMs - minTeamIntervalMs) / averageIntervalMs / teams.Count)
                                  .ToInt() * multiplier;

            var teamsFrames = new List<TeamEnum>();
            for (var i = 0; i < countFrames; ++i)
            {
                for (var j = 0; j < teams.Count; ++j)
                {
                    teamsFrames.Add(teams[j]);
                }
            }

            teamsFrames.Shuffle();
            foreach (var team in teamsFrames)
            {
                var frameTargets = Targets.ToList();
                frameTargets.Shuffle();
                var frameCreated = false;
                foreach (var target in frameTargets)
                {
                    // Each window must hold the activity plus padding on both sides.
                    var minLength = targetActivityDuration + padding * 2;
                    var availableRanges = GetAvailableRanges(minTeamIntervalMs, maxTeamIntervalMs, minLength,
                        excludedRanges[target][team]);
                    // Trimming To by activity plus padding turns each window into the range of
                    // allowed start values; with 1000 ms activity and 400 padding, a free window
                    // of 1500–5000 (3500 ≥ 1800) becomes 1500–3600.
                    availableRanges.ForEach(r => r.To -= targetActivityDuration + padding);
                    if (availableRanges.Count == 0)
                    {
                        continue;
                    }

                    var start = RandomProvider.GetInt(availableRanges);
                    var end = start + targetActivityDuration;
                    // Widening by padding on both sides gives the span recorded as excluded; with
                    // the numbers above, a start drawn at 3000 excludes 2600–4400.
                    start -= padding;
                    end += padding;
                    // The padded span blocks this target for every team, and this team on every
                    // other target, so no target runs two frames at once and no team is active on
                    // two targets at once.
                    teams.ForEach(tm => excludedRanges[target][tm].Add(new IntValuesRange(start, end)));
                    Targets.Except(new[] { target }).ToList()
                        .ForEach(tg => excludedRanges[tg][team].Add(new IntValuesRange(start, end)));

                    // start and end here bound the excluded span; the frame starts at the drawn start.
                    frames.Add(new GameFrame(team, target, start + padding, targetActivityDuration));
                    // Count is already known to be non-zero here, so the first target with room
                    // takes the slot and the remaining targets are skipped.
                    if (availableRanges.Count > 0)
                    {
                        frameCreated = true;
                        break;
                    }
                }

                if (frameCreated)
                {
                    continue;
                }

                // One slot that cannot be placed fails the whole attempt; Create then retries with
                // a smaller padding.
                return Result.GenerateFail("Cannot create game flow, change parameters and try again");
            }

            if (_useBackgroundColorsMode)
            {
                // Distinct targets that received frames; targets left without any still get
                // background frames across the whole game.
                var targetsUsed = frames.GroupBy((f) => f.Target).Select((g) => g.Key).ToList();
                var targetsWithoutFrames = new List<IRadioFrequencyTarget>();
                if (targetsUsed.Count != Targets.Count)
                {
                    targetsWithoutFrames = Targets.Except(targetsUsed).ToList();
                }

                var gameFrames = CreateTargetFramesWithBackgroundColor(frames, targetsWithoutFrames);

                frames.AddRange(gameFrames);
            }

            // Scheduled and background frames end up interleaved in one list ordered by start
            // offset.
            TargetsFrames = frames.OrderBy(f => f.MillisecondsCountFromStart).ToList();
            ShotsFrames = new List<IGameFrame>();
            return Result.GenerateSuccess();
        }

        /// <summary>
        /// For each target, covers the time before, between and after its scheduled frames with
        /// frames that cannot be processed, taking their teams from those no player is on, and cuts
        /// each gap into pieces with GetRanges.
        /// </summary>
        private List<IGameFrame> CreateTargetFramesWithBackgroundColor(List<IGameFrame> frames,
            List<IRadioFrequencyTarget> targetsWithoutFrames)
        {
            // With zero spacing, background frames exactly abut each scheduled frame.
            var timeBetweenTargetsMilliseconds = 0;
            var chunkSizeMs = 1000;

            var backgroundFrames = new List<IGameFrame>();
            var targetsUsed = frames.GroupBy((f) => f.Target);
            var gameEndTime = GameDuration.TotalMilliseconds.ToInt();
            // Teams not used by any player; background frames draw their team from these.
            var backgroundTeams = Enum.GetValues(typeof(TeamEnum)).Cast<TeamEnum>().Except(Players.Select(p => p.Team))
                .ToList();

            //select between targets with and without temporary areas
            List<IRadioFrequencyTarget> backgroundTargets = targetsUsed.Select(f => f.Key).ToList();
            // Built from the same grouping as backgroundTargets, so index i in both lists refers
            // to the same target.
            List<List<IGameFrame>> targetBackgroundFrames = targetsUsed
                .Select(f => f.ToList().OrderBy(c => c.MillisecondsCountFromStart).ToList()).ToList();
            //add targets without temporary areas
            foreach (var target in targetsWithoutFrames)
            {
                backgroundTargets.Add(target);
                targetBackgroundFrames.Add(new List<IGameFrame>());
            }

            //create background frames among all targets
            for (var i = 0; i < backgroundTargets.Count; i++)
            {
                var target = backgroundTargets[i];

                var targetBackground = targetBackgroundFrames[i];
                var start = 0;
                foreach (var frame in targetBackground)
                {
                    var min = start + timeBetweenTargetsMilliseconds;
                    // A gap of zero or less, as between touching frames, yields no ranges.
                    var max = frame.MillisecondsCountFromStart - timeBetweenTargetsMilliseconds;
                    var ranges = GetRanges(chunkSizeMs, min, max);
                    if (ranges.Count > 0)
                    {
                        foreach (var range in ranges)
                        {
                            var value = new GameFrame(
                                RandomProvider.GetRandomButNotTheSameTeamFromList(backgroundTeams),
                                target,
                                range.Item1,
                                range.Item2 - range.Item1,
                                false);
                            backgroundFrames.Add(value);
                        }
                    }

                    // Reads ActivityDurationMilliseconds.Value, which is set on every frame built
                    // by CreateGameFlow.
                    start = frame.MillisecondsCountFromStart + frame.ActivityDurationMilliseconds.Value;
                }

                //last background zone for target
                if (gameEndTime - start > 0)
                {
                    // Fills from the end of the last scheduled frame, or from 0 for a target with
                    // none, up to the game duration.
                    var min = start + timeBetweenTargetsMilliseconds;
                    var delta = gameEndTime - start - timeBetweenTargetsMilliseconds;
                    if (delta > 0)
                    {
                        var ranges = GetRanges(chunkSizeMs, min, min + delta);
                        foreach (var range in ranges)
                        {
                            backgroundFrames.Add(new GameFrame(
                                RandomProvider.GetRandomButNotTheSameTeamFromList(backgroundTeams), target,
                                range.Item1,
                                range.Item2 - range.Item1,
                                false));
                        }
                    }
                }
            }

            return backgroundFrames;
        }

        /// <summary>
        /// Splits from–to into chunkSizeMs pieces when the span is longer than two chunks, with the
        /// last piece taking the remainder; 0–3500 with 1000 gives 0–1000, 1000–2000, 2000–3500. A
        /// span of two chunks or less becomes one range, and a zero or negative span gives none.
        /// </summary>
        private static List<(int, int)> GetRanges(int chunkSizeMs, int from, int to)
        {
            var ranges = new List<(int, int)>();
            var duration = to - from;
            if (duration > chunkSizeMs * 2)
            {
                var count = duration / chunkSizeMs;
                for (var i = 0; i < count; i++)
                {
                    var min = from + i * chunkSizeMs;
                    var max = min + chunkSizeMs;
                    if (i + 1 == count)
                    {
                        max = to;
                    }

                    ranges.Add((min, max));
                }
            }
            else if (duration > 0)
            {
                ranges.Add((from, to));
            }

            return ranges;
        }

        /**
         * from - start time of game
         * to - end time of game
         * minLength - minimal length of target activity
         * excludedRanges - ranges with start+end when target of current team already activated
         */
        private List<IntValuesRange> GetAvailableRanges(
            int from,
            int to,
            int minLength,
            List<IntValuesRange> excludedRanges
        )
        {
            var result = new List<IntValuesRange>();

            // Walks the exclusions in start order and keeps each gap of at least minLength between
            // the previous exclusion's end and the next one's start, then the tail up to to; from
            // 1500, to 58501, minLength 1800 and one exclusion 5000–6800 give 1500–5000 and
            // 6800–58501.
            var excludedRangesSorted = excludedRanges.OrderBy(r => r.From).ToList();

            // The empty seed range at from lets the first gap be measured from from itself.
            IntValuesRange prevRange = new IntValuesRange(from, from);
            foreach (var rangeToExclude in excludedRangesSorted)
            {
                if (rangeToExclude.From - prevRange.To >= minLength)
                {
                    result.Add(new IntValuesRange(prevRange.To, rangeToExclude.From));
                }

                prevRange = rangeToExclude;
            }

            if (to - prevRange.To >= minLength)
            {
                result.Add(new IntValuesRange(prevRange.To, to));
            }

            return result;
        }

        /// <summary>
        /// Adds each shot in list order through AddShot, taking the lock once per shot.
        /// </summary>
        public void AddShots(List<IGameFrame> shotFrames)
        {
            shotFrames.ForEach(f => { AddShot(f); });
        }

        private object _addShotLockObject = new object();

        /// <summary>
        /// The append and the NewShotReceived handlers both run inside the lock, so concurrent
        /// callers are serialized and a slow handler delays other shots. ShotsFrames exists only
        /// after Create has succeeded.
        /// </summary>
        public void AddShot(IGameFrame shotFrame)
        {
            lock (_addShotLockObject)
            {
                ShotsFrames.Add(shotFrame);
                NewShotReceived?.Invoke(shotFrame);
            }
        }

        public List<IGameFrame> GetAllShotsFrames()
        {
            return ShotsFrames;
        }

        /// <summary>
        /// Appends at the end, outside the shot lock and without re-sorting, then raises
        /// NewTargetFrameReceived.
        /// </summary>
        public void AddTargetFrame(IGameFrame targetFrame)
        {
            TargetsFrames.Add(targetFrame);
            NewTargetFrameReceived?.Invoke(targetFrame);
        }

        /// <summary>
        /// Changes no state here; it only notifies TargetFrameChanged subscribers about a frame the
        /// caller has already modified.
        /// </summary>
        public void UpdateTargetFrame(IGameFrame targetFrame)
        {
            TargetFrameChanged?.Invoke(targetFrame);
        }
    }
}
