using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Starts and stops the scenarios on the radio bases, one game at a time
    /// </summary>
    public class GameEngine : IGameStopExecutor
    {
        private readonly SoundControllerViewModel _soundController;
        private GameScenario _scenario;
        private IGameFlow _gameFlow;
        private GameStatistic _statistic;
        private CancellationTokenSource _cancellation;
        private Task _startTask;
        private volatile bool _isRunning;

        public GameEngine(SoundControllerViewModel soundController)
        {
            _soundController = soundController;
        }

        public event Action<GameState, IGameFlow> GameStateChanged;

        /// <summary>
        /// Returns the game's flow at once; the countdown to now + TimeToStart and the game run in
        /// the background until GameDuration has run or a stop. Null when the previous game has not
        /// stopped yet or the scenario makes no flow.
        /// </summary>
        public IGameFlow StartGame(List<RadioFrequencyCoreViewModel> cores, GameScenario scenario, List<Player> players, GameStatistic statistic)
        {
            if (_isRunning)
            {
                DebugLog.Write("Cannot start game, the previous game has not stopped yet");
                return null;
            }

            scenario.Init(cores, players, statistic);
            IGameFlow gameFlow = scenario.CreateGameFlow();
            if (gameFlow == null)
            {
                return null;
            }

            DateTime startTime = DateTime.Now + scenario.TimeToStart;
            gameFlow.SetStartTime(startTime);

            var cancellation = new CancellationTokenSource();
            _isRunning = true;
            _gameFlow = gameFlow;
            _statistic = statistic;
            _cancellation = cancellation;
            _scenario = scenario;

            ChangeState(GameState.Starting);
            _startTask = Task.Run(() => RunGame(scenario, startTime, cancellation));

            return gameFlow;
        }

        /// <summary>
        /// Stops the game on a pool thread and returns at once.
        /// </summary>
        public void StopGame()
        {
            Task.Run(() => StopGameSync());
        }

        /// <summary>
        /// Stops the game on the calling thread: the start is cancelled and waited for, then the
        /// scenario is stopped. Only the first of several calls stops it.
        /// </summary>
        public void StopGameSync()
        {
            _cancellation?.Cancel();
            _startTask?.Wait();

            GameScenario scenario = Interlocked.Exchange(ref _scenario, null);
            if (scenario == null)
            {
                return;
            }

            ChangeState(GameState.Stopping);

            IResult stopResult = scenario.Stop();
            if (!stopResult.Ok)
            {
                DebugLog.Write("Stop game: " + stopResult.Message);
            }

            _soundController.ScenarioFinished();
            _isRunning = false;
            ChangeState(GameState.Stopped);
        }

        private void RunGame(GameScenario scenario, DateTime startTime, CancellationTokenSource cancellation)
        {
            // Blocks through the countdown; fails when cancelled or when a core does not run.
            IResult startResult = scenario.Start(startTime, cancellation);

            if (startResult.Ok)
            {
                ChangeState(GameState.Started);
                _soundController.ScenarioStarted();

                TimeSpan rest = startTime + scenario.GameDuration - DateTime.Now;
                cancellation.Token.WaitHandle.WaitOne(rest > TimeSpan.Zero ? rest : TimeSpan.Zero);
            }
            else if (!cancellation.IsCancellationRequested)
            {
                DebugLog.Write("Cannot start game: " + startResult.Message);
            }

            // A cancelled game is stopped by whoever cancelled it.
            if (!cancellation.IsCancellationRequested)
            {
                StopGame();
            }
        }

        private void ChangeState(GameState state)
        {
            // The test modes pass the statistic of the last game, which may not exist yet.
            if (_statistic != null)
            {
                _statistic.GameState = state;
            }

            GameStateChanged?.Invoke(state, _gameFlow);
        }
    }
}
