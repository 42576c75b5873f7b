/*
 * Snapshots a finished game into protobuf-net contract classes and writes that snapshot to a file
 * or reads it back. Each copy constructor takes a live core object and keeps only the data that
 * describes the finished game. Each class also implements the matching core interface, so a loaded
 * game can go wherever an IGameStatistic, IGameFlow or IPlayer is expected. Only members marked
 * with ProtoMember are stored. Flags that the copy constructors set, such as UseInGame,
 * CanBeProcessed, IsEmpty and IsValid, revert to their defaults after a load. The flow and target
 * classes accept the live-game calls and do nothing with them.
 */
using RalvaNix.Core;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalvaNix.UI
{
    [ProtoContract]
    public class HistoryGame
    {
        public HistoryGame()
        {
        }

        /// <summary>
        /// Copies the statistics, flow and scenario name at save time, so later changes to the live
        /// game objects do not reach the snapshot.
        /// </summary>
        public HistoryGame(IGameStatistic statistic, IGameFlow gameFlow, string scenario)
        {
            this.Statistic = new HistoryGameStatistic(statistic);
            this.GameFlow = new HistoryGameFlow(gameFlow);
            this.Scenario = scenario;
        }

        [ProtoMember(1)]
        public HistoryGameStatistic Statistic { get; set; }

        [ProtoMember(2)]
        public HistoryGameFlow GameFlow { get; set; }

        [ProtoMember(3)]
        public string Scenario { get; set; }

        /// <summary>
        /// File.Create replaces any existing file at that path, so saving the same game twice keeps
        /// only the last copy.
        /// </summary>
        public void Serialize(string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                Serializer.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Every load passes through the name fix-up below, so callers never see a blank player
        /// name in the statistics.
        /// </summary>
        public static HistoryGame Deserialize(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var game = Serializer.Deserialize<HistoryGame>(stream);
                SetPlayerNameIfEmpty(game);

                return game;
            }
        }

        /// <summary>
        /// Skips a missing game, statistic, list or player entry. Only names that are null, empty
        /// or whitespace are replaced with Player.DefaultPlayerName.
        /// </summary>
        private static void SetPlayerNameIfEmpty(HistoryGame game)
        {
            if (game?.Statistic?.HistoryStatistics == null)
            {
                return;
            }

            foreach (var stat in game.Statistic.HistoryStatistics)
            {
                if (stat?.HistoryPlayer == null)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(stat.HistoryPlayer.Name))
                {
                    stat.HistoryPlayer.Name = Player.DefaultPlayerName;
                }
            }
        }
    }

    [ProtoContract]
    public class HistoryGameStatistic : IGameStatistic
    {
        public HistoryGameStatistic()
        {
        }

        /// <summary>
        /// Keeps only the values of the source dictionary. Their keys are recovered later from each
        /// player's PlayerId.
        /// </summary>
        public HistoryGameStatistic(IGameStatistic gameStatistic)
        {
            GameState = gameStatistic.GameState;
            HistoryStatistics = gameStatistic.Statistics.Select(i => new HistoryPlayerStatistic(i.Value)).ToList();
        }

        /// <summary>
        /// GameState has no ProtoMember and no setter, so a deserialized statistic has the default
        /// state. Only objects built by the copy constructor carry the live value.
        /// </summary>
        public GameState GameState { get; }

        /// <summary>
        /// Builds a new dictionary on every read, keyed by player id. ToDictionary throws
        /// ArgumentException if two stored entries share a PlayerId.
        /// </summary>
        public Dictionary<int, IPlayerStatistic> Statistics => this.HistoryStatistics.ToDictionary(k => k.HistoryPlayer.PlayerId, v => (IPlayerStatistic)v);

        [ProtoMember(1)]
        public List<HistoryPlayerStatistic> HistoryStatistics { get; set; }
    }

    [ProtoContract]
    public class HistoryPlayerStatistic : IPlayerStatistic
    {
        public HistoryPlayerStatistic()
        {
        }

        public HistoryPlayerStatistic(IPlayerStatistic playerStatistic)
        {
            HistoryPlayer = new HistoryPlayer(playerStatistic.Player);
            Score = playerStatistic.Score;
            Shots = playerStatistic.Shots;
        }

        /// <summary>
        /// Exposes the stored HistoryPlayer through the IPlayer interface, so no second copy of the
        /// player is kept.
        /// </summary>
        public IPlayer Player => this.HistoryPlayer;

        [ProtoMember(1)]
        public HistoryPlayer HistoryPlayer { get; set; }

        [ProtoMember(2)]
        public int Score { get; set; }

        [ProtoMember(3)]
        public int Shots { get; set; }
    }

    [ProtoContract]
    public class HistoryPlayer : IPlayer
    {
        public HistoryPlayer()
        {
        }

        public HistoryPlayer(IPlayer player)
        {
            Team = player.Team;
            PlayerId = player.PlayerId;
            // UseInGame is set only here and is not stored. Players copied from a live game read
            // true, while players read from a file read false.
            UseInGame = true;
            Name = player.Name;
        }

        [ProtoMember(1)]
        public TeamEnum Team { get; set; }

        [ProtoMember(2)]
        public int PlayerId { get; set; }

        public bool UseInGame { get; set; }

        [ProtoMember(3)]
        public string Name { get; set; }
    }

    [ProtoContract]
    public class HistoryGameFrame : IGameFrame
    {
        public HistoryGameFrame()
        {
        }

        public HistoryGameFrame(IGameFrame gameFrame)
        {
            Team = gameFrame.Team;
            // The target is copied into a stored HistoryRadioFrequencyTarget, and Target below
            // returns that same object.
            HistoryTarget = new HistoryRadioFrequencyTarget(gameFrame.Target);
            MillisecondsCountFromStart = gameFrame.MillisecondsCountFromStart;
            ActivityDurationMilliseconds = gameFrame.ActivityDurationMilliseconds;
            // CanBeProcessed is not stored, so frames loaded from a file report false.
            CanBeProcessed = true;
        }

        [ProtoMember(1)]
        public TeamEnum Team { get; set; }

        public IRadioFrequencyTarget Target => HistoryTarget;

        [ProtoMember(2)]
        public HistoryRadioFrequencyTarget HistoryTarget { get; set; }

        [ProtoMember(3)]
        public int MillisecondsCountFromStart { get; set; }

        [ProtoMember(4)]
        public int? ActivityDurationMilliseconds { get; set; }

        public bool CanBeProcessed { get; set; }
    }

    [ProtoContract]
    public class HistoryGameFlow : IGameFlow
    {
        public HistoryGameFlow()
        {
        }

        /// <summary>
        /// Converts each frame, player and target list into its history type. State is not copied,
        /// and the live flow's events are not carried over.
        /// </summary>
        public HistoryGameFlow(IGameFlow gameFlow)
        {
            AverageInterval = gameFlow.AverageInterval;
            HistoryTargetsFrames = gameFlow.TargetsFrames.Select(f => new HistoryGameFrame(f)).ToList();
            HistoryShotsFrames = gameFlow.ShotsFrames.Select(f => new HistoryGameFrame(f)).ToList();
            GameDuration = gameFlow.GameDuration;
            GameStartTime = gameFlow.GameStartTime;
            HistoryPlayers = gameFlow.Players.Select(p => new HistoryPlayer(p)).ToList();
            TargetActivityDuration = gameFlow.TargetActivityDuration;
            HistoryTargets = gameFlow.Targets.Select(t => new HistoryRadioFrequencyTarget(t)).ToList();
            GameStopTime = gameFlow.GameStopTime;
        }

        /// <summary>
        /// Each read returns a new list, so callers can change it without touching the stored
        /// frames. The result is null when the stored list is null.
        /// </summary>
        public List<IGameFrame> TargetsFrames => (this.HistoryTargetsFrames as IEnumerable<IGameFrame>)?.ToList();

        [ProtoMember(1)]
        public List<HistoryGameFrame> HistoryTargetsFrames { get; set; }

        public List<IGameFrame> ShotsFrames => (this.HistoryShotsFrames as IEnumerable<IGameFrame>)?.ToList();

        [ProtoMember(2)]
        public List<HistoryGameFrame> HistoryShotsFrames { get; set; }

        [ProtoMember(3)]
        public TimeSpan AverageInterval { get; set; }

        [ProtoMember(4)]
        public TimeSpan GameDuration { get; set; }

        [ProtoMember(5)]
        public DateTime? GameStartTime { get; set; }

        /// <summary>
        /// Players and Targets also return a new list on every read.
        /// </summary>
        public List<IPlayer> Players => (this.HistoryPlayers as IEnumerable<IPlayer>).ToList();

        [ProtoMember(6)]
        public List<HistoryPlayer> HistoryPlayers { get; set; }

        [ProtoMember(7)]
        public TimeSpan TargetActivityDuration { get; set; }

        public List<IRadioFrequencyTarget> Targets => (this.HistoryTargets as IEnumerable<IRadioFrequencyTarget>).ToList();
        
        [ProtoMember(8)]
        public List<HistoryRadioFrequencyTarget> HistoryTargets { get; set; }
        
        [ProtoMember(9)]
        public DateTime? GameStopTime { get; set; }

        /// <summary>
        /// State is neither stored nor changed by ChangeState, so it keeps whatever value was last
        /// assigned to it directly.
        /// </summary>
        public GameFlowStateEnum State { get; set; }

        public event Action<IGameFrame> NewShotReceived;
        public event Action<IGameFrame> NewTargetFrameReceived;
        public event Action<IGameFrame> TargetFrameChanged;
        public event Action<GameFlowStateEnum> StateChanged;

        /// <summary>
        /// The methods that add, update, change state or set the start time do nothing, so a loaded
        /// flow stays exactly as it was saved.
        /// </summary>
        public void AddShot(IGameFrame shotFrame) { }

        public void AddTargetFrame(IGameFrame targetFrame) { }

        public void ChangeState(GameFlowStateEnum state) { }

        /// <summary>
        /// Reports success without doing any work.
        /// </summary>
        public IResult Create() => Result.GenerateSuccess();

        public List<IGameFrame> GetAllShotsFrames() => this.ShotsFrames;

        public List<IGameFrame> GetAllTargetsFrames() => this.TargetsFrames;

        public void SetStartTime(DateTime startTime) { }

        public void UpdateTargetFrame(IGameFrame targetFrame) { }

    }

    [ProtoContract]
    public class HistoryRadioFrequencyTarget : IRadioFrequencyTarget
    {
        public HistoryRadioFrequencyTarget()
        {
        }

        public HistoryRadioFrequencyTarget(IRadioFrequencyTarget target)
        {
            // Only the channel number, target number and battery charge are copied and stored. The
            // frame and group indices and State keep their defaults.
            ChannelNumber = target.TargetDeviceId.ChannelNumber;
            TargetNumber = target.TargetDeviceId.TargetNumber;
            BatteryCharge = target.BatteryCharge;
            IsEmpty = false;
            IsValid = true;
        }

        public ITargetState State { get; set; }

        /// <summary>
        /// Builds a new TargetDeviceId on each read from the two stored numbers.
        /// </summary>
        public TargetDeviceId TargetDeviceId => new TargetDeviceId(this.ChannelNumber, this.TargetNumber);
        
        [ProtoMember(1)]
        public int ChannelNumber { get; set; }
        
        [ProtoMember(2)]
        public int TargetNumber { get; set; }

        [ProtoMember(3)]
        public int BatteryCharge { get; set; }

        public int FrameIndex { get; set; }

        public int GroupIndex { get; set; }

        public int TargetIndexInGroup { get; set; }

        public bool IsEmpty { get; set; }

        public bool IsValid { get; set; }

        public event ShotReceivedEvent ShotReceived;
        public event InputChangedEvent InputChanged;
        public event TargetInfoChangedEvent TargetInfoChanged;
        public event TargetStateChangedEvent TargetStateChanged;

        /// <summary>
        /// Reports the response as handled without reading the buffer. Pack writes nothing and
        /// ResetState changes nothing.
        /// </summary>
        public bool HandleResponse(byte[] buffer, int offset, long requestDurationMs, bool ignoreShots) => true;

        public void Pack(byte[] buffer, int offset) { }

        public void ResetState() { }
    }

}
