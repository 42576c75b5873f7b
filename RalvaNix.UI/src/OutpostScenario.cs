/*
 * Runs a two-player capture game. Targets start split at random between the first two players with
 * 10 durability points each. The owner's shots repair a target, while the rival's shots wear it
 * down and capture it at 1 point. OutpostTargetModel holds each outpost's owner and points and
 * writes them to the physical target it is bound to. After every shot that does not end the round,
 * MixTargets reshuffles which physical target carries which outpost. When one player owns every
 * outpost, ShowRoundFinishedInfo scores them on a background task and starts a new round, and
 * _isRoundFinished makes shots ignored meanwhile.
 */
using System;
using System.Collections.Generic;
using RalvaNix.Core;
using System.Linq;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class OutpostScenario : GameScenario
    {
        /// <summary>
        /// The constructor and the Update methods write colour and counter to the bound target's
        /// state, so the target shows the model's owner and points.
        /// </summary>
        private class OutpostTargetModel
        {
            public OutpostTargetModel(IRadioFrequencyTarget target, IPlayer capturedBy, int durabilityPoints)
            {
                Target = target;
                CapturedBy = capturedBy;
                DurabilityPoints = durabilityPoints;
                target.State.BacklightColor.FromTeam(capturedBy.Team, SettingsModel.Instance.TargetBrightness);
                target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, durabilityPoints);
            }

            public IRadioFrequencyTarget Target { get; set; }
            public IPlayer CapturedBy { get; private set; }
            public int DurabilityPoints { get; private set; }

            public void UpdateDurabilityPoints(int value)
            {
                DurabilityPoints = value;
                Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, value);
            }

            public void UpdateCapturedBy(IPlayer player)
            {
                Target.State.BacklightColor.FromTeam(player.Team, SettingsModel.Instance.TargetBrightness);
                CapturedBy = player;
            }

            /// <summary>
            /// Rebinds this outpost to another physical target and repaints it with the kept owner
            /// and points.
            /// </summary>
            public void UpdateTarget(IRadioFrequencyTarget target)
            {
                Target = target;
                Target.State.BacklightColor.FromTeam(CapturedBy.Team, SettingsModel.Instance.TargetBrightness);
                Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, DurabilityPoints);
            }
        }
        
        private const int _initialDurabilityPoint = 10;

        private object _shotLock = new object();

        private List<IPlayer> _twoPlayers;

        private bool _isRoundFinished;

        private List<OutpostTargetModel> _targetModels;

        public OutpostScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription) { }

        public override IGameFlow CreateGameFlow()
        {
            if (!CanCreateGameFlow())
            {
                return null;
            }

            return base.CreateGameFlow();
        }

        protected override void StartWorker()
        {
            StartNewRound();
        }

        private void StartNewRound()
        {
            _targetModels = new List<OutpostTargetModel>();

            _twoPlayers = _players.Values.Take(2).ToList();

            var all = _targets.ToList();
            all.Shuffle();

            // Both halves take halfCount items, so with an odd target count one target gets no
            // model.
            var halfCount = _targets.Count / 2;
            var firstHalf = all.Take(halfCount);
            var secondHalf = all.Skip(halfCount).Take(halfCount);

            foreach (var target in firstHalf)
            {
                _targetModels.Add(new OutpostTargetModel(target.Target, _twoPlayers[0], _initialDurabilityPoint));
            }

            foreach (var target in secondHalf)
            {
               _targetModels.Add(new OutpostTargetModel(target.Target, _twoPlayers[1], _initialDurabilityPoint));
            }
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            lock (_shotLock)
            {
                // A C# lock is reentrant, so the second lock on _shotLock in HandleShotInternal
                // does not block this thread.
                HandleShotInternal(target, player);
            }
        }

        private void HandleShotInternal(IRadioFrequencyTarget target, IPlayer player)
        {
            var shotDate = System.DateTime.Now;
            if (_gameFlow != null && _gameFlow.GameStartTime.HasValue)
            {
                AddShot(target, player, shotDate);
            }

            lock (_shotLock)
            {
                if (_isRoundFinished)
                {
                    return;
                }

                // Matched by TargetDeviceId because a model's bound target changes after every
                // mix.
                var targetModel = _targetModels.First(t => t.Target.TargetDeviceId == target.TargetDeviceId);

                // Example: the owner's shot on a fresh outpost at 10 sets it to 5; from 5, each
                // further owner shot adds 1.
                if (targetModel.CapturedBy == player)
                {
                    if (targetModel.DurabilityPoints == _initialDurabilityPoint)
                    {
                        targetModel.UpdateDurabilityPoints(5);
                    }
                    else
                    {
                        targetModel.UpdateDurabilityPoints(targetModel.DurabilityPoints + 1);
                    }
                    
                }
                else if (targetModel.DurabilityPoints > 1)
                {
                    // A rival shot at 3 points leaves 2; at 1 point, the next rival shot captures
                    // the outpost.
                    targetModel.UpdateDurabilityPoints(targetModel.DurabilityPoints - 1);
                }
                else
                {
                    // A capture leaves the outpost at 1 point, so the previous owner can retake it
                    // with one shot.
                    targetModel.UpdateCapturedBy(player);
                    DoBeepIfEnabled(target);
                    targetModel.UpdateDurabilityPoints(1);
                }

                // The return skips MixTargets for the winning shot.
                if (_targetModels.All(m => m.CapturedBy == _twoPlayers[0]))
                {
                    _isRoundFinished = true;
                    Task.Run(() => ShowRoundFinishedInfo(_twoPlayers[0]));
                    return;
                }

                if (_targetModels.All(m => m.CapturedBy == _twoPlayers[1]))
                {
                    _isRoundFinished = true;
                    Task.Run(() => ShowRoundFinishedInfo(_twoPlayers[1]));
                    return;
                }

                MixTargets();
            }
        }

        private void MixTargets()
        {
            // All targets go dark first; UpdateTarget then writes each outpost's colour and points
            // onto its newly bound target.
            _targets.ForEach(t => SwitchOffTarget(t.Target));

            var newTargets = _targetModels.Select(m => m.Target).ToList();
            // Shuffling the currently bound targets keeps the same set in use and only changes
            // which outpost each one carries.
            newTargets.Shuffle();

            for (var i = 0; i < _targetModels.Count; i++)
            {
                _targetModels[i].UpdateTarget(newTargets[i]);
            }
        }

        private void ShowRoundFinishedInfo(IPlayer player)
        {
            // Runs outside _shotLock on its own task. When cancellation has been requested after a
            // sleep, it returns before a new round starts, and finally clears _isRoundFinished on
            // every path.
            try
            {
                _statistic.Statistics[player.PlayerId].Score++;
                ShowNumberOnAllTargets(_statistic.Statistics[player.PlayerId].Score);
                ThreadExtensions.Sleep(1000, _targetsWorkerCancellationToken.Token);

                if (_targetsWorkerCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                ResetSegmentIndicatorOnAllTargets();
                Blink(4, 50, BacklightRgbColor.FromTeam(player.Team, SettingsModel.Instance.TargetBrightness), true);
                // Wait before new round start
                ThreadExtensions.Sleep(1000, _targetsWorkerCancellationToken.Token);

                if (_targetsWorkerCancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                StartNewRound();
            }
            finally
            {
                _isRoundFinished = false;
            }
        }
    }
}
