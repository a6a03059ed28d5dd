using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

/// <summary>
/// Horizontal scroll animation for GameCarousel: a ScrollViewer cannot animate its offset
/// directly, so the attached property HorizontalOffset is animated and scrolls the viewer as it
/// changes.
/// </summary>
public static class ScrollAnimation
{
    public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached(
        "HorizontalOffset", typeof(double), typeof(ScrollAnimation), new PropertyMetadata(0.0, OnOffsetChanged));

    private static readonly DependencyProperty TimeDurationProperty = DependencyProperty.RegisterAttached(
        "TimeDuration", typeof(TimeSpan), typeof(ScrollAnimation), new PropertyMetadata(TimeSpan.Zero));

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
    public static void AnimateHorizontalOffset(ScrollViewer viewer, double from, double to, bool autoReverse)
    {
        var animation = new DoubleAnimation(from, to, new Duration((TimeSpan)viewer.GetValue(TimeDurationProperty)))
        {
            AutoReverse = autoReverse
        };
        viewer.BeginAnimation(HorizontalOffsetProperty, animation);
    }
}
