/*
 * View model that holds a game state plus one statistic per player, keyed by player id. Replacing
 * either property raises change notification through SetField.
 */
using System.Collections.Generic;
using System.Linq;
using RalvaNix.Core;


namespace RalvaNix.UI
{
    public class GameStatistic: BaseViewModel, IGameStatistic
    {
        public GameStatistic(IEnumerable<IPlayer> players)
        {
            // ToDictionary throws if two players share a PlayerId.
            Statistics = players.ToDictionary(k => k.PlayerId, v => (IPlayerStatistic)new PlayerStatistic(v));
        }

        private GameState _gameState;

        public GameState GameState
        { 
            get => _gameState; 
            set => SetField(ref _gameState, value);
        }

        private Dictionary<int, IPlayerStatistic> _statistics;
        public Dictionary<int, IPlayerStatistic> Statistics
        { 
            get => _statistics; 
            set => SetField(ref _statistics, value); 
        }
    }
}
