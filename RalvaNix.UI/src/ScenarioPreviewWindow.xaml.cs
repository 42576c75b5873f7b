/*
 * Draws a game flow as a timeline chart: each target gets its own horizontal row, target activity
 * frames become team-coloured bars along time, and shots become bubbles with short gray ticks.
 * CreateScenarioPlot resets the chart, moves the four event handlers onto the given flow and draws
 * everything the flow already holds; later events add or redraw single items. While the flow is
 * started, a background task calls UpdateDynamics about every 200 ms, moving the time line and
 * stretching bars whose frames have no duration yet to the current time. One lock object guards
 * the dictionary of open-frame polygons and is also held during every chart refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RalvaNix.Core;
using ScottPlot.Plottable;

namespace RalvaNix.UI
{
    /// <summary>
    /// Логика взаимодействия для ScenarioPreviewWindow.xaml
    /// </summary>
    public partial class ScenarioPreviewWindow
    {
        /// <summary>
        /// Created by InitPlot; CreateScenarioPlot later sets its horizontal label to show the
        /// target name of the row under the mouse.
        /// </summary>
        private Crosshair _crosshair;
        /// <summary>
        /// Added at game start by CreateScenarioPlot and null before that, so
        /// UpdateVerticalTimeLine does nothing until a flow has been plotted.
        /// </summary>
        private VLine _verticalLine;
        private readonly object _unfinishedTargetFramePolygonsLockObject = new object();
        /// <summary>
        /// Polygons of frames whose ActivityDurationMilliseconds is still null, keyed by frame and
        /// touched only under the lock above; an entry leaves once its frame gets a duration.
        /// </summary>
        private Dictionary<IGameFrame, Polygon> _unfinishedTargetFramePolygons = new Dictionary<IGameFrame, Polygon>();
        private IGameFlow _gameFlow;
        private BubblePlot _shotsPlot;
        /// <summary>
        /// Checked on every pass of the background update loop; the loop ends on the first pass
        /// after it turns false.
        /// </summary>
        private bool _gameStarted;


        /// <summary>
        /// With isDebug the chart is filled at once with a random generated game and the generate
        /// button is shown.
        /// </summary>
        public ScenarioPreviewWindow(bool isDebug = true)
        {
            InitializeComponent();
            // Applied before the window is shown, so saved bounds take effect on first display.
            UpdatePosition();

            Loaded += (s, e) =>
            {
                WindowState = SettingsModel.Instance.GameFlowWindowState;
            };

            Closed += (s, e) =>
            {
                // Clearing the flag ends the live-update loop started in GameFlow_StateChanged, and
                // the flow no longer draws onto the closed window.
                _gameStarted = false;
                if (_gameFlow != null)
                {
                    _gameFlow.NewShotReceived -= GameFlow_NewShotReceived;
                    _gameFlow.NewTargetFrameReceived -= GameFlow_NewTargetFrameReceived;
                    _gameFlow.TargetFrameChanged -= GameFlow_TargetFrameChanged;
                    _gameFlow.StateChanged -= GameFlow_StateChanged;
                }
            };
            
            Closing += (s, e) =>
            {
                // Saved while the window is closing, before the Closed handler runs.
                SavePosition();
            };

            if (isDebug)
            {
                RunTest();
            }

            // Hidden, unlike Collapsed, keeps the button's layout space.
            btGenerateNew.Visibility = isDebug ? Visibility.Visible : Visibility.Hidden;
        }

        private void UpdatePosition()
        {
            var settings = SettingsModel.Instance;
            
            // Each bound is applied only if it was saved before; missing values keep the sizes and
            // position from the XAML.
            if (settings.GameFlowWindowHeight != null)
            {
                Height = settings.GameFlowWindowHeight.Value;
            }

            if (settings.GameFlowWindowWidth != null)
            {
                Width = settings.GameFlowWindowWidth.Value;
            }

            if (settings.GameFlowWindowTop != null)
            {
                Top = settings.GameFlowWindowTop.Value;
            }

            if (settings.GameFlowWindowLeft != null)
            {
                Left = settings.GameFlowWindowLeft.Value;
            }

            // Called after all four values are set, so it works on the final bounds.
            this.EnsureVisible();
        }

        private void SavePosition()
        {
            var settings = SettingsModel.Instance;

            // When maximized or minimized, RestoreBounds gives the normal-state rectangle, so a
            // later restore does not open at maximized size.
            var rect = WindowState != WindowState.Normal
            ? RestoreBounds
            : new Rect(Left, Top, Width, Height);

            settings.GameFlowWindowHeight = rect.Height;
            settings.GameFlowWindowWidth = rect.Width;
            settings.GameFlowWindowTop = rect.Top;
            settings.GameFlowWindowLeft = rect.Left;
            // Stored separately and reapplied in the Loaded handler.
            settings.GameFlowWindowState = WindowState;
            
            SettingsManager.SaveSettings();
        }

        private void InitPlot()
        {
            // Clears every earlier plottable, including the old time line and bubble plot;
            // CreateScenarioPlot adds new ones after this.
            MainPlot.Reset();
            var plot = MainPlot.Plot;
            plot.Clear();
            plot.Style(ScottPlot.Style.Gray2);

            plot.Title("Game flow");
            plot.YLabel("Targets");
            
            this.MainPlot.Configuration.DoubleClickBenchmark = false;
            this.MainPlot.Configuration.Quality = ScottPlot.Control.QualityMode.High;

            plot.YAxis.SetCulture(CultureInfo.GetCultureInfo("ru-RU"));
            plot.XAxis.SetCulture(CultureInfo.GetCultureInfo("ru-RU"));
            // Every X value in this class is an OLE Automation date from ToOADate, so the axis
            // shows them as date-times.
            plot.XAxis.DateTimeFormat(true);

            // A spacing of 1 keeps Y ticks on whole rows, one row per target.
            plot.YAxis.MinimumTickSpacing(1);


            _crosshair = plot.AddCrosshair(0, 0);
            _crosshair.Color = System.Drawing.Color.Gray;
            // Turns the OA date under the cursor back into a clock time with milliseconds.
            _crosshair.VerticalLine.PositionFormatter = (double pos) => DateTime.FromOADate(pos).ToString("HH:mm:ss.fff");
            _crosshair.IsVisible = false;

            RefreshMainPlot();
        }

        /// <summary>
        /// Обновление вертикальной линии (время игры)
        /// </summary>
        public void UpdateVerticalTimeLine(DateTime datetime)
        {
            if (_verticalLine == null)
            {
                return;
            }
            // Only moves the line; the next chart refresh shows it.
            _verticalLine.X = datetime.ToOADate();
        }

        /// <summary>
        /// Builds a fake game of 2 mock targets, 4 players, 60 s length and 100 shots at random
        /// moments, starting now; if Create fails the chart is left empty.
        /// </summary>
        private void RunTest()
        {
            List<IRadioFrequencyTarget> targetDevicesStub = new List<IRadioFrequencyTarget>();
            for (int i = 0; i < 2; i++)
            {
                targetDevicesStub.Add(new MockRadioFrequencyTarget(1, i + 1));
            }

            var players = new List<IPlayer>();
            for (int i = 0; i < 4; i++)
            {
                // Player i gets the team whose enum value is i, so teams 0 to 3.
                players.Add(new Player((TeamEnum) (i), i + 1));
            }

            var cts = new CancellationTokenSource();

            var gameFlow = new ArcadeGameFlow(players, targetDevicesStub,
                TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(3), TimeSpan.FromMilliseconds(1000), cts,
                false);
            var createResult = gameFlow.Create();
            if (!createResult.Ok)
            {
                MainPlot.Plot.Clear();
                RefreshMainPlot();
                return;
            }

            // Each shot picks one of these distinct teams at random.
            var teams = players.Select(p => p.Team).Distinct();
            for (int i = 0; i < 100; i++)
            {
                var team = teams.GetRandomItemFromList();
                var target = targetDevicesStub.GetRandomItemFromList();
                // Random offset in milliseconds inside the game, 0 to 60000 for a 60 s game.
                var millisecondsCountFromStart = RandomProvider.GetInt(0,gameFlow.GameDuration.TotalMilliseconds.ToInt());
            
                gameFlow.AddShot(new GameFrame(team, target, millisecondsCountFromStart));
            }

            // Must come before CreateScenarioPlot, which reads GameStartTime.Value.
            gameFlow.SetStartTime(DateTime.Now);
            
            CreateScenarioPlot(gameFlow);
        }

        private double GetPolygonHeight()
        {
            if (_gameFlow == null)
            {
                return 0;
            }

            // Bar height grows with the target count and is capped at 0.8 from 12 targets: 6
            // targets give 0.4, 12 or more give 0.8, none gives 0.
            var polygonHeightVal = _gameFlow.Targets.Count / 15d;

            if (polygonHeightVal > 0.8)
            {
                polygonHeightVal = 0.8;
            }
            return polygonHeightVal;

        }

        /// <summary>
        /// Rebuilds the whole chart for a flow: handlers move from the previous flow to this one,
        /// then the time line, existing frames, row guides, axis limits and shots are drawn and the
        /// chart is refreshed on the UI thread. A null flow leaves an empty initialized chart;
        /// otherwise GameStartTime must be set.
        /// </summary>
        public void CreateScenarioPlot(IGameFlow gameFlow)
        {
            InitPlot();

            if (gameFlow == null)
            {
                return;
            }

            // Detaching the previous flow keeps its events from drawing onto the new chart.
            if (_gameFlow != null)
            {
                _gameFlow.NewShotReceived -= GameFlow_NewShotReceived;
                _gameFlow.NewTargetFrameReceived -= GameFlow_NewTargetFrameReceived;
                _gameFlow.TargetFrameChanged -= GameFlow_TargetFrameChanged;
                _gameFlow.StateChanged -= GameFlow_StateChanged;
            }

            _gameFlow = gameFlow;


            _gameFlow.NewShotReceived += GameFlow_NewShotReceived;
            _gameFlow.NewTargetFrameReceived += GameFlow_NewTargetFrameReceived;
            _gameFlow.TargetFrameChanged += GameFlow_TargetFrameChanged;
            _gameFlow.StateChanged += GameFlow_StateChanged;
            // A flow that is already running raises no new start event, so the live loop is
            // started here by hand.
            if (_gameFlow.State == GameFlowStateEnum.Started)
            {
                GameFlow_StateChanged(_gameFlow.State);
            }
            

            var plot = MainPlot.Plot;

            var gameStartTime = gameFlow.GameStartTime.Value;
            _verticalLine = MainPlot.Plot.AddVerticalLine(gameStartTime.ToOADate(), System.Drawing.Color.Lime, 1, ScottPlot.LineStyle.Dot);
            // For a stopped flow the time line sits at the stop time instead of game start.
            if (_gameFlow.GameStopTime != null) UpdateVerticalTimeLine(_gameFlow.GameStopTime.Value);

            var targetFrames = gameFlow.GetAllTargetsFrames();
            if (targetFrames == null)
            {
                targetFrames = new List<IGameFrame>();
            }
            var deviceIdTargetFrames = targetFrames.GroupBy(f => f.Target.TargetDeviceId.Id);

            var targets = gameFlow.Targets;

            // Crosshair label and Y tick labels both map a row value back to a target name through
            // the same captured targets list.
            _crosshair.HorizontalLine.PositionFormatter = (double pos) => GetTargetNameByIndex(pos, targets);

            plot.YAxis.TickLabelFormat((double f) => GetTargetNameByIndex(f, targets));
            
            foreach (var frameByDeviceIdGroup in deviceIdTargetFrames)
            {
                foreach (var frame in frameByDeviceIdGroup.ToList()) 
                {
                    AddTargetFrameToPlot(frame);
                }
            }

            foreach (var target in targets)
            {
                // Rows are 1-based: the first target in the list sits at y = 1, the same numbering
                // GetTargetNumber returns.
                var index = targets.IndexOf(target) + 1;
                plot.AddLine(gameStartTime.ToOADate(), index, (gameStartTime + gameFlow.GameDuration).ToOADate(), index, System.Drawing.Color.Gray);
            }

            // Leaves a free half-row band above and below: 2 targets give a Y range of 0 to 3 with
            // rows at 1 and 2.
            plot.SetAxisLimitsY(0, targets.Count + 1);

            // Must exist before the stored shots are drawn, since AddShotToPlot adds into it.
            _shotsPlot = plot.AddBubblePlot();

            var shotFrames = _gameFlow.GetAllShotsFrames();
            if (shotFrames != null)
            {
                foreach (var shotFrame in shotFrames)
                {
                    AddShotToPlot(shotFrame);
                }
            }
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                MainPlot.Refresh(lowQuality: false);
            }, DispatcherPriority.Normal, false);
        }

        private void GameFlow_StateChanged(GameFlowStateEnum state)
        {
            // Clearing the flag ends the loop; one last update then shows the moment of stopping.
            if (state == GameFlowStateEnum.Stopped)
            {
                _gameStarted = false;
                UpdateDynamics();
                return;
            }
            // Set before the loop starts, so a Stopped that follows at once still ends it, and a
            // loop already running is not joined by another.
            if (_gameStarted)
            {
                return;
            }
            _gameStarted = true;
            Task.Run(() =>
            {
                // The loop has no delay of its own; each UpdateDynamics call sleeps 200 ms.
                while (_gameStarted)
                {
                    UpdateDynamics();
                }
            });
        }

        private void UpdateDynamics()
        {
            // One timestamp for both the line and the open bars, so they end at the same X.
            var datetime = DateTime.Now;

            UpdateVerticalTimeLine(datetime);
            UpdateUnfinishedFrames(datetime);

            // Drawing is marshalled to the UI thread because this runs on the background task.
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                RefreshMainPlot();
            }, DispatcherPriority.Normal, false);
            Thread.Sleep(200);
        }

        private void GameFlow_TargetFrameChanged(IGameFrame targetFrame)
        {
            lock (_unfinishedTargetFramePolygonsLockObject)
            {
                // Only frames that still have an open polygon are redrawn; others are ignored.
                if (_unfinishedTargetFramePolygons.ContainsKey(targetFrame))
                {
                    var polygonToRemove = _unfinishedTargetFramePolygons[targetFrame];
                    
                    // While the duration is still null the entry stays, and AddTargetFrameToPlot
                    // below replaces its polygon.
                    if (targetFrame.ActivityDurationMilliseconds != null)
                    {
                        _unfinishedTargetFramePolygons.Remove(targetFrame);
                    }

                    // The old polygon is swapped for a new one, which gets its final length once
                    // the duration is known.
                    MainPlot.Plot.Remove(polygonToRemove);
                    AddTargetFrameToPlot(targetFrame);
                }
            }
        }

        private void GameFlow_NewTargetFrameReceived(IGameFrame targetFrame)
        {
            AddTargetFrameToPlot(targetFrame);
        }

        private void GameFlow_NewShotReceived(IGameFrame shotFrame)
        {
            AddShotToPlot(shotFrame);
        }

        /// <summary>
        /// Draws one frame as a rectangle in its target's row, from start to start plus duration,
        /// centred on the row. With 6 targets the height is 0.4, so target 3 spans y 2.8 to 3.2. A
        /// frame without duration gets a 100 ms stub and is registered as open so
        /// UpdateUnfinishedFrames can stretch it.
        /// </summary>
        private void AddTargetFrameToPlot(IGameFrame frame)
        {
                var targetNumber = GetTargetNumber(_gameFlow.Targets, frame.Target);
                if (targetNumber == -1)
                {
                    return;
                }
                
                var polygonHeight = GetPolygonHeight();

                var startDateTime = _gameFlow.GameStartTime.Value.AddMilliseconds(frame.MillisecondsCountFromStart);
                var endDateTime = frame.ActivityDurationMilliseconds == null ? startDateTime.AddMilliseconds(100) : startDateTime.AddMilliseconds(frame.ActivityDurationMilliseconds.Value);
                // Corner order is start-bottom, start-top, end-top, end-bottom;
                // UpdateUnfinishedFrames moves indexes 2 and 3 as the end corners.
                var xs = new[] { startDateTime.ToOADate(), startDateTime.ToOADate(), endDateTime.ToOADate(), endDateTime.ToOADate() };
                var ys = new[] { targetNumber - polygonHeight / 2, targetNumber + polygonHeight / 2, targetNumber + polygonHeight / 2, targetNumber - polygonHeight / 2 };
                var color = TeamColorConverter.ConvertToBrush(frame.Team).Color.ToDrawingColor();
                var polygon = MainPlot.Plot.AddPolygon(xs, ys, color, lineWidth: 0);
                lock (_unfinishedTargetFramePolygonsLockObject)
                {
                    if (frame.ActivityDurationMilliseconds == null)
                    {
                        _unfinishedTargetFramePolygons[frame] = polygon;
                    }
                }
        }

        private int GetTargetNumber(List<IRadioFrequencyTarget> targets, IRadioFrequencyTarget target)
        {
            // Looked up by TargetDeviceId, giving a 1-based row or -1 when the target is not in
            // the flow's list; callers then draw nothing.
            var targetForFrame = targets.FirstOrDefault(t => t.TargetDeviceId == target.TargetDeviceId);
            if (targetForFrame == null)
            {
                return -1;
            }

            return targets.IndexOf(targetForFrame) + 1;
        }

        
        private void UpdateUnfinishedFrames(DateTime datetime)
        {
            lock (_unfinishedTargetFramePolygonsLockObject)
            {
                // Edits the polygon coordinates in place; the change shows on the next refresh.
                foreach (var polygon in _unfinishedTargetFramePolygons)
                {
                    // A frame that has gained a duration but is still in the dictionary keeps its
                    // last end here.
                    if (polygon.Key.ActivityDurationMilliseconds == null)
                    {
                        polygon.Value.Xs[2] = datetime.ToOADate();
                        polygon.Value.Xs[3] = datetime.ToOADate();
                    }
                }
            }
        }

        /// <summary>
        /// A shot is a gray tick two fifths of the bar height through its row plus a bubble of
        /// radius 5 at row centre; with 6 targets a shot on target 3 ticks from y 2.84 to 3.16.
        /// </summary>
        private void AddShotToPlot(IGameFrame shotFrame)
        {
            if (_gameFlow == null)
            {
                return;
            }

            var targetNumber = GetTargetNumber(_gameFlow.Targets, shotFrame.Target);
            if (targetNumber == -1)
            {
                return;
            }

            var polygonHeight = GetPolygonHeight();

            var startDateTime = _gameFlow.GameStartTime.Value.AddMilliseconds(shotFrame.MillisecondsCountFromStart);
            var x = startDateTime.ToOADate();
            var color = TeamColorConverter.ConvertToBrush(shotFrame.Team).Color.ToDrawingColor();

            // Plot changes go through the UI thread, since shots may arrive through the flow's
            // event.
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                MainPlot.Plot.AddLine(x, targetNumber - polygonHeight / 5, x, targetNumber + polygonHeight / 5, System.Drawing.Color.Gray, 0.5f);
                _shotsPlot.Add(x, targetNumber, 5, color, 1, System.Drawing.Color.White);
            }, DispatcherPriority.Normal, false);
        }

        private static string GetTargetNameByIndex(double value, List<IRadioFrequencyTarget> targets)
        {
            // Rounds to the nearest row: 2.4 gives row 2 and so targets[1]; rows outside the list,
            // such as the axis ends 0 and count+1, return null.
            var index = Math.Round(value, 0).ToInt() - 1;
            if (index < 0 || index >= targets.Count)
            {
                return null;
            }
            var target = targets[index];
            var deviceId = target.TargetDeviceId;
            // Label is channel and target number joined by a dot, so a mock target 1, 2 reads 1.2.
            return $"{deviceId.ChannelNumber}.{deviceId.TargetNumber}";
        }

        /// <summary>
        /// Draws two fixed sample polygons under a preview title on the current chart.
        /// </summary>
        private void Test()
        {
            MainPlot.Plot.Title("Scenario preview");
            this.MainPlot.Configuration.DoubleClickBenchmark = false;
            this.MainPlot.Configuration.Quality = ScottPlot.Control.QualityMode.High;
            var plot = MainPlot.Plot;

            // add polygons
            double[] xs1 = { 2, 8, 6, 4 };
            double[] ys1 = { 3, 4, .5, 1 };
            plot.AddPolygon(xs1, ys1);

            double[] xs2 = { 3, 2.5, 5 };
            double[] ys2 = { 4.5, 1.5, 2.5 };
            plot.AddPolygon(xs2, ys2, lineColor: plot.GetNextColor(.5), lineWidth: 2);
            RefreshMainPlot();
        }

        private void MainPlot_MouseMove(object sender, MouseEventArgs e)
        {
            if (_crosshair == null || _gameFlow == null)
            {
                return;
            }

            // Mouse position in plot units: X as an OA date, Y in rows.
            var (coordinateX, coordinateY) = MainPlot.GetMouseCoordinates();

            _crosshair.X = coordinateX;
            _crosshair.Y = coordinateY;
            
            RefreshMainPlot();
        }

        /// <summary>
        /// Holding the lock keeps the chart from drawing while open polygons are being edited; any
        /// exception from the refresh is swallowed and that frame is skipped.
        /// </summary>
        private void RefreshMainPlot()
        {
            lock (_unfinishedTargetFramePolygonsLockObject)
            {
                try
                {
                    MainPlot.Refresh(false);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void MainPlot_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_crosshair == null || _gameFlow == null)
            {
                return;
            }
            // Only marks it visible; the next mouse move refreshes the chart to show it.
            _crosshair.IsVisible = true;
        }

        private void MainPlot_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_crosshair == null || _gameFlow == null)
            {
                return;
            }
            _crosshair.IsVisible = false;
            // Refreshed at once so the crosshair disappears without waiting for another event.
            RefreshMainPlot();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the chart with a new random game.
            RunTest();
        }
    }
}
