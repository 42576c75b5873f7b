/*
 * Holds the player being edited in a modal and the list of every TeamEnum value to choose a team
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class EditPlayerViewModel : BaseModalViewModel
    {
        private Player _player;

        public EditPlayerViewModel()
        {
        }

        /// <summary>
        /// Seeds a new Player from the given team and id, with true and an empty string; the
        /// parameterless constructor leaves Teams and Player null.
        /// </summary>
        public EditPlayerViewModel(TeamEnum defaultTeam, int defaultPlayerId)
        {
            Teams = Enum.GetValues(typeof(TeamEnum)).Cast<TeamEnum>().ToList();
            _player = new Player(defaultTeam, defaultPlayerId, true, string.Empty);

        }
        public Player Player
        {
            get => _player;
            set => SetField(ref _player, value);
        }

        public List<TeamEnum> Teams { get; }

    }
}
