/*
 * Shows a hint as an adorner over empty input controls through the attached Watermark property.
 * Setting the property hooks events by control type: focus plus text or password changes for
 * boxes, and item and ItemsSource changes for other ItemsControls. Each handler tests emptiness
 * with IsWatermarkAppropriate, then adds the adorner or removes it with HideWatermark. A static
 * dictionary maps each ItemContainerGenerator back to its ItemsControl, because ItemsChanged
 * reports the generator as sender.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

public static class WatermarkService
{
    public static object GetWatermark(DependencyObject d)
    {
        return d.GetValue(WatermarkProperty);
    }

    public static void SetWatermark(DependencyObject d, object value)
    {
        d.SetValue(WatermarkProperty, value);
    }

    /// <summary>
    /// The change callback does all wiring, so a control gets handlers only once its watermark
    /// value changes.
    /// </summary>
    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.RegisterAttached("Watermark", typeof (object),
            typeof (WatermarkService),
            new FrameworkPropertyMetadata(
                new PropertyChangedCallback(OnPropertySet)));

    /// <summary>
    /// Keyed by ItemContainerGenerator, and assigning through the indexer keeps one entry per
    /// generator when the watermark is set again.
    /// </summary>
    private static readonly Dictionary<object, ItemsControl> itemsControls = new Dictionary<object, ItemsControl>();

    private static void OnPropertySet(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // The cast throws for a target that is not a Control.
        var control = (Control) d;

        // The adorner layer exists only once the control is in the visual tree, so the first check
        // waits for Loaded. Each handler is removed before it is added, so a watermark that
        // changes again keeps one of each.
        control.Loaded -= ShowWatermarkIfAppropriate;
        control.Loaded += ShowWatermarkIfAppropriate;

        // ComboBox is tested first because it is also an ItemsControl. It gets focus handlers
        // only, with no text handler.
        if (d is ComboBox)
        {
            // On focus, ShowWatermark keeps the hint while the box is empty and hides it
            // otherwise.
            control.GotKeyboardFocus -= ShowWatermark;
            control.GotKeyboardFocus += ShowWatermark;
            // Losing focus can only add the hint, never hide it.
            control.LostKeyboardFocus -= ShowWatermarkIfAppropriate;
            control.LostKeyboardFocus += ShowWatermarkIfAppropriate;
        }
        else if (d is TextBox)
        {
            control.GotKeyboardFocus -= ShowWatermark;
            control.GotKeyboardFocus += ShowWatermark;
            control.LostKeyboardFocus -= ShowWatermarkIfAppropriate;
            control.LostKeyboardFocus += ShowWatermarkIfAppropriate;

            ((TextBox) control).TextChanged -= ShowWatermark;
            ((TextBox) control).TextChanged += ShowWatermark;
        }
        else if (d is PasswordBox)
        {
            control.GotKeyboardFocus -= ShowWatermark;
            control.GotKeyboardFocus += ShowWatermark;
            control.LostKeyboardFocus -= ShowWatermarkIfAppropriate;
            control.LostKeyboardFocus += ShowWatermarkIfAppropriate;

            ((PasswordBox) control).PasswordChanged -= ShowWatermark;
            ((PasswordBox) control).PasswordChanged += ShowWatermark;
        }
        else if (d is ItemsControl && !(d is ComboBox))
        {
            // Other control types reach no branch and keep only the Loaded handler.
            var itemsControl = (ItemsControl) d;

            // for Items property  
            itemsControl.ItemContainerGenerator.ItemsChanged -= ItemsChanged;
            itemsControl.ItemContainerGenerator.ItemsChanged += ItemsChanged;
            itemsControls[itemsControl.ItemContainerGenerator] = itemsControl;

            // for ItemsSource property  
            var prop = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, itemsControl.GetType());
            prop.RemoveValueChanged(itemsControl, ItemsSourceChanged);
            prop.AddValueChanged(itemsControl, ItemsSourceChanged);
        }
    }

    private static void ShowWatermark(object d, RoutedEventArgs e)
    {
        var control = (Control) d;
        if (IsWatermarkAppropriate(control))
        {
            AddWatermark(control);
        }
        else
        {
            HideWatermark(control);
        }
    }

    private static void ShowWatermarkIfAppropriate(object d, RoutedEventArgs e)
    {
        var control = (Control) d;
        if (IsWatermarkAppropriate(control))
        {
            AddWatermark(control);
        }
    }

    private static void ItemsSourceChanged(object d, System.EventArgs e)
    {
        var c = (ItemsControl) d;

        // A null source always adds the hint, even when Items holds directly added items.
        // Otherwise the hint follows the item count.
        if (c.ItemsSource != null)
        {
            if (IsWatermarkAppropriate(c))
            {
                AddWatermark(c);
            }
            else
            {
                HideWatermark(c);
            }
        }
        else
        {
            AddWatermark(c);
        }
    }

    private static void ItemsChanged(object d, ItemsChangedEventArgs e)
    {
        ItemsControl c;
        // Events from a generator not in the dictionary are ignored.
        if (itemsControls.TryGetValue(d, out c))
        {
            if (IsWatermarkAppropriate(c))
            {
                AddWatermark(c);
            }
            else
            {
                HideWatermark(c);
            }
        }
    }

    private static void HideWatermark(UIElement control)
    {
        // The layer is null before the control is in the visual tree, so hiding then does nothing.
        var layer = AdornerLayer.GetAdornerLayer(control);
        var adorners = layer?.GetAdorners(control);
        if (adorners == null) return;

        // Only TextBlockAdorner instances are removed, so adorners of other kinds on the control
        // stay.
        foreach (var adorner in adorners)
            if (adorner is TextBlockAdorner)
            {
                adorner.Visibility = Visibility.Hidden;
                layer.Remove(adorner);
            }
    }

    private static void AddWatermark(Control control)
    {
        // A hint already shown is taken away first, so repeated focus changes leave one.
        HideWatermark(control);
        var layer = AdornerLayer.GetAdornerLayer(control);
        if (layer != null) layer.Add(new TextBlockAdorner(control, GetWatermark(control)));
    }

    /// <summary>
    ///     TRUE Is appropriate.. false if not..
    /// </summary>
    private static bool IsWatermarkAppropriate(Control control)
    {
        // With Text "" a TextBox shows the hint, and typing "a" makes this false so TextChanged
        // hides it. An ItemsControl shows it only at zero items, and any other control returns
        // false.
        if (control is ComboBox)
            return "" == (control as ComboBox).Text;
        if (control is PasswordBox) return "" == (control as PasswordBox).Password;
        if (control is TextBox) return "" == (control as TextBox).Text;
        if (control is ItemsControl) return 0 == (control as ItemsControl).Items.Count;
        return false;
    }
}
#pragma warning restore CS1591
