// Stands in for AC.AvalonControlsLibrary.Controls.TimePicker, the time editor of the
// AvalonControlsLibrary WPF control library.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AC.AvalonControlsLibrary.Controls
{
    /// <summary>
    /// Picks a time of day with an hour and a minute list; the time never exceeds MaxTime.
    /// </summary>
    public class TimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedTimeChanged, (d, v) => CoerceTime((TimePicker)d, (TimeSpan)v)));

        public static readonly DependencyProperty MaxTimeProperty = DependencyProperty.Register(
            "MaxTime", typeof(TimeSpan), typeof(TimePicker), new PropertyMetadata(new TimeSpan(23, 59, 59),
                (d, e) => d.CoerceValue(SelectedTimeProperty)));

        public static readonly DependencyProperty HourMaxValueProperty = DependencyProperty.Register(
            "HourMaxValue", typeof(int), typeof(TimePicker), new PropertyMetadata(23, (d, e) => ((TimePicker)d).FillLists()));

        public static readonly DependencyProperty MinuteMaxValueProperty = DependencyProperty.Register(
            "MinuteMaxValue", typeof(int), typeof(TimePicker), new PropertyMetadata(59, (d, e) => ((TimePicker)d).FillLists()));

        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedTimeChanged", RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        private readonly ComboBox iHours = new ComboBox { MinWidth = 45 };
        private readonly ComboBox iMinutes = new ComboBox { MinWidth = 45 };
        private bool iShowing;

        public TimePicker()
        {
            FillLists();
            iHours.SelectionChanged += (s, e) => TakeLists();
            iMinutes.SelectionChanged += (s, e) => TakeLists();
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { iHours, new TextBlock { Text = ":", Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center }, iMinutes }
            };
        }

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public TimeSpan MaxTime
        {
            get { return (TimeSpan)GetValue(MaxTimeProperty); }
            set { SetValue(MaxTimeProperty, value); }
        }

        public int HourMaxValue
        {
            get { return (int)GetValue(HourMaxValueProperty); }
            set { SetValue(HourMaxValueProperty, value); }
        }

        public int MinuteMaxValue
        {
            get { return (int)GetValue(MinuteMaxValueProperty); }
            set { SetValue(MinuteMaxValueProperty, value); }
        }

        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        private static object CoerceTime(TimePicker picker, TimeSpan time)
        {
            return time < TimeSpan.Zero ? TimeSpan.Zero : time > picker.MaxTime ? picker.MaxTime : time;
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            picker.ShowTime();
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent));
        }

        private void FillLists()
        {
            iShowing = true;
            iHours.ItemsSource = Enumerable.Range(0, HourMaxValue + 1).ToList();
            iMinutes.ItemsSource = Enumerable.Range(0, MinuteMaxValue + 1).ToList();
            iShowing = false;
            ShowTime();
        }

        private void ShowTime()
        {
            iShowing = true;
            iHours.SelectedItem = (int)SelectedTime.TotalHours;
            iMinutes.SelectedItem = SelectedTime.Minutes;
            iShowing = false;
        }

        private void TakeLists()
        {
            if (iShowing || iHours.SelectedItem == null || iMinutes.SelectedItem == null) return;
            SelectedTime = new TimeSpan((int)iHours.SelectedItem, (int)iMinutes.SelectedItem, 0);
            ShowTime();
        }
    }

    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);

    /// <summary>
    /// Raised for a change of TimePicker.SelectedTime.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
