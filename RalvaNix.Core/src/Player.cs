/*
 * Holds a player's team, id, in-game flag and display name, and treats the Team and PlayerId pair
 * as the player's identity: the == and != operators, Equals and GetHashCode use only those two
 * fields. Two players that differ only in Name or UseInGame are therefore equal. Constructors that
 * omit them set UseInGame to false and Name to DefaultPlayerName.
 */
namespace RalvaNix.Core
{
    using System;

    public class Player : IPlayer
	{
        public const string DefaultPlayerName = "Player";

        public Player(TeamEnum team, int playerId)
        {
            this.Team = team;
            this.PlayerId = playerId;
            UseInGame = false;
            Name = DefaultPlayerName;
        }

        public Player(TeamEnum team, int playerId, bool useInGame)
        {
            this.Team = team;
            this.PlayerId = playerId;
            this.UseInGame = useInGame;
            Name = DefaultPlayerName;
        }

        public Player(TeamEnum team, int playerId, bool useInGame, string name)
        {
            this.Team = team;
            this.PlayerId = playerId;
            this.UseInGame = useInGame;
            this.Name = name;
        }

        /// <summary>
        /// Team and PlayerId form the identity, so changing either changes Equals results and the
        /// hash code.
        /// </summary>
        public TeamEnum Team
        {
            get;
            set;
        }

        public int PlayerId
        {
            get;
            set;
        }
        public bool UseInGame { get; set; }

        public string Name { get; set; }

        public static bool operator ==(Player player1, Player player2)
        {
            // The static object.Equals is used for null checks because writing player1 == null
            // here would call this same operator again.
            if (object.Equals(player1, null) && object.Equals(player2, null))
            {
                return true;
            }
            if (object.Equals(player1, null) || object.Equals(player2, null))
            {
                return false;
            }
            return player1.Team == player2.Team &&
                player1.PlayerId == player2.PlayerId;
        }
        public static bool operator !=(Player player1, Player player2)
        {
            return !(player1 == player2);
        }

        public override string ToString()
        {
            return string.Format("Team: {0}, id: {1}", this.Team, this.PlayerId);
        }

        public override bool Equals(object obj)
        {
            // "as" gives null for a non-Player argument, so Equals returns false instead of
            // throwing.
            var objAsPlayer = obj as Player;
            if(object.Equals(objAsPlayer, null))
            {
                return false;
            }

            return this.Team == objAsPlayer.Team &&
                   this.PlayerId == objAsPlayer.PlayerId;
        }

        public override int GetHashCode()
        {
            // The hash mixes Team and then PlayerId, the same fields Equals compares, so equal
            // players always get equal hash codes.
            var hashCode = -1634977527;
            hashCode = hashCode * -1521134295 + this.Team.GetHashCode();
            hashCode = hashCode * -1521134295 + this.PlayerId.GetHashCode();
            return hashCode;
        }
    }
}
