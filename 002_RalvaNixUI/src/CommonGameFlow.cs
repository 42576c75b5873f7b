using System;
using System.Collections.Generic;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class CommonGameFlow : IGameFlow
    {
        public CommonGameFlow(List<IRadioFrequencyTarget> targets, List<IPlayer> players, TimeSpan gameDuration)
        {
            throw new NotImplementedException();
        }

        public event Action<IGameFrame> NewShotReceived;
        public event Action<IGameFrame> NewTargetFrameReceived;
        public event Action<IGameFrame> TargetFrameChanged;
        public event Action<GameFlowStateEnum> StateChanged;
        public List<IPlayer> Players { get; }
        public List<IRadioFrequencyTarget> Targets { get; }
        public List<IGameFrame> TargetsFrames { get; }
        public List<IGameFrame> ShotsFrames { get; }
        public TimeSpan GameDuration { get; }
        public TimeSpan AverageInterval { get; }
        public TimeSpan TargetActivityDuration { get; }
        public DateTime? GameStartTime { get; }
        public DateTime? GameStopTime { get; set; }
        public GameFlowStateEnum State { get; }
        public IResult Create() => throw new NotImplementedException();
        public void SetStartTime(DateTime startTime) => throw new NotImplementedException();
        public void ChangeState(GameFlowStateEnum state) => throw new NotImplementedException();
        public void AddShot(IGameFrame shotFrame) => throw new NotImplementedException();
        public void AddTargetFrame(IGameFrame targetFrame) => throw new NotImplementedException();
        public void UpdateTargetFrame(IGameFrame targetFrame) => throw new NotImplementedException();
        public List<IGameFrame> GetAllShotsFrames() => throw new NotImplementedException();
        public List<IGameFrame> GetAllTargetsFrames() => throw new NotImplementedException();
    }
}
