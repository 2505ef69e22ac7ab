/*
 * Holds one board circle's state as dependency properties: the index PatternBoard reads to build
 * the pattern, and InputStatus, which PatternBoard switches between Normal, Touch and Error and
 * which starts as Normal.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsPatternLogon.UserControls 
{
    /// <summary>
    /// PatternBoardCircle.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatternBoardCircle
    {
        public static readonly DependencyProperty InputStatusProperty = DependencyProperty.RegisterAttached("InputStatus", typeof(PatternInputStatus), typeof(PatternBoardCircle), new PropertyMetadata(PatternInputStatus.Normal));
        public static readonly DependencyProperty CircleIndexProperty = DependencyProperty.RegisterAttached("CircleIndex", typeof(int), typeof(PatternBoardCircle), null);

        public PatternInputStatus InputStatus
        {
            get { return (PatternInputStatus)GetValue(InputStatusProperty); }
            set { SetValue(InputStatusProperty, value); }
        }

        public int CircleIndex
        {
            get { return (int)GetValue(CircleIndexProperty); }
            set { SetValue(CircleIndexProperty, value); }
        }

        public PatternBoardCircle()
        {
            // InitializeComponent loads the XAML first, so Content exists when it is given this
            // control as DataContext, letting its bindings resolve against InputStatus and
            // CircleIndex.
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;
        }
    }
}
