/*
 * Turns mouse drags over a 3x3 board of PatternBoardCircle cells into an ordered list of circle
 * indices and draws the lines joining them. A press on a cell starts input through CreateLine,
 * which builds one Path holding a GeometryGroup of line segments. Each further circle centre
 * crossed adds a segment, while MoveLine keeps stretching the last segment to the pointer, clipped
 * to the board edge when the pointer is outside. Select records indices in Pattern and adds a
 * skipped middle circle when two circles on a line are joined. Releasing the button raises
 * InputCompleted; the owner then calls NotifyResult, which either shows the pattern in error
 * colours for two seconds before Reset or clears the board at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Quavilor.Diagnosis;
using WindowsPatternLogon.Views;
using Windows.Foundation.Diagnostics;

namespace WindowsPatternLogon.UserControls 
{
    /// <summary>
    /// PatternBoard.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatternBoard
    {
        /// <summary>
        /// When true, CreateLine and MoveLine do nothing. NotifyResult sets it, but both of its
        /// result paths (ShowError, and Register through Reset) set it back to false before
        /// returning; Select and Reset also clear it.
        /// </summary>
        public static readonly DependencyProperty IsDrawnProperty = DependencyProperty.RegisterAttached("IsDrawn", typeof(bool), typeof(PatternBoard), new PropertyMetadata(false));

        public bool IsDrawn
        {
            get { return (bool)GetValue(IsDrawnProperty); }
            set { SetValue(IsDrawnProperty, value); }
        }

        /// <summary>
        /// Raised on left-button release while input is in progress, with the Pattern list passed
        /// as the sender and null event args, so handlers read the entered indices from sender.
        /// </summary>
        public event RoutedEventHandler InputCompleted;

        /// <summary>
        /// Circle indices in selection order, 1 to 9 as laid out by GetCircleCenterPoint; after the
        /// first circle, CreateLine skips any index already present. Only Reset empties it; the
        /// setter swaps in the caller's list.
        /// </summary>
        private List<int> _pattern = new List<int>();
        public List<int> Pattern
        {
            get { return _pattern; }
            set { _pattern = value; }
        }

        /// <summary>
        /// Runs only while an error is on show; IsTimerEnabled checks it so that the next press or
        /// selection can cut the error display short. ShowError replaces the instance each time.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// True from the first CreateLine until NotifyResult; it gates MoveLine and both
        /// InputCompleted raises. Reset does not clear it.
        /// </summary>
        private bool IsProgress { get; set; }
        /// <summary>
        /// True while no Path exists for the current input, so the next CreateLine builds one;
        /// Clear sets it back.
        /// </summary>
        private bool IsStartLine = true;
        /// <summary>
        /// Each row is a pair of circles on one straight line with exactly one circle between them,
        /// followed by that middle index; with 1 to 3 as the top row, {1, 9, 5} is a diagonal.
        /// Select uses it so that jumping over an unselected circle records it too.
        /// </summary>
        private int[,] InvalidCombination = new int[8, 3] { { 1, 3, 2 }, { 1, 7, 4 }, { 1, 9, 5 }, { 2, 8, 5 }, { 3, 7, 5 }, { 3, 9, 6 }, { 4, 6, 5 }, { 7, 9, 8 } };

        /// <summary>
        /// The window-level handlers let the line follow the pointer and let a release count even
        /// after the pointer has left the board; Application.Current.MainWindow must already exist
        /// when this control is built.
        /// </summary>
        public PatternBoard()
        {
            InitializeComponent();

            Application.Current.MainWindow.PreviewMouseLeftButtonUp += MainWindow_PreviewMouseLeftButtonUp;
            Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;
        }

        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // 윈도우에서 마우스 움직임이 발생하였을 때, pointer 좌표가 pattern board 영역을 넘어가면 모서리 부분에서 먼저 직선을 그림.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Positions are taken relative to PatternBoardGrid, so MoveLine sees negative or
                // too-large coordinates when the pointer is outside and clips the line to the
                // edge.
                MoveLine(PatternBoardGrid, e.GetPosition(PatternBoardGrid));
            }
        }

        private void MainWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 윈도우에서 마우스 왼쪽 버튼이 떼어지면, InputCompleted 이벤트를 발생시킴.
            if (IsProgress && InputCompleted != null)
            {
                // Both this handler and PatternBoardGrid_MouseLeftButtonUp can fire for one
                // release inside the board; each checks IsProgress, so if a handler calls
                // NotifyResult synchronously the later one sees false and does not raise again.
                InputCompleted(Pattern, null);
            }
        }

        private void CircleGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "CircleGrid_PreviewMouseLeftButtonDown");

            // 원을 눌렀을 때, 원 가운데좌표에서 시작하는 직선이 생성됨.
            var grid = sender as Grid;
            // sender is a circle cell whose Children[0] is expected to be its PatternBoardCircle;
            // CreateLine also needs the cell's Parent to be the board grid.
            if (grid != null && grid.Children.Count > 0)
            {
                CreateLine(grid);
            }
        }

        private void CircleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // 원 가장자리에 마우스가 Enter할 때, 직선이 마우스pointer를 향해 그려짐.
            var grid = (sender as Grid).Parent as Grid;

            // MoveLine needs the grid that holds the Path, which is the parent board grid, and
            // coordinates relative to it.
            if (grid != null && e.LeftButton == MouseButtonState.Pressed)
            {
                MoveLine(grid, e.GetPosition(grid));
            }
        }

        private void PatternBoardGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // PatternBoard 영역 안에 포인터가 존재할 때, 직선이 마지막 원 가운데에서 포인터를 향해 그려짐.
            var grid = sender as Grid;

            if (grid != null && e.LeftButton == MouseButtonState.Pressed)
            {
                MoveLine(grid, e.GetPosition(grid));
            }
        }

        private void CenterCircle_Enter(object sender, MouseEventArgs e)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "CenterCircle_Enter");

            // 원 가운데를 지나가는 경우, 두 원을 잇는 새로운 직선이 생성됨.
            var grid = (sender as Image).Parent as Grid;

            // The Image's parent is the circle cell, the same kind of grid CreateLine gets on a
            // press; this is how dragging through a centre adds a circle.
            if (grid != null && e.LeftButton == MouseButtonState.Pressed)
            {
                CreateLine(grid);
            }
        }

        private void PatternBoardGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 마우스 포인터가 pattern board 안에서 왼쪽 버튼이 떼어지면, InputCompleted 이벤트를 발생시킴.
            if (IsProgress && InputCompleted != null)
            {
                InputCompleted(Pattern, null);
            }
        }

        /// <summary>
        /// Starts or extends the line at the centre of the given circle cell. The first call of an
        /// input clears the board and inserts a fresh Path holding one zero-length segment at the
        /// centre; later calls pin the trailing segment's end to this centre and start a new
        /// zero-length segment there, which MoveLine then stretches.
        /// </summary>
        public void CreateLine(Grid grid)
        {
            if (IsDrawn == false)
            {
                // 실패정책에 의해 timer가 시작된 상태라면 timer 정지 후 암호 입력 초기화
                if (IsTimerEnabled())
                {
                    // A press during the two-second error display ends it at once instead of
                    // waiting for the Tick handler.
                    _timer.Stop();
                    Reset(grid.Parent as Grid);
                }

                // From here on MoveLine follows the pointer and a release raises InputCompleted.
                IsProgress = true;

                var patternBoardCircle = grid.Children[0] as PatternBoardCircle;
                var boardGrid = grid.Parent as Grid;

                // A cell without a PatternBoardCircle at Children[0], or not inside a Grid, is
                // ignored apart from the flags set above.
                if (patternBoardCircle != null && boardGrid != null)
                {
                    var point = GetCircleCenterPoint(patternBoardCircle.CircleIndex, boardGrid);

                    // 보드 터치가 처음 시작된 경우에는 생성된 직선이 없기 때문에 Path 생성
                    if (IsStartLine)
                    {
                        // Removes Paths left from an earlier input, including ShowError's overlay,
                        // and sets circles back to Normal; IsStartLine is set false only
                        // afterwards because Clear sets it true.
                        Clear(boardGrid);

                        Path path = new Path();

                        // With the pattern hidden the line is transparent, so geometry and Pattern
                        // are still kept but nothing shows.
                        if (MainView.IsPatternHidden)
                        {
                            path.Stroke = new SolidColorBrush(Colors.Transparent);
                        }
                        else
                        {
                            path.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                            path.StrokeThickness = 3;
                            path.Opacity = 0.5;
                        }

                        GeometryGroup lineGroup = new GeometryGroup();
                        LineGeometry lineGeometry = new LineGeometry();

                        lineGeometry.StartPoint = point;
                        lineGeometry.EndPoint = point;

                        lineGroup.Children.Add(lineGeometry);
                        path.Data = lineGroup;
                        // Spanning every row and column makes the Path's coordinate space the
                        // whole board, the same space GetCircleCenterPoint and MoveLine use.
                        path.SetValue(Grid.RowSpanProperty, boardGrid.RowDefinitions.Count);
                        path.SetValue(Grid.ColumnSpanProperty, boardGrid.ColumnDefinitions.Count);

                        // Index 0 puts the Path behind the circle cells; ShowError later reads
                        // grid.Children[0] as this Path.
                        boardGrid.Children.Insert(0, path);
                        IsStartLine = false;

                        Select(grid);
                    }
                    // 선택되지 않은 원을 선택하는 경우에만 직선을 생성하고 원을 선택함
                    else if (Pattern.Contains(patternBoardCircle.CircleIndex) == false)
                    {
                        LineGeometry lineGeometry = new LineGeometry();

                        lineGeometry.StartPoint = point;
                        lineGeometry.EndPoint = point;

                        Path path = null;
                        // The first Path among the children is the one inserted at index 0 when
                        // the input started.
                        foreach (var child in boardGrid.Children)
                        {
                            if (child.GetType() == typeof(Path))
                            {
                                path = child as Path;
                                break;
                            }
                        }

                        if (path != null)
                        {
                            var geometry = (path.Data as GeometryGroup).Children.LastOrDefault();
                            // The trailing segment ends at the pointer; moving its end to this
                            // centre fixes the finished segment between the two circles before the
                            // new one begins.
                            if (geometry != null)
                            {
                                (geometry as LineGeometry).EndPoint = GetCircleCenterPoint(patternBoardCircle.CircleIndex, boardGrid);
                            }
                            (path.Data as GeometryGroup).Children.Add(lineGeometry);
                        }

                        Select(grid);
                    }
                }
            }
        }

        /// <summary>
        /// Stretches the trailing segment from its start circle to pointerPoint, given in the
        /// grid's coordinates. Inside the grid the end is the pointer itself; outside, the end
        /// becomes the point where the line through the start and the pointer leaves the grid, so
        /// the drawing never reaches past the board.
        /// </summary>
        public void MoveLine(Grid grid, Point pointerPoint)
        {
            if (IsDrawn == false && IsProgress == true)
            {
                Path path = null;
                foreach (var child in grid.Children)
                {
                    if (child.GetType() == typeof(Path))
                    {
                        path = child as Path;
                        break;
                    }
                }

                if (path != null)
                {
                    var geometry = (path.Data as GeometryGroup).Children.LastOrDefault();
                    if (geometry != null)
                    {
                        LineGeometry lineGeometry = geometry as LineGeometry;
                        if (pointerPoint.X < 0 || pointerPoint.Y < 0 || pointerPoint.X > grid.ActualWidth || pointerPoint.Y > grid.ActualHeight)
                        {
                            // 포인터가 보드 영역 밖에 있을 경우, 직선을 보드 모서리까지 늘려줌.
                            Point edgePoint;

                            // Slopes from the start point to the corners (0,0), (width,0),
                            // (0,height) and (width,height), in that order; Y grows downwards.
                            // Comparing the line's slope with these decides which edge the line
                            // crosses.
                            double cornerSlopeToBottomLeft = lineGeometry.StartPoint.Y / lineGeometry.StartPoint.X;
                            double cornerSlopeToTopLeft = lineGeometry.StartPoint.Y / (lineGeometry.StartPoint.X - grid.ActualWidth);
                            double cornerSlopeToBottomRight = (lineGeometry.StartPoint.Y - grid.ActualHeight) / (lineGeometry.StartPoint.X);
                            double cornerSlopeToTopRight = (lineGeometry.StartPoint.Y - grid.ActualHeight) / (lineGeometry.StartPoint.X - grid.ActualWidth);

                            // The line through start and pointer as y = slope * x + intercept.
                            // Example on a 300 by 300 grid: start (50,50) and pointer (-30,10)
                            // give slope 40 / 80 = 0.5 and intercept 25; the pointer.X < 0 branch
                            // finds 0.5 neither above 50 / 50 = 1 nor below -250 / 50 = -5, so the
                            // end is (0, 25).
                            double slopeOfLine = (lineGeometry.StartPoint.Y - pointerPoint.Y) / (lineGeometry.StartPoint.X - pointerPoint.X);
                            double intercept = lineGeometry.StartPoint.Y - (slopeOfLine * lineGeometry.StartPoint.X);

                            // Branches are tested in the order left, top, right, then bottom, so a
                            // pointer beyond a corner takes the first that matches. Each edge
                            // point comes from the line equation: top edge x = -intercept / slope,
                            // bottom edge x = (height - intercept) / slope, left edge y =
                            // intercept, right edge y = slope * width + intercept.
                            if (pointerPoint.X < 0)
                            {
                                if (slopeOfLine > cornerSlopeToBottomLeft)
                                {
                                    edgePoint = new Point((-intercept / slopeOfLine), 0);
                                }
                                else if (slopeOfLine < cornerSlopeToBottomRight)
                                {
                                    edgePoint = new Point((grid.ActualHeight - intercept) / slopeOfLine, grid.ActualHeight);
                                }
                                else
                                {
                                    edgePoint = new Point(0, intercept);
                                }
                            }
                            else if (pointerPoint.Y < 0)
                            {
                                if (slopeOfLine < cornerSlopeToBottomLeft && slopeOfLine > 0)
                                {
                                    edgePoint = new Point(0, intercept);
                                }
                                else if (slopeOfLine > cornerSlopeToTopLeft && slopeOfLine < 0)
                                {
                                    edgePoint = new Point(grid.ActualWidth, (slopeOfLine * grid.ActualWidth) + intercept);
                                }
                                else
                                {
                                    edgePoint = new Point((-intercept / slopeOfLine), 0);
                                }
                            }
                            else if (pointerPoint.X > grid.ActualWidth)
                            {
                                if (slopeOfLine < cornerSlopeToTopLeft)
                                {
                                    edgePoint = new Point((-intercept / slopeOfLine), 0);
                                }
                                else if (slopeOfLine > cornerSlopeToTopRight)
                                {
                                    edgePoint = new Point((grid.ActualHeight - intercept) / slopeOfLine, grid.ActualHeight);
                                }
                                else
                                {
                                    edgePoint = new Point(grid.ActualWidth, (slopeOfLine * grid.ActualWidth) + intercept);
                                }
                            }
                            else
                            {
                                if (slopeOfLine < cornerSlopeToBottomRight && slopeOfLine > 0)
                                {
                                    edgePoint = new Point(0, intercept);
                                }
                                else if (slopeOfLine > cornerSlopeToTopRight && slopeOfLine < 0)
                                {
                                    edgePoint = new Point(grid.ActualWidth, (slopeOfLine * grid.ActualWidth) + intercept);
                                }
                                else
                                {
                                    edgePoint = new Point((grid.ActualHeight - intercept) / slopeOfLine, grid.ActualHeight);
                                }
                            }

                            lineGeometry.EndPoint = edgePoint;
                        }
                        else
                        {
                            // 포인터가 보드 영역 안에 있을 경우, StartCenterPoint에서 포인터 끝지점까지 직선을 생성함.
                            lineGeometry.EndPoint = pointerPoint;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the last segment of the board's Path, which during input is the one trailing to
        /// the pointer; NotifyResult calls it so the finished drawing ends at the last circle.
        /// </summary>
        public void RemoveLine(Grid grid)
        {
            Path path = null;
            foreach (var child in grid.Children)
            {
                if (child.GetType() == typeof(Path))
                {
                    path = child as Path;
                    break;
                }
            }

            if (path != null)
            {
                GeometryGroup geometryGroup = path.Data as GeometryGroup;
                Geometry geometry = geometryGroup.Children.LastOrDefault();
                if (geometry != null)
                {
                    geometryGroup.Children.Remove(geometry);
                }
            }
        }

        /// <summary>
        /// Records the cell's circle in Pattern and marks it Touch unless the pattern is hidden.
        /// Before that, if the previous index and this one form a row of InvalidCombination, the
        /// middle circle is added first when not yet present. Example: Pattern [1] and selecting 3
        /// matches {1, 3, 2}, giving [1, 2, 3]. On an empty Pattern LastOrDefault returns 0, which
        /// matches no row. No segment is added for a middle circle, since the straight line already
        /// passes over it.
        /// </summary>
        public void Select(Grid grid)
        {
            // Stops a pending error timer so its Tick cannot Reset the input now being entered.
            if (IsTimerEnabled())
            {
                _timer.Stop();
                IsDrawn = false;
            }

            PatternBoardCircle patternBoardCircle = grid.Children[0] as PatternBoardCircle;

            for (int i = 0; i < 8; i++)
            {
                // Matches a pair in either direction, so 3 then 1 also adds 2.
                if ((Pattern.LastOrDefault() == InvalidCombination[i, 0] && patternBoardCircle.CircleIndex == InvalidCombination[i, 1]) ||
                  (Pattern.LastOrDefault() == InvalidCombination[i, 1] && patternBoardCircle.CircleIndex == InvalidCombination[i, 0]))
                {
                    // Searches the sibling cells for the one holding the middle circle.
                    foreach (var child in (grid.Parent as Grid).Children)
                    {
                        if (child.GetType() == typeof(Grid))
                        {
                            if ((child as Grid).Children[0] as PatternBoardCircle != null &&

                           ((child as Grid).Children[0] as PatternBoardCircle).CircleIndex == InvalidCombination[i, 2] && Pattern.Contains(InvalidCombination[i, 2]) == false)
                            {
                                Pattern.Add(InvalidCombination[i, 2]);
                                if (MainView.IsPatternHidden == false)
                                {
                                    ((child as Grid).Children[0] as PatternBoardCircle).InputStatus = PatternInputStatus.Touch;
                                }
                            }
                        }
                    }
                }
            }

            if (MainView.IsPatternHidden == false)
            {
                patternBoardCircle.InputStatus = PatternInputStatus.Touch;
            }
            Pattern.Add(patternBoardCircle.CircleIndex);
        }

        /// <summary>
        /// Ends the current input with the owner's verdict and does nothing unless input is in
        /// progress, so calls after the first are ignored. Error shows the failed pattern through
        /// ShowError; any other status goes to Register, which clears the board and Pattern at
        /// once.
        /// </summary>
        public void NotifyResult(PatternInputStatus status)
        {
            Grid grid = PatternBoardGrid;

            if (IsProgress)
            {
                RemoveLine(grid);

                IsProgress = false;
                IsDrawn = true;

                if (status == PatternInputStatus.Error)
                {
                    ShowError(grid);
                }
                else
                {
                    Register(grid);
                }
            }
        }

        /// <summary>
        /// Colours every circle in Pattern as Error and lays a second, thinner copy of each segment
        /// over the main Path, then starts a two-second timer whose Tick calls Reset. IsDrawn is
        /// left false so a new press can start input at once; CreateLine then stops this timer and
        /// resets first.
        /// </summary>
        public void ShowError(Grid grid)
        {
            foreach (var child in grid.Children)
            {
                if (child is Grid)
                {
                    var patternBoardCircle = (child as Grid).Children[0] as PatternBoardCircle;

                    if (patternBoardCircle != null && Pattern.Contains(patternBoardCircle.CircleIndex))
                    {
                        patternBoardCircle.InputStatus = PatternInputStatus.Error;
                    }
                }
            }

            // Relies on CreateLine having inserted the main Path at index 0; the copy goes at
            // index 1, just above it and before the circle cells.
            var pathChild = grid.Children[0];
            if (pathChild != null)
            {
                (pathChild as Path).Stroke = new SolidColorBrush(Color.FromArgb(255, 239, 87, 46));

                Path path = new Path() { Stroke = new SolidColorBrush(Color.FromArgb(255, 234, 71, 27)), StrokeThickness = 2, Opacity = 0.8 };
                GeometryGroup lineGroup = new GeometryGroup();

                // Endpoints are copied into new LineGeometry objects rather than sharing the
                // originals; only LineGeometry children are copied.
                foreach (var child in ((pathChild as Path).Data as GeometryGroup).Children)
                {
                    LineGeometry lineGeometry = new LineGeometry();
                    if (child.GetType() == typeof(LineGeometry))
                    {
                        lineGeometry.StartPoint = (child as LineGeometry).StartPoint;
                        lineGeometry.EndPoint = (child as LineGeometry).EndPoint;
                        lineGroup.Children.Add(lineGeometry);
                    }
                }

                path.Data = lineGroup;

                path.SetValue(Grid.RowSpanProperty, grid.RowDefinitions.Count);
                path.SetValue(Grid.ColumnSpanProperty, grid.ColumnDefinitions.Count);

                grid.Children.Insert(1, path);
            }

            IsDrawn = false;

            // A new timer each time, so that it carries only this error's Tick handler.
            _timer = new DispatcherTimer();

            _timer.Interval = System.TimeSpan.FromSeconds(2);
            _timer.Tick += delegate
            {
                _timer.Stop();
                Reset(grid);
            };
            _timer.Start();
        }

        /// <summary>
        /// Clears the drawing and the entered indices; IsProgress is left as it is.
        /// </summary>
        public void Reset(Grid grid)
        {
            Clear(grid);
            Pattern.Clear();
            IsDrawn = false;
        }

        /// <summary>
        /// Like Reset but keeps Pattern, so the indices survive while the lines and circle colours
        /// go.
        /// </summary>
        public void Continue(Grid grid)
        {
            Clear(grid);
            IsDrawn = false;
        }

        /// <summary>
        /// Sets every circle cell back to Normal and removes every Path child, the main line and
        /// any error overlay. Paths are collected first and removed after the loop because Children
        /// cannot be changed while it is being enumerated. Ends by setting IsStartLine so the next
        /// CreateLine builds a new Path.
        /// </summary>
        public void Clear(Grid grid)
        {
            List<Path> paths = new List<Path>();

            foreach (var child in grid.Children)
            {
                // 원 색상 초기화 
                if (child.GetType() == typeof(Grid))
                {
                    Grid circleGrid = child as Grid;

                    if (circleGrid != null)
                    {
                        PatternBoardCircle patternBoardCircle = circleGrid.Children[0] as PatternBoardCircle;
                        if (patternBoardCircle != null)
                        {
                            patternBoardCircle.InputStatus = PatternInputStatus.Normal;
                        }
                    }
                }
                // 직선(Path) 제거
                else
                {
                    // Any child that is not exactly a Grid lands here; only Paths are collected,
                    // other elements stay.
                    var linePath = child as Path;

                    if (linePath != null)
                    {
                        paths.Add(linePath);
                    }
                }
            }

            if (paths.Any() == true)
            {
                foreach (Path path in paths)
                {
                    grid.Children.Remove(path);
                }
            }

            IsStartLine = true;
        }

        /// <summary>
        /// A successful result ends the same way as a plain Reset.
        /// </summary>
        public void Register(Grid grid)
        {
            Reset(grid);
        }

        /// <summary>
        /// True only while a timer exists and is running, which is between ShowError starting it
        /// and its Tick or an earlier Stop.
        /// </summary>
        private bool IsTimerEnabled()
        {
            if ((_timer != null) && (_timer.IsEnabled))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the centre of circle 1 to 9, numbered row by row from the top left, in the board
        /// grid's coordinates, so it needs a finished layout. The first and last columns and the
        /// first row are treated as margins, with the first row's height used for both top and
        /// bottom; the rest is split into sixths and centres sit at 1, 3 and 5 sixths, the middles
        /// of three equal cells. Example: width 360 with 30-wide edge columns leaves 300, a sixth
        /// is 50, so index 2 has X = 50 * 3 + 30 = 180. Any other index gives (0, 0).
        /// </summary>
        public Point GetCircleCenterPoint(int index, Grid grid)
        {
            double frontRowMargine = grid.RowDefinitions.FirstOrDefault().ActualHeight;
            double backRowMargine = grid.RowDefinitions.FirstOrDefault().ActualHeight;
            double leftColumnMargine = grid.ColumnDefinitions.FirstOrDefault().ActualWidth;
            double rightColumnMargine = grid.ColumnDefinitions.LastOrDefault().ActualWidth;

            Point point = new Point();

            switch (index)
            {
                case 1:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 1) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 1) + (frontRowMargine);
                    break;
                case 2:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 3) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 1) + (frontRowMargine);
                    break;
                case 3:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 5) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 1) + (frontRowMargine);
                    break;
                case 4:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 1) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 3) + (frontRowMargine);
                    break;
                case 5:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 3) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 3) + (frontRowMargine);
                    break;
                case 6:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 5) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 3) + (frontRowMargine);
                    break;
                case 7:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 1) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 5) + (frontRowMargine);
                    break;
                case 8:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 3) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 5) + (frontRowMargine);
                    break;
                case 9:
                    point.X = (((grid.ActualWidth - (leftColumnMargine) - rightColumnMargine) / 6) * 5) + (leftColumnMargine);
                    point.Y = (((grid.ActualHeight - (frontRowMargine) - backRowMargine) / 6) * 5) + (frontRowMargine);
                    break;
            }

            return point;
        }
    }
}
