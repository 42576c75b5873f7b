/*
 * A player's stored set-up: id, team, whether the player takes part in the game, and name. The
 * empty constructor lets it be created first and filled through its setters.
 */
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Сохраненная конфигурация игрока
    /// </summary>
    public class PlayerConfiguration
    {
        public PlayerConfiguration()
        {
        }

        public PlayerConfiguration(int playerId, TeamEnum team, bool useInGame, string playerName)
        {
            PlayerId = playerId;
            Team = team;
            UseInGame = useInGame;
            PlayerName = playerName;
        }

        public int PlayerId { get; set; }

        public TeamEnum Team { get; set; }

        public bool UseInGame { get; set; }

        public string PlayerName { get; set; }
    }
}
