using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

/// <summary>
/// Horizontal scroll animation for GameCarousel: a ScrollViewer cannot animate its offset
/// directly, so the attached property cgu is animated and scrolls the viewer as it changes.
/// </summary>
public static class ci
{
    public static readonly DependencyProperty cgu = DependencyProperty.RegisterAttached(
        "cgu", typeof(double), typeof(ci), new PropertyMetadata(0.0, OnOffsetChanged));

    private static readonly DependencyProperty TimeDurationProperty = DependencyProperty.RegisterAttached(
        "TimeDuration", typeof(TimeSpan), typeof(ci), new PropertyMetadata(TimeSpan.Zero));

    private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ScrollViewer viewer)
            viewer.ScrollToHorizontalOffset((double)e.NewValue);
    }

    public static void SetTimeDuration(ScrollViewer viewer, TimeSpan duration)
    {
        viewer.SetValue(TimeDurationProperty, duration);
    }

    /// <summary>
    /// Scrolls the viewer from one horizontal offset to another over its TimeDuration.
    /// </summary>
    public static void chb(ScrollViewer viewer, double from, double to, bool autoReverse)
    {
        var animation = new DoubleAnimation(from, to, new Duration((TimeSpan)viewer.GetValue(TimeDurationProperty)))
        {
            AutoReverse = autoReverse
        };
        viewer.BeginAnimation(cgu, animation);
    }
}
