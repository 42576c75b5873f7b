/*
 * Supplies an already stopped one-minute game filled with random frames. Create sets the players,
 * the targets and a start and stop time one minute apart. It also generates 50 target frames and
 * 50 shot frames per target. The instance methods accept input but change nothing, except
 * SetStartTime, and no method in the class raises the declared events.
 */
using System;
using System.Collections.Generic;
using RalvaNix.Core;


namespace RalvaNix.UI
{
    public class MockGameFlow : IGameFlow
    {
        public List<IPlayer> Players { get; private set; } = new List<IPlayer>();


        public List<IRadioFrequencyTarget> Targets { get; private set; } = new List<IRadioFrequencyTarget>();

        /// <summary>
        /// The game is reported as active yet in the Stopped state, and GameDuration keeps its 60
        /// second default.
        /// </summary>
        public static MockGameFlow Create(DateTime datetime, List<IPlayer> players, List<IRadioFrequencyTarget> targets)
        {
            return new MockGameFlow
            {
                GameStartTime = datetime,
                Players = players,
                IsActive = true,
                State = GameFlowStateEnum.Stopped,
                GameStopTime = datetime.AddMinutes(1),
                Targets = targets,
                TargetsFrames = GetFrames(players, targets, true),
                ShotsFrames = GetFrames(players, targets, false),
            };
        }

        /// <summary>
        /// Produces 50 frames per target, so three targets give 150 frames. Each frame takes its
        /// team from a randomly picked player.
        /// </summary>
        private static List<IGameFrame> GetFrames(List<IPlayer> players, List<IRadioFrequencyTarget> targets, bool isTargetFrame)
        {
            var frames = new List<IGameFrame>();
            foreach(var target in targets)
            {
                for(int i = 0; i < 50; i++)
                {
                    var player = RandomProvider.GetRandomItemFromList(players);
                    // jitter shifts each frame's time value away from the whole-thousand mark. For
                    // example, i = 3 and jitter = -150 give 3150.
                    var jitter = RandomProvider.GetInt(0, 800) - 400;
                    var activityDuration = RandomProvider.GetInt(200, 500);
                    // Only target frames carry the activity duration; shot frames use the overload
                    // without it.
                    var frame = isTargetFrame
                        ? new GameFrame(player.Team, target, i * 1000 - jitter, activityDuration)
                        : new GameFrame(player.Team, target, i * 1000 - jitter);
                    frames.Add(frame);
                }
            }

            return frames;
        }

        public DateTime? GameStartTime { get; private set; }


        public bool IsActive { get; private set; }


        public GameFlowStateEnum State { get; private set; }


        public TimeSpan AverageInterval { get; private set; } = TimeSpan.FromSeconds(3);


        public DateTime? GameStopTime { get; set; }


        public TimeSpan GameDuration { get; private set; } = TimeSpan.FromSeconds(60);


        public TimeSpan TargetActivityDuration { get; private set; } = TimeSpan.FromSeconds(1);


        public List<IGameFrame> TargetsFrames { get; set; }


        public List<IGameFrame> ShotsFrames { get; set; }

        public MockGameFlow()
        {
        }

        public event Action<IGameFrame> NewShotReceived;

        public event Action<IGameFrame> NewTargetFrameReceived;

        public event Action<IGameFrame> TargetFrameChanged;

        public event Action<GameFlowStateEnum> StateChanged;

        public void AddShot(IGameFrame shotFrame)
        {
        }

        public void AddTargetFrame(IGameFrame targetFrame)
        {
        }

        public void UpdateTargetFrame(IGameFrame targetFrame)
        {
            // NOP
        }

        public IResult Create()
        {
            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Both getters return new empty lists, not TargetsFrames or ShotsFrames; the generated
        /// frames are reachable only through those properties.
        /// </summary>
        public List<IGameFrame> GetAllShotsFrames()
        {
            return new List<IGameFrame>();
        }

        public List<IGameFrame> GetAllTargetsFrames()
        {
            return new List<IGameFrame>();
        }

        /// <summary>
        /// The only instance method here that changes state.
        /// </summary>
        public void SetStartTime(DateTime startTime)
        {
            GameStartTime = startTime;
        }

        public void ChangeState(GameFlowStateEnum state)
        {
            // NOP
        }
    }
}
