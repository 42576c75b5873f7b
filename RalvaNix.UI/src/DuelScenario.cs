/*
 * A two-player race in which the targets are split into halves. Each player gets the same random
 * sequence of positions, the second player's positions mirrored into the second half. Each
 * player's current target is lit in their team colour. A hit by its owner closes the target's
 * frame, scores a point and lights that player's next target. The first player to empty their list
 * wins: both lists are cleared, the winner's number and a blinking cross are shown for five
 * seconds, and the game stops. Open frames are shared between the lighting tasks and the shot
 * handler under _unfinishedTargetFramesLock.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class DuelScenario : GameScenario
    {
        public DuelScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
        }

        protected override int CountdownSecondsWithSound => 3;

        private IPlayer _firstPlayer;
        private IPlayer _secondPlayer;

        /// <summary>
        /// Frames are keyed by target and hold an open frame for each lit target. A frame is added
        /// when its target is lit, then completed and removed when its owner hits it.
        /// </summary>
        protected Dictionary<IRadioFrequencyTarget, GameFrame> _unfinishedTargetFrames;
        protected object _unfinishedTargetFramesLock = new object();

        private bool _isRoundFinished;

        /// <summary>
        /// At least two players are needed, because ElementAt(1) throws with fewer.
        /// </summary>
        protected override void StartWorker()
        {
            _unfinishedTargetFrames = new Dictionary<IRadioFrequencyTarget, GameFrame>();
            _firstPlayer = _players.Values.ElementAt(0); // 0 - первый игрок
            _secondPlayer = _players.Values.ElementAt(1); // 1 - второй игрок

            var playerActivitySequenceLength = SettingsModel.Instance.GetScenarioConfiguration(GameScenarioDescription).ScenarioParameters.TargetsNumber; // сколько действий должен выполнить каждый игрок

            // With an odd count the second half is larger. For example, with 5 targets the first
            // player gets 2 lamps and the second gets 3. Mirrored indices only reach 1, so the
            // second player's third lamp is never used.
            var firstPlayerLamps = _targets.Take(_targets.Count / 2).Select(t => t.Target).ToList(); //Первая половина мишеней
            var secondPlayerLamps = _targets.Skip(_targets.Count / 2).Select(t => t.Target).ToList(); //Остальные мишени

            var firstPlayerTargets = new List<IRadioFrequencyTarget>();
            var secondPlayerTargets = new List<IRadioFrequencyTarget>();

            // Each step picks a first-half lamp and adds the lamp at the same index in the second
            // half. For example, picking index 1 gives the second player their lamp at index 1.
            for (int i = 0; i < playerActivitySequenceLength; i++)
            {
                var firstPlayerTarget = firstPlayerLamps.GetRandomItemFromList();
                int firstDeviceIndex = firstPlayerLamps.IndexOf(firstPlayerTarget);

                firstPlayerTargets.Add(firstPlayerTarget);
                secondPlayerTargets.Add(secondPlayerLamps[firstDeviceIndex]);
            }

            _firstPlayerTargets = firstPlayerTargets;
            _secondPlayerTargets = secondPlayerTargets;

            // Both players' first targets are lit at the same time.
            RunNextForFirstPlayer();
            RunNextForSecondPlayer();
        }

        List<IRadioFrequencyTarget> _firstPlayerTargets;
        List<IRadioFrequencyTarget> _secondPlayerTargets;

        /// <summary>
        /// The head of the list is lit but not removed; it leaves the list only when hit. Its frame
        /// starts at the milliseconds elapsed since game start, with a null duration that is filled
        /// in on the hit.
        /// </summary>
        private void RunNextForFirstPlayer()
        {
            if (_firstPlayerTargets.Count == 0)
                return;

            Task.Run(() =>
            {
                // The duel may have been decided, and both lists cleared, since this was queued.
                var firstTarget = _firstPlayerTargets.FirstOrDefault();
                if (firstTarget == null)
                    return;

                SwitchOnTarget(firstTarget, _firstPlayer.Team);

                int time = (DateTime.Now - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();

                lock (_unfinishedTargetFramesLock)
                {
                    _unfinishedTargetFrames[firstTarget] = new GameFrame(_firstPlayer.Team, firstTarget, time, null);
                    _gameFlow.AddTargetFrame(_unfinishedTargetFrames[firstTarget]); // Сохранение нового кадра старта
                }

                // The indicator shows how many targets this player has left, counting the one just
                // lit.
                this.ShowNumber(_firstPlayerTargets);
            });
        }

        private void RunNextForSecondPlayer()
        {
            if (_secondPlayerTargets.Count == 0)
                return;

            Task.Run(() =>
            {
                var secondTarget = _secondPlayerTargets.FirstOrDefault();
                if (secondTarget == null)
                    return;

                SwitchOnTarget(secondTarget, _secondPlayer.Team);

                int time = (DateTime.Now - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();

                lock (_unfinishedTargetFramesLock)
                {
                    _unfinishedTargetFrames[secondTarget] = new GameFrame(_secondPlayer.Team, secondTarget, time, null);
                    _gameFlow.AddTargetFrame(_unfinishedTargetFrames[secondTarget]); // Сохранение нового кадра старта
                }

                this.ShowNumber(_secondPlayerTargets);
            });
        }

        private void ShowNumber(List<IRadioFrequencyTarget> targets)
        {
            ShowNumberOnTargets(targets, targets.Count);
        }

        /// <summary>
        /// Every shot is recorded once the game has started. Only a shot on either player's current
        /// head target goes further, and HandlePlayersShot then checks the team.
        /// </summary>
        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            DateTime time = DateTime.Now;

            if (_gameFlow != null)
            {
                if (_gameFlow.GameStartTime.HasValue)
                {
                    AddShot(target, player, time);
                }
            }

            // Empty lists mean the duel has already been decided.
            if (_firstPlayerTargets.Count == 0 || _secondPlayerTargets.Count == 0)
                return;

            var firstTarget = _firstPlayerTargets[0];
            var secondTarget = _secondPlayerTargets[0];

            if (target == firstTarget)
            {
                HandlePlayersShot(_firstPlayerTargets, firstTarget, player, time);
            }
            if (target == secondTarget)
            {
                HandlePlayersShot(_secondPlayerTargets, secondTarget, player, time);
            }
        }

        /// <summary>
        /// Under the lock, only a hit by the team that owns the open frame counts. The duration is
        /// the shot time minus the frame start. For example, a frame started 4000 ms after game
        /// start and hit at 5250 ms gets 1250. The target is then switched off, removed and scored.
        /// After that the player either wins, or their next target is queued.
        /// </summary>
        private void HandlePlayersShot(List<IRadioFrequencyTarget> playerTargets, IRadioFrequencyTarget target, IPlayer player, DateTime time)
        {
            lock (_unfinishedTargetFramesLock)
            {
                if (_unfinishedTargetFrames.ContainsKey(target))
                {
                    if (_unfinishedTargetFrames[target].Team == player.Team)
                    {
                        var unfinishedTargetFrame = _unfinishedTargetFrames[target];

                        var activityDurationMilliseconds = (time - _gameFlow.GameStartTime.Value.AddMilliseconds(unfinishedTargetFrame.MillisecondsCountFromStart)).TotalMilliseconds.ToInt();

                        unfinishedTargetFrame.UpdateActivityDurationMilliseconds(activityDurationMilliseconds);
                        _gameFlow.UpdateTargetFrame(unfinishedTargetFrame);

                        _unfinishedTargetFrames.Remove(target);

                        SwitchOffTarget(target); // Выключение цели
                        playerTargets.Remove(target); // Удаление цели
                        _statistic.Statistics[player.PlayerId].Score++; //Опыт за каждое попадение // Подсчет очков

                        if(playerTargets.Count == 0)
                        {
                            StopAndShowStatistics(target, player);
                        }
                        else
                        {
                            // A 100 ms pause separates switching this target off from lighting the
                            // next.
                            Thread.Sleep(100);
                            if (player == _firstPlayer)
                            {
                                RunNextForFirstPlayer();
                            }
                            else if (player == _secondPlayer)
                            {
                                RunNextForSecondPlayer();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing both lists makes later shots and any pending lighting tasks find nothing to do.
        /// The winner's PlayerId is capped at 99 to fit the indicator.
        /// </summary>
        private void StopAndShowStatistics(IRadioFrequencyTarget target, IPlayer winner)
        {
            _firstPlayerTargets.Clear();
            _secondPlayerTargets.Clear();

            DoBeep(target, 200);

            Task.Run(() => // Показ статистики
            {
                ShowNumberOnAllTargets(winner.PlayerId > 99 ? 99 : winner.PlayerId); // Номер победившего игрока
                SwitchOnAllTargets(winner.Team, BlinkModeEnum.FastCross); // Светится мигая крест на крест

                Thread.Sleep(5000);
                SwitchOffAllTargets();

                StopGame();
            });
        }
    }
}
