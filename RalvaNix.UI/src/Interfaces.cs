/*
 * Contracts the UI shares about a game. A game flow keeps target activations and shots as frames,
 * raises events as frames arrive or change and as its state moves, and builds a result. A game
 * statistic holds per-player score and shot counts next to the game's state. The remaining types
 * cover stopping a game, opening the game flow window, supplying radio-frequency cores, navigation
 * arguments, the sliding panel and the tutorial's remote types.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Кадр игры: активация мишени или выстрел
    /// </summary>
    public interface IGameFrame
    {
        TeamEnum Team { get; }

        IRadioFrequencyTarget Target { get; }

        /// <summary>
        /// Time of the frame after the game's start, in milliseconds.
        /// </summary>
        int MillisecondsCountFromStart { get; }

        /// <summary>
        /// Null while a target frame is still open; the training scenario sets it when the lit
        /// target is hit or the game stops.
        /// </summary>
        int? ActivityDurationMilliseconds { get; }

        bool CanBeProcessed { get; }
    }

    /// <summary>
    /// Ход игры: активации мишеней и выстрелы
    /// </summary>
    public interface IGameFlow
    {
        event Action<IGameFrame> NewShotReceived;

        event Action<IGameFrame> NewTargetFrameReceived;

        event Action<IGameFrame> TargetFrameChanged;

        event Action<GameFlowStateEnum> StateChanged;

        List<IPlayer> Players { get; }

        List<IRadioFrequencyTarget> Targets { get; }

        List<IGameFrame> TargetsFrames { get; }

        List<IGameFrame> ShotsFrames { get; }

        TimeSpan GameDuration { get; }

        TimeSpan AverageInterval { get; }

        TimeSpan TargetActivityDuration { get; }

        DateTime? GameStartTime { get; }

        /// <summary>
        /// Unlike the start time, which is set through SetStartTime, the stop time has a public
        /// setter.
        /// </summary>
        DateTime? GameStopTime { get; set; }

        GameFlowStateEnum State { get; }

        IResult Create();

        void SetStartTime(DateTime startTime);

        void ChangeState(GameFlowStateEnum state);

        void AddShot(IGameFrame shotFrame);

        void AddTargetFrame(IGameFrame targetFrame);

        /// <summary>
        /// Takes a frame that was added earlier and has since changed, such as one whose duration
        /// was just filled in.
        /// </summary>
        void UpdateTargetFrame(IGameFrame targetFrame);

        List<IGameFrame> GetAllShotsFrames();

        List<IGameFrame> GetAllTargetsFrames();
    }

    public enum GameFlowStateEnum
    {
        NotStarted,
        Started,
        Stopped
    }

    /// <summary>
    /// Separate from GameFlowStateEnum: this one belongs to the statistic and also has the
    /// in-between Starting and Stopping values.
    /// </summary>
    public enum GameState
    {
        Stopped,
        Starting,
        Started,
        Stopping
    }

    /// <summary>
    /// Статистика игры, по игрокам (ключ - PlayerId)
    /// </summary>
    public interface IGameStatistic
    {
        GameState GameState { get; }

        Dictionary<int, IPlayerStatistic> Statistics { get; }
    }

    public interface IPlayerStatistic
    {
        IPlayer Player { get; }

        int Score { get; set; }

        int Shots { get; set; }
    }

    /// <summary>
    /// Порядок подсчета очков: Ascending - больше лучше, Descending - меньший положительный лучше
    /// </summary>
    public enum ScenarioScoreCalculationModeEnum
    {
        Ascending,
        Descending
    }

    public interface IGameStopExecutor
    {
        void StopGame();
    }

    public interface IGameFlowNavigator
    {
        void OpenCloseGameFlowWindow(IGameFlow gameFlow);
    }

    public interface IRadioFrequencyCoreProvider
    {
        WpfObservableRangeCollection<RadioFrequencyCoreViewModel> RadioFrequencyCores { get; }
    }

    /// <summary>
    /// Аргументы перехода между экранами
    /// </summary>
    public interface INavigationArguments
    {
    }

    public enum SlidingPanelVisibility
    {
        Hidden,
        Visible
    }

    /// <summary>
    /// Тип пульта в обучении
    /// </summary>
    public enum RemoteControlType
    {
        UniversalRemote,
        SmartNanoRemote,
        SmartProRemote,
        ProRemote2014
    }
}
