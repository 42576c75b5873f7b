/*
 * Runs a timed shooting game on radio-frequency targets grouped under cores, and is the base for
 * concrete scenarios. Init registers players by team and id and gathers the targets of every core.
 * CreateGameFlow checks the counts against the scenario description and stores the flow. Start
 * runs the cores, shows an optional countdown, subscribes to target events, seeds a state for each
 * target and team, and schedules every frame of the flow on a MultiTimer. Each frame that fires
 * lights its target in the team colour for the frame's duration. Stop cancels the worker token,
 * halts the timer, unsubscribes, blinks, resets the targets and stops the cores.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public abstract class GameScenario
    {
        /// <summary>
        /// Milliseconds the countdown waits after starting the start blink in the background. The
        /// default blink takes 3 × 50 ms lit plus 2 × 100 ms dark, which is 350 ms, so it fits in
        /// this wait.
        /// </summary>
        private const int StartStopIndicationDuration = 400;

        public GameScenarioDescription GameScenarioDescription 
        {
            get;
        }
        
        /// <summary>
        /// Optional. While it is unset, StopGame does nothing.
        /// </summary>
        private IGameStopExecutor _gameStopExecutor;

        public TimeSpan GameDuration
        {
            get;
            set;
        }

        public TimeSpan TimeToStart       
        {
            get;
            set;
        }

        /// <summary>
        /// Countdown steps whose value i is at most this number beep on the first target. The
        /// default of 0 keeps the countdown silent.
        /// </summary>
        protected virtual int CountdownSecondsWithSound { get; set; }
        
        protected List<RadioFrequencyCoreViewModel> _cores;
        protected List<RadioFrequencyTargetViewModel> _targets;
        protected GameStatistic _statistic;
        protected bool _isStarted = false;
        protected CancellationTokenSource _targetsWorkerCancellationToken;
        protected IGameFlow _gameFlow;
        protected TeamEnum[] _teamColors;
        /// <summary>
        /// Holds one event per team, created signalled by PrepareWorker.
        /// </summary>
        protected Dictionary<TeamEnum, ManualResetEvent> _teamEvents;
        protected Dictionary<IPlayer, bool> _playersStates;
        /// <summary>
        /// Holds one entry for each target and team pair, seeded by PrepareWorker.
        /// ArcadeTimer_Elapsed indexes it without checking, so it must be filled before any frame
        /// fires.
        /// </summary>
        protected MultiKeyDictionary<IRadioFrequencyTarget, TeamEnum, ScenarioTargetState> _targetsStates;
        protected MultiTimer<GameFrame> _arcadeTimer;

        /// <summary>
        /// Is keyed by team and player id. Target_ShotReceived looks shooters up here, so a shot
        /// counts only if Init registered its shooter.
        /// </summary>
        protected MultiKeyDictionary<TeamEnum, int, IPlayer> _players;

        public GameScenario(GameScenarioDescription scenarioDescription)
        {
            _cores = new List<RadioFrequencyCoreViewModel>();
            _targets = new List<RadioFrequencyTargetViewModel>();

            GameScenarioDescription = scenarioDescription;

            // With a null description no configuration is read, so TimeToStart and GameDuration
            // stay zero, and a zero TimeToStart skips the countdown in Start.
            if (GameScenarioDescription != null)
            {
                ScenarioConfiguration scenarioConfiguration = SettingsModel.Instance.GetScenarioConfiguration(GameScenarioDescription);

                TimeToStart = TimeSpan.FromSeconds(scenarioConfiguration.TimeToStartSeconds);
                GameDuration = TimeSpan.FromSeconds(scenarioConfiguration.GameDurationSeconds);
            }
        }

        public void SetGameStopExecutor(IGameStopExecutor executor)
        {
            _gameStopExecutor = executor;
        }

        protected void StopGame()
        {
            _gameStopExecutor?.StopGame();
        }

        /// <summary>
        /// Returns the configured GlowDurationMs, raised to minValueMs when it is lower; for
        /// example 150 with a minimum of 300 gives 300 ms. Without a configuration it returns 2000
        /// ms.
        /// </summary>
        protected TimeSpan GetGlowDuration(int minValueMs)
        {
            TimeSpan result = TimeSpan.FromMilliseconds(2000);

            ScenarioConfiguration scenarioConfiguration = SettingsModel.Instance.GetScenarioConfiguration(GameScenarioDescription);

            if (scenarioConfiguration != null)
            {
                int interval = scenarioConfiguration.ScenarioParameters.GlowDurationMs;

                if(interval < minValueMs)
                {
                    interval = minValueMs;
                }

                result = TimeSpan.FromMilliseconds(interval);
            }

            return result;
        }

        /// <summary>
        /// Works like GetGlowDuration, using AverageIntervalMs and a 3000 ms fallback. A configured
        /// 40 becomes 100 with the default minimum.
        /// </summary>
        protected TimeSpan GetAverageInterval(int minValueMs = 100)
        {
            TimeSpan result = TimeSpan.FromMilliseconds(3000);

            ScenarioConfiguration scenarioConfiguration = SettingsModel.Instance.GetScenarioConfiguration(GameScenarioDescription);

            if (scenarioConfiguration != null)
            {
                int interval = scenarioConfiguration.ScenarioParameters.AverageIntervalMs;

                if (interval < minValueMs)
                {
                    interval = minValueMs;
                }

                result = TimeSpan.FromMilliseconds(interval);
            }

            return result;
        }

        /// <summary>
        /// Builds the per-game bookkeeping that the frame handler and the subclasses read. Start
        /// calls it before StartWorker.
        /// </summary>
        private void PrepareWorker()
        {
            _gameFlow?.ChangeState(GameFlowStateEnum.Started);
            
            // The team keys must be distinct, because ToDictionary on the next line throws on a
            // repeated key.
            _teamColors = _players.Select(p => p.Key).ToArray();

            _teamEvents = _teamColors.ToDictionary(k => k, v => new ManualResetEvent(true));
            _playersStates = _players.Values.ToDictionary(k => k, v => false);
            _targetsStates = new MultiKeyDictionary<IRadioFrequencyTarget, TeamEnum, ScenarioTargetState>();

            // Every target is paired with every team, inactive and not hit. For example, 4 targets
            // and 2 teams give 8 entries.
            foreach (var targetViewModel in _targets)
            {
                foreach (var teamColor in _teamColors)
                {
                    _targetsStates.Add(targetViewModel.Target, teamColor, new ScenarioTargetState(false, false));
                }
            }
        }

        /// <summary>
        /// Schedules every frame of the flow at GameStartTime plus the frame's offset. A frame at
        /// 2500 ms fires 2.5 s after the start. The flow must exist and have a start time, or
        /// .Value throws.
        /// </summary>
        protected virtual void StartWorker()
        {
            _arcadeTimer = new MultiTimer<GameFrame>();
            _arcadeTimer.Elapsed += ArcadeTimer_Elapsed;

            var allTargetsFrames = _gameFlow.GetAllTargetsFrames();

            foreach (var frame in allTargetsFrames)
            {
                DateTime time = _gameFlow.GameStartTime.Value.AddMilliseconds(frame.MillisecondsCountFromStart);

                _arcadeTimer.Add(time, frame as GameFrame);
            }
        }

        /// <summary>
        /// Schedules frames added while the game runs, using the same timing as StartWorker. It
        /// does nothing until StartWorker has created the timer.
        /// </summary>
        protected void AddFramesToWorker(List<IGameFrame> frames)
        {
            if(_arcadeTimer == null)
            {
                return;
            }

            foreach (var frame in frames)
            {
                DateTime time = _gameFlow.GameStartTime.Value.AddMilliseconds(frame.MillisecondsCountFromStart);

                _arcadeTimer.Add(time, frame as GameFrame);
            }
        }

        private void PrepareStopWorker()
        {
            _gameFlow?.ChangeState(GameFlowStateEnum.Stopped);
        }

        protected virtual void StopWorker()
        {
            _arcadeTimer?.StopAll();
        }
        /// <summary>
        /// Is a sequence number for fired frames. It is stamped on the target so that an older
        /// frame can tell that a newer one has taken the target over.
        /// </summary>
        private int _currentFrameIndex = 0;
        /// <summary>
        /// Handles one fired frame. It lights the target, blocks for the frame's duration, then
        /// clears the state and switches the target off if no later frame claimed it.
        /// </summary>
        private void ArcadeTimer_Elapsed(IGameFrame frame)
        {
            if (frame.CanBeProcessed)
            {
                _targetsStates[frame.Target][frame.Team] = new ScenarioTargetState(true, false);
            }

            SwitchOnTarget(frame.Target, frame.Team);

            int frameIndex = _currentFrameIndex++;
            frame.Target.FrameIndex = frameIndex;

            int? milliseconds = frame.ActivityDurationMilliseconds;

            // A frame with no duration waits Int32.MaxValue ms. In effect the target stays lit
            // until the worker token is cancelled.
            ThreadExtensions.Sleep(milliseconds.GetValueOrDefault(Int32.MaxValue), _targetsWorkerCancellationToken.Token);

            // After cancellation it returns without touching state or lights, because Stop resets
            // the targets itself.
            if (_targetsWorkerCancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (frame.CanBeProcessed)
            {
                _targetsStates[frame.Target][frame.Team] = new ScenarioTargetState(false, false);
            }

            // Example: a frame numbered 5 lights target T for 1000 ms, and at 500 ms a frame
            // numbered 6 lights T again. When the first frame wakes, the index is 6 rather than 5,
            // so T stays lit for the newer frame.
            if(frame.Target.FrameIndex == frameIndex)
            {
                SwitchOffTarget(frame.Target);
            }
        }

        protected abstract void HandleShot(IRadioFrequencyTarget target, IPlayer player);

        protected void DoBeepIfEnabled(IRadioFrequencyTarget target)
        {
            if(!SettingsModel.Instance.UseTargetSound)
            {
                return;
            }

            DoBeep(target, SettingsModel.Instance.TargetSoundDuration);
        }

        /// <summary>
        /// Returns at once. The sound is switched on and then off after duration ms on a
        /// thread-pool thread.
        /// </summary>
        protected void DoBeep(IRadioFrequencyTarget target, int duration)
        {
            Task.Run(() =>
            {
                target.State.SoundActive = true;
                Thread.Sleep(duration);
                target.State.SoundActive = false;
            });
        }

        /// <summary>
        /// Records the shot in the flow as a processable frame with no activity duration. Its
        /// offset is the time since GameStartTime, so a shot 1.25 s after the start gives 1250. The
        /// work runs on a thread-pool thread.
        /// </summary>
        protected void AddShot(IRadioFrequencyTarget target, IPlayer player, DateTime datetime)
        {
            Task.Run(() =>
            {
                int millisecondsCount = (datetime - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();

                _gameFlow?.AddShot(new GameFrame(player.Team, target, millisecondsCount, default(int?), true));
            });
        }

        /// <summary>
        /// The colour comes from the team at the configured target brightness. The mode defaults to
        /// steady light.
        /// </summary>
        protected void SwitchOnTarget(IRadioFrequencyTarget target, TeamEnum teamColor, BlinkModeEnum backlightMode = BlinkModeEnum.Permanent)
        {
            BackLightBrightnessEnum brightness = SettingsModel.Instance.TargetBrightness;

            target.State.BacklightColor.FromTeam(teamColor, brightness);
            target.State.BacklightMode = backlightMode;
        }

        protected void SwitchOnAllTargets(TeamEnum teamColor, BlinkModeEnum backlightMode = BlinkModeEnum.Permanent)
        {
            foreach (var targetViewModel in _targets)
            {
                SwitchOnTarget(targetViewModel.Target, teamColor, backlightMode);
            }
        }

        /// <summary>
        /// Setting equal red, green and blue levels gives white at the chosen brightness.
        /// </summary>
        protected void SwitchOnTargetWithWhiteColor(IRadioFrequencyTarget target, BackLightBrightnessEnum brightness = BackLightBrightnessEnum.High)
        {
            target.State.BacklightColor.FromRGB(new BacklightRgbColor(brightness, brightness, brightness));
            target.State.BacklightMode = BlinkModeEnum.Permanent;
        }

        protected virtual void ShowPostGameStatisticOnTargets()
        {
        }

        /// <summary>
        /// The target goes fully dark when ignoreBackgroundGlow is set or background glow is
        /// disabled in settings. Otherwise it keeps a low white glow. The mode is reset to
        /// Permanent in every case, so no blinking carries over.
        /// </summary>
        protected void SwitchOffTarget(IRadioFrequencyTarget target, bool ignoreBackgroundGlow = false)
        {
            if(ignoreBackgroundGlow)
            {
                target.State.BacklightColor.SwitchOff();
            }
            else if (!SettingsModel.Instance.UseBackgroundGlow)
            {
                target.State.BacklightColor.SwitchOff();
            }
            else
            {
                target.State.BacklightColor.FromRGB(new BacklightRgbColor(BackLightBrightnessEnum.Low, BackLightBrightnessEnum.Low, BackLightBrightnessEnum.Low));
            }

            target.State.BacklightMode = BlinkModeEnum.Permanent;
        }

        /// <summary>
        /// Ignores background glow, so every target ends fully dark.
        /// </summary>
        protected void SwitchOffAllTargets()
        {
            foreach (RadioFrequencyTargetViewModel target in _targets)
            {
                SwitchOffTarget(target.Target, true);
            }
        }

        protected virtual void HandleAnyShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }

        /// <summary>
        /// Returns null when the player or target counts break the description. The flow is kept in
        /// _gameFlow, which StartWorker, AddShot and the state changes depend on.
        /// </summary>
        public virtual IGameFlow CreateGameFlow()
        {
            if (!CanCreateGameFlow())
            {
                return null;
            }

            List<IRadioFrequencyTarget> targets = _targets.Select(t => t.Target).ToList();
            List<IPlayer> players = _players.Values.ToList();

            _gameFlow = new CommonGameFlow(targets, players, GameDuration);

            return _gameFlow;
        }

        /// <summary>
        /// Replaces the players and targets from any earlier call and always reports success. It
        /// must run before CreateGameFlow and Start, which read these collections.
        /// </summary>
        public IResult Init(List<RadioFrequencyCoreViewModel> radioFrequencyCores, 
            List<Player> players, 
            GameStatistic statistic)
        {
            _statistic = statistic;

            _players = new MultiKeyDictionary<TeamEnum, int, IPlayer>();

            foreach (var player in players)
            {
                _players.Add(player.Team, player.PlayerId, player);
            }

            _targets = new List<RadioFrequencyTargetViewModel>();
            _cores = radioFrequencyCores;

            foreach (var core in _cores)
            {
                _targets.AddRange(core.Targets);
            }


            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Blocks the caller through the countdown. The caller's token stops only the countdown,
        /// while a new internal token governs the frame handlers.
        /// </summary>
        public IResult Start(DateTime startTime, CancellationTokenSource cancellationToken)
        {
            if (_isStarted)
            {
                // A second Start without a Stop is rejected.
                return Result.GenerateFail("Scenario Already started");
            }

            _isStarted = true;
            _targetsWorkerCancellationToken = new CancellationTokenSource();

            if(GameScenarioDescription != null)
            {
                // Stores the current start delay and duration back into the scenario
                // configuration.
                SettingsModel.Instance.UpdateScenarioConfiguration(GameScenarioDescription, TimeToStart, GameDuration);
            }

            List<string> errors = new List<string>();

            foreach (var core in _cores)
            {
                List<IRadioFrequencyTarget> coreTargets = core.Targets.Select(t => t.Target).ToList();
                IResult startResult = core.Core.Run(coreTargets);

                if (!startResult.Ok)
                {
                    errors.Add("Cannot start core: " + core.Description + ": " + startResult.Message);
                }
            }

            if (errors.Count > 0)
            {
                // Clearing the flag lets a later Start retry after a core fails to run.
                _isStarted = false;
                return Result.GenerateFail(string.Join(Environment.NewLine, errors));
            }

            // With TimeToStart at zero, targets light from the first frame and nothing is shown
            // beforehand.
            if (TimeToStart > TimeSpan.Zero)
            {
                RunCountDown(startTime, cancellationToken);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return Result.GenerateFail("Cancellation requested");
            }  

            // The order matters. The handlers are attached, the targets are reset, and the
            // per-team state is built. Next, the targets are dimmed to background glow, and only
            // then are frames scheduled, so the frame handler always finds its state entries.
            SubscribeTargets();
            ResetAllTargets();
            PrepareWorker();
            _targets.ForEach( t => 
            {
                SwitchOffTarget(t.Target);
            });
            StartWorker();
           
            return Result.GenerateSuccess();
        }

        /// <summary>
        /// Tears down in roughly the reverse order of Start and returns any core stop errors. The
        /// flag is cleared before the cores are stopped, so a failed stop is not retried.
        /// </summary>
        public IResult Stop()
        {
            if (!_isStarted)
            {
                return Result.GenerateFail("Already stopped");
            }

            _isStarted = false;

            if(_gameFlow != null)
            {
                _gameFlow.GameStopTime = DateTime.Now;
            }

            // Cancelling first wakes frame handlers blocked in their sleep. They then return
            // without switching targets off, and the reset below does that instead.
            _targetsWorkerCancellationToken?.Cancel();
            PrepareStopWorker();
            StopWorker();
            UnsubscribeTargets();
            // Runs synchronously here, unlike at the end of the countdown, so the blink finishes
            // before the targets are reset.
            StartStopIndication();
            ResetAllTargets();
            ShowPostGameStatisticOnTargets();

            _targets.ForEach(t => t.RefreshTargetState());

            Thread.Sleep(1000);

            List<string> errors = new List<string>();

            foreach (var core in _cores)
            {
                IResult stopResult = core.Core.Stop();

                if (!stopResult.Ok)
                {
                    errors.Add("Cannot stop " + core.Description + ": " + stopResult.Message);
                }
            }

            if (errors.Count > 0)
            {
                return Result.GenerateFail(string.Join(Environment.NewLine, errors));
            }

            return Result.GenerateSuccess();
        }

        /// <summary>
        /// ShotReceived gets two handlers. One passes only registered shooters to HandleShot, and
        /// the other passes every shooter to HandleAnyShot. UnsubscribeTargets must remove exactly
        /// these four handlers, or a later Start would attach them twice.
        /// </summary>
        private void SubscribeTargets()
        {
            foreach (RadioFrequencyTargetViewModel target in _targets)
            {
                target.Target.ShotReceived += Target_ShotReceived;
                target.Target.ShotReceived += Target_AnyShotReceived;
                target.Target.TargetInfoChanged += Target_TargetInfoChanged;
                target.Target.TargetStateChanged += Target_TargetStateChanged;
            }
        }

        private void UnsubscribeTargets()
        {
            foreach (RadioFrequencyTargetViewModel target in _targets)
            {
                target.Target.ShotReceived -= Target_ShotReceived;
                target.Target.ShotReceived -= Target_AnyShotReceived;
                target.Target.TargetInfoChanged -= Target_TargetInfoChanged;
                target.Target.TargetStateChanged -= Target_TargetStateChanged;
            }
        }

        /// <summary>
        /// When the lookup yields null, meaning the team and id pair is not registered, the shot is
        /// ignored.
        /// </summary>
        private void Target_ShotReceived(IRadioFrequencyTarget target, TeamEnum team, int id)
        {
            IPlayer player = _players[team, id];

            if(player == null)
            {
                return;
            }

            HandleShot(target, player);
        }

        private void Target_AnyShotReceived(IRadioFrequencyTarget target, TeamEnum team, int id)
        {
            // Builds a fresh Player from the raw team and id, so HandleAnyShot also sees shots
            // from shooters unknown to the game.
            Player player = new Player(team, id);

            HandleAnyShot(target, player);
        }

        private void Target_TargetInfoChanged(IRadioFrequencyTarget target,  int batteryCharge, int averageRequestDuration, int radioQualityPercentage)
        {
            // Matches on TargetDeviceId. SingleOrDefault throws if two view models share an id,
            // and an unknown id is ignored.
            RadioFrequencyTargetViewModel targetViewModel = _targets.SingleOrDefault(t => t.Target.TargetDeviceId == target.TargetDeviceId);

            if(targetViewModel == null)
            {
                return;
            }

            targetViewModel.AverageRequestDuration = averageRequestDuration;
            targetViewModel.RadioQualityPercentage = radioQualityPercentage;
            targetViewModel.BatteryCharge = batteryCharge;
        }
        
        private void Target_TargetStateChanged(IRadioFrequencyTarget target, ITargetState state)
        {
            RadioFrequencyTargetViewModel targetViewModel = _targets.SingleOrDefault(t => t.Target.TargetDeviceId == target.TargetDeviceId);

            if (targetViewModel == null)
            {
                return;
            }

            targetViewModel.UpdateTargetState(state);
        }
        
        /// <summary>
        /// Fills the time until gameStartTime with rotation, then counts down at most 9 seconds,
        /// then blinks. For example, TimeToStart of 15 s and a start 17 s away give a rest of 17000
        /// ms and a pre-pause of 2000 ms. The pause beyond the countdown is 6000 ms, so rotation
        /// runs 8000 ms. The count of 9 to 1 takes 8 × 1000 + 600 ms, and the final wait is 400 ms,
        /// for 17000 ms in total.
        /// </summary>
        private void RunCountDown(DateTime gameStartTime, CancellationTokenSource cancellationToken)
        {
            DateTime now = DateTime.Now;

            int timeToStartSeconds = TimeToStart.TotalSeconds.ToInt();
            int countdownSeconds = timeToStartSeconds > 9 ? 9 : timeToStartSeconds;

            double restMilliseconds = (gameStartTime - now).TotalMilliseconds;
            int prePause = (restMilliseconds - TimeToStart.TotalMilliseconds).ToInt();

            // With a TimeToStart of 9 s or less this is zero or negative, so only the pre-pause is
            // added.
            int pauseBeyondCountdownMilliseconds = (timeToStartSeconds-9) * 1000;
            int additionPauseMilliseconds = pauseBeyondCountdownMilliseconds > 0 ? pauseBeyondCountdownMilliseconds + prePause : prePause;

            ShowRotation(additionPauseMilliseconds);

            if (HasStopCountdown(cancellationToken))
            {
                return;
            }

            for (int i = countdownSeconds; i > 0; i--)
            {
                if (HasStopCountdown(cancellationToken))
                {
                    return;
                }

                if (_targets.Count > 0 && CountdownSecondsWithSound >= i)
                {
                    DoBeep(_targets[0].Target, 200);
                }

                foreach (var targetViewModel in _targets)
                {
                    targetViewModel.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Countdown, i);
                }

                // The last step lasts 600 ms. Together with the 400 ms StartStopIndicationDuration
                // it makes up the final full second.
                Thread.Sleep(i == 1 ? 600 : 1000);
            }  

            if (HasStopCountdown(cancellationToken))
            {
                return;
            }

            // The blink runs in the background while this thread waits
            // StartStopIndicationDuration.
            Task.Run(() => StartStopIndication());

            if (HasStopCountdown(cancellationToken))
            {
                return;
            }

            Thread.Sleep(StartStopIndicationDuration);
        }
        
        /// <summary>
        /// On cancellation it also blanks every segment indicator, so no countdown digit is left on
        /// the targets.
        /// </summary>
        private bool HasStopCountdown(CancellationTokenSource cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                ResetSegmentIndicatorOnAllTargets();

                return true;
            }

            return false;
        }

        private void ResetAllTargets()
        {
            foreach (var target in _targets)
            {
                target.Target.ResetState();
            }
        }

        /// <summary>
        /// Blocks for the given time with rotation shown on all targets, then turns the indicators
        /// off. A zero or negative time, for example when Start is called after the planned
        /// pre-pause has passed, shows nothing.
        /// </summary>
        protected void ShowRotation(int milliseconds)
        {
            if(milliseconds <= 0)
            {
                return;
            }

            foreach (var targetViewModel in _targets)
            {
                targetViewModel.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.AutoRotation, 0);
            }

            Thread.Sleep(milliseconds);

            foreach (var targetViewModel in _targets)
            {
                targetViewModel.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
            }
        }

        /// <summary>
        /// Flashes all targets white three times, for 50 ms each, at the configured brightness.
        /// </summary>
        private void StartStopIndication()
        {
            int blinkCount = 3;
            int backlightDuration = 50;
            BacklightRgbColor color = new BacklightRgbColor();
            color.TurnWhite(SettingsModel.Instance.TargetBrightness);

            Blink(blinkCount, backlightDuration, color);
        }

        protected void ShowNumberOnAllTargets(int number)
        {
            ShowNumberOnTargets(_targets.Select(t => t.Target), number);
        }

        /// <summary>
        /// Clamps the value to 0–99 before display, so -3 shows 0 and 150 shows 99.
        /// </summary>
        protected void ShowNumberOnTargets(IEnumerable<IRadioFrequencyTarget> targets, int number)
        {
            if(number > 99)
            {
                number = 99;
            }

            if(number < 0)
            {
                number = 0;   
            }

            targets.ForEach(t =>
            {
                t.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, number);
            });
        }

        protected void ResetSegmentIndicatorOnAllTargets()
        {
            _targets.ForEach(t =>
            {
                t.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
            });
        }

        /// <summary>
        /// The dark gap between flashes is twice the lit time. Three flashes of 50 ms take 50 + 100
        /// + 50 + 100 + 50 = 350 ms, since no gap follows the last flash. The final switch-off
        /// leaves the targets dark by default; passing false restores the background glow.
        /// </summary>
        protected void Blink(int blinkCount, int backlightDuration, BacklightRgbColor color, bool ignoreBackgroundGlow = true)
        {
            int backlightPauseDuration = backlightDuration * 2;

            foreach (var targetViewModel in _targets)
            {
                SwitchOffTarget(targetViewModel.Target, true);
            }

            for (int i = 1; i <= blinkCount; i++)
            {
                foreach (var targetViewModel in _targets)
                {
                    targetViewModel.Target.State.BacklightColor.FromRGB(color);
                }

                Thread.Sleep(backlightDuration);

                foreach (var targetViewModel in _targets)
                {
                    SwitchOffTarget(targetViewModel.Target, true);
                }

                if (i != blinkCount)
                {
                    Thread.Sleep(backlightPauseDuration);
                }
            }


            foreach (var targetViewModel in _targets)
            {
                SwitchOffTarget(targetViewModel.Target, ignoreBackgroundGlow);
            }
        }

        /// <summary>
        /// Checks the player and target counts against the description's inclusive ranges, and for
        /// even targets if that is required. It logs the first failed check and returns false. A
        /// null description makes this throw.
        /// </summary>
        protected bool CanCreateGameFlow()
        {
            int playersCount = _players.Values.Count();
            int targetsCount = _targets.Count;
            bool targetsIsEven = _targets.Count.IsEven();

            if (playersCount < GameScenarioDescription.PlayersCountMin || playersCount > GameScenarioDescription.PlayersCountMax)
            {
                DebugLog.Write($@"Players number ({playersCount}) must be in range {GameScenarioDescription.PlayersCountMin}-{GameScenarioDescription.PlayersCountMax}");
                return false;
            }

            if (targetsCount < GameScenarioDescription.TargetsCountMin || targetsCount > GameScenarioDescription.TargetsCountMax)
            {
                DebugLog.Write($@"Targets number ({targetsCount}) must be in range {GameScenarioDescription.TargetsCountMin}-{GameScenarioDescription.TargetsCountMax}");
                return false;
            }

            if (GameScenarioDescription.TargetsNumberMustBeEven && !targetsIsEven)
            {
                DebugLog.Write("The number of targets must be even");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if the worker token was cancelled during the pause, which tells the caller
        /// to stop. It is usable only after Start has created that token.
        /// </summary>
        protected bool CancellablePause(int timeout)
        {
            ThreadExtensions.Sleep(timeout, _targetsWorkerCancellationToken.Token);

            return _targetsWorkerCancellationToken.IsCancellationRequested;
        }
    }
}
