using System;
using System.Collections.Generic;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Starts and stops the scenarios on the radio bases
    /// </summary>
    public class GameEngine : IGameStopExecutor
    {
        private readonly SoundControllerViewModel _soundController;

        public GameEngine(SoundControllerViewModel soundController)
        {
            _soundController = soundController;
        }

        public event Action<GameState, IGameFlow> GameStateChanged;

        public IGameFlow StartGame(List<RadioFrequencyCoreViewModel> cores, GameScenario scenario, List<Player> players, GameStatistic statistic)
        {
            throw new NotImplementedException();
        }

        public void StopGame()
        {
            throw new NotImplementedException();
        }

        public void StopGameSync()
        {
            throw new NotImplementedException();
        }
    }
}
