/*
 * A WPF tile that shows one GameProfile and raises Selected with that profile when clicked. The
 * caption is set only by RefreshCaption, and the thumbnail is loaded at most once by
 * LoadThumbnail. The mouse handlers swap brushes on HighlightBorder and BackgroundBorder for hover
 * and press feedback. IsOverlapping tests whether one element lies fully inside another.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public partial class SelectableTile : UserControl
{
	public delegate void TileSelectedHandler(GameProfile sender);

	private bool _thumbnailLoaded;

	private GameProfile _data;

	public SelectableTile(GameProfile data)
	{
		Data = data;
		InitializeComponent();
	}

	public GameProfile Data
	{
		get
		{
			return _data;
		}
		private set
		{
			_data = value;
		}
	}

	public event TileSelectedHandler Selected;

	public void RefreshCaption()
	{
		Caption.Text = Data.Name;
	}

	public void LoadThumbnail()
	{
		if (_thumbnailLoaded)
		{
			return;
		}
		// The flag is set before the attempt, so a load that throws is not retried and the
		// thumbnail keeps its previous source.
		_thumbnailLoaded = true;
		try
		{
			Thumbnail.Source = BuildInfo.LoadImage(Data.ImageUrl);
		}
		catch
		{
		}
	}

	private void OnTileMouseUp(object d, MouseButtonEventArgs e)
	{
		// Subscribers get the profile rather than this control.
		Selected?.Invoke(Data);
	}

	private void OnMouseEnterTile(object d, MouseEventArgs e)
	{
		HighlightBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0C000000");
	}

	private void OnMouseLeaveTile(object d, MouseEventArgs e)
	{
		HighlightBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00000000");
		BackgroundBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#0A000000");
	}

	private void OnMouseDownTile(object d, MouseButtonEventArgs e)
	{
		BackgroundBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#20000000");
	}

	private void OnMouseUpTile(object d, MouseButtonEventArgs e)
	{
		BackgroundBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#0A000000");
	}

	public bool IsOverlapping(FrameworkElement d, FrameworkElement e)
	{
		if (!d.IsVisible)
		{
			return false;
		}
		// e must be an ancestor of d. True only if both corners of d's bounds fall inside e: with
		// e 100 wide, d at x=90 and 20 wide gives a right edge of 110, so the result is false.
		Rect rect = d.TransformToAncestor(e).TransformBounds(new Rect(0.0, 0.0, d.ActualWidth, d.ActualHeight));
		Rect rect2 = new Rect(0.0, 0.0, e.ActualWidth, e.ActualHeight);
		if (!rect2.Contains(rect.TopLeft))
		{
			return false;
		}
		return rect2.Contains(rect.BottomRight);
	}
}
