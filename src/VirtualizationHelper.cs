/*
 * Finds the children of a panel inside a ScrollViewer that lie in the visible area, sizing every
 * row and column from the first child's actual size and margins. GetVisibleElements calls
 * UpdateVisibleRange, which writes the static firstItemIndex and endItemIndex that its loop then
 * reads. The visible and column counts are cached in static fields shared by all callers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

public class VirtualizationHelper {


    static int visibleItemCount;
    static int columnCount;
    static Panel measuredPanel;
    static Size measuredSize;
    public static int firstItemIndex;
    public static int endItemIndex;

    static int GetColumnCount(ScrollViewer scrollViewer, Panel panel) {
        if (panel.Children.Count != 0) {
            FrameworkElement item = (FrameworkElement)panel.Children[0];
            double itemWidth = item.ActualWidth;
            // The width left after padding and one item's horizontal margins is divided by one
            // item's full width, then truncated. For example, a viewer 500 wide with no padding
            // and items 100 wide with margins of 5 gives (500-10)/110 = 4.45, so 4 columns.
            return (int)((scrollViewer.ActualWidth - scrollViewer.Padding.Left - scrollViewer.Padding.Right - item.Margin.Left - item.Margin.Right) / (itemWidth + item.Margin.Left + item.Margin.Right));
        }
        return 0;
    }

    static int GetRowCount(ScrollViewer scrollViewer, Panel panel) {
        if (panel.Children.Count != 0) {
            FrameworkElement item = (FrameworkElement)panel.Children[0];
            double itemHeight = item.ActualHeight;
            // Two rows are added before truncation to cover partly shown rows. For example, a
            // viewer 300 high with items 90 high and margins of 5 gives (300-10)/100 + 2 = 4.9, so
            // 4 rows.
            return (int)((scrollViewer.ActualHeight - scrollViewer.Padding.Top - scrollViewer.Padding.Bottom - item.Margin.Top - item.Margin.Bottom) / (itemHeight + item.Margin.Top + item.Margin.Bottom) + 2);
        }
        return 0;
    }

    static int GetFirstVisibleRow(ScrollViewer scrollViewer, Panel panel) {
        if (panel.Children.Count != 0) {
            FrameworkElement item = (FrameworkElement)panel.Children[0];
            double itemHeight = item.ActualHeight;
            // A vertical offset of 250 with rows 100 high gives row 2.
            return (int)(scrollViewer.VerticalOffset / (itemHeight + item.Margin.Top + item.Margin.Bottom));
        }
        return 0;
    }

    static int GetVisibleItemCount(ScrollViewer scrollViewer, Panel panel) {
        if (panel.Children.Count != 0) {
            return GetRowCount(scrollViewer, panel) * GetColumnCount(scrollViewer, panel);
        }
        return 0;
    }

    static void UpdateVisibleRange(ScrollViewer scrollViewer, Panel panel) {
        // Once both counts are positive they are kept while the panel and the viewer's size stay
        // the same, so later calls only recompute the first row.
        if (visibleItemCount > 0 && columnCount > 0 && panel == measuredPanel && scrollViewer.RenderSize == measuredSize) {
            firstItemIndex = GetFirstVisibleRow(scrollViewer, panel) * columnCount;
            // The end index is clamped to the child count so the loop never reads past the last
            // child.
            if (firstItemIndex + visibleItemCount >= panel.Children.Count) {
                endItemIndex = panel.Children.Count;
            }
            else {
                endItemIndex = firstItemIndex + visibleItemCount;
            }
            return;
        }

        visibleItemCount = GetVisibleItemCount(scrollViewer, panel);
        columnCount = GetColumnCount(scrollViewer, panel);
        measuredPanel = panel;
        measuredSize = scrollViewer.RenderSize;
        firstItemIndex = GetFirstVisibleRow(scrollViewer, panel) * columnCount;
        if (firstItemIndex + visibleItemCount >= panel.Children.Count) {
            endItemIndex = panel.Children.Count;
        }
        else {
            endItemIndex = firstItemIndex + visibleItemCount;
        }
    }

    public static List<UIElement> GetVisibleElements(ScrollViewer scrollViewer, Panel panel) {
        UpdateVisibleRange(scrollViewer, panel);
        List<UIElement> elements = new List<UIElement>();
        // The range is half-open, so endItemIndex itself is excluded.
        for (int index = firstItemIndex; index < endItemIndex; index++) {
            elements.Add(panel.Children[index]);
        }
        return elements;
    }
}
