/*
 * View model for one player's score and shot count. Each setter also raises a change for
 * Description, which ToString builds from the player, score and shots, so displays bound to it
 * refresh.
 */
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class PlayerStatistic: BaseViewModel, IPlayerStatistic
    {
        public PlayerStatistic(IPlayer player)
        {
            _player = player;
        }

        private IPlayer _player;
        public IPlayer Player
        { 
            get => _player; 
            set => SetField(ref _player, value, nameof(Player), nameof(Description)); 
        }

        private int _score;
        public int Score
        { 
            get => _score; 
            set => SetField(ref _score, value, nameof(Score), nameof(Description)); 
        }

        private int _shots;
        public int Shots
        {
            get => _shots;
            set => SetField(ref _shots, value, nameof(Shots), nameof(Description));
        }

        public string Description => ToString();

        public override string ToString()
        {
            // Throws if Player is null, since both the id and the team are read from it.
            return $"Player id: {Player.PlayerId}, team: {Player.Team}, score: {Score}, shots: {Shots}";
        }
    }
}
