using System;
using System.Collections.Generic;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Default game flow: no schedule is planned, the scenario adds target frames and shots while
    /// the game runs. Frames come from worker threads, so the lists are read as copies.
    /// </summary>
    public class CommonGameFlow : IGameFlow
    {
        private readonly object _framesLock = new object();
        private readonly List<IGameFrame> _targetsFrames = new List<IGameFrame>();
        private readonly List<IGameFrame> _shotsFrames = new List<IGameFrame>();

        public CommonGameFlow(List<IRadioFrequencyTarget> targets, List<IPlayer> players, TimeSpan gameDuration)
        {
            Targets = targets;
            Players = players;
            GameDuration = gameDuration;
        }

        public event Action<IGameFrame> NewShotReceived;
        public event Action<IGameFrame> NewTargetFrameReceived;
        public event Action<IGameFrame> TargetFrameChanged;
        public event Action<GameFlowStateEnum> StateChanged;
        public List<IPlayer> Players { get; }
        public List<IRadioFrequencyTarget> Targets { get; }
        public List<IGameFrame> TargetsFrames => GetAllTargetsFrames();
        public List<IGameFrame> ShotsFrames => GetAllShotsFrames();
        public TimeSpan GameDuration { get; }

        /// <summary>
        /// No planned schedule, so no interval or activity duration: both zero.
        /// </summary>
        public TimeSpan AverageInterval => TimeSpan.Zero;
        public TimeSpan TargetActivityDuration => TimeSpan.Zero;
        public DateTime? GameStartTime { get; private set; }
        public DateTime? GameStopTime { get; set; }
        public GameFlowStateEnum State { get; private set; }

        public IResult Create() => Result.GenerateSuccess();

        public void SetStartTime(DateTime startTime)
        {
            GameStartTime = startTime;
        }

        public void ChangeState(GameFlowStateEnum state)
        {
            State = state;
            StateChanged?.Invoke(state);
        }

        public void AddShot(IGameFrame shotFrame)
        {
            lock (_framesLock)
            {
                _shotsFrames.Add(shotFrame);
            }
            NewShotReceived?.Invoke(shotFrame);
        }

        public void AddTargetFrame(IGameFrame targetFrame)
        {
            lock (_framesLock)
            {
                _targetsFrames.Add(targetFrame);
            }
            NewTargetFrameReceived?.Invoke(targetFrame);
        }

        /// <summary>
        /// The frame was changed in place by its scenario; this only tells the listeners.
        /// </summary>
        public void UpdateTargetFrame(IGameFrame targetFrame)
        {
            TargetFrameChanged?.Invoke(targetFrame);
        }

        public List<IGameFrame> GetAllShotsFrames()
        {
            lock (_framesLock)
            {
                return new List<IGameFrame>(_shotsFrames);
            }
        }

        public List<IGameFrame> GetAllTargetsFrames()
        {
            lock (_framesLock)
            {
                return new List<IGameFrame>(_targetsFrames);
            }
        }
    }
}
