/*
 * Runs a looping banner carousel plus a row of recent-game tiles. Banner data is fetched from the
 * user service into bannerAds, which wraps the real ads with a copy of the last ad in front and a
 * copy of the first ad behind. These entries become 646-pixel images in a horizontal scroller,
 * with one indicator per real ad. A five-second timer, the previous and next buttons, and the
 * indicators all move the scroller while carouselIndex tracks the selected indicator. The game row
 * is rebuilt whenever the game profiles reload or a tile is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using Veltetec.Model;

/// <summary>
/// Interaction logic for GameCarousel.xaml
/// </summary>
public partial class GameCarousel : UserControl
{
    private static GameCarousel _instance;

    /// <summary>
    /// Creates the control on first access and returns that same control afterwards.
    /// </summary>
    public static GameCarousel Instance
    {
        get { return _instance ?? (_instance = new GameCarousel()); }
    }

    /// <summary>
    /// Zero-based position of the current real ad, which matches the position of the checked
    /// indicator.
    /// </summary>
    private int carouselIndex = 0;

    private List<SelectableTile> tiles = new List<SelectableTile>();

    private List<RadioButton> switchButtons = new List<RadioButton>();

    /// <summary>
    /// Each entry is an (image source, click URL) pair, and its position times 646 is that image's
    /// horizontal offset in the scroller.
    /// </summary>
    private List<Tuple<string, string>> bannerAds = new List<Tuple<string, string>>();

    private DispatcherTimer carouselTimer = new DispatcherTimer();

    public GameCarousel()
    {
        InitializeComponent();
        GameProfile.Reloaded += GameProfile_Reloaded;
        UpdateBannerAds();
        User.Instance.LoginStateChanged += UserInstance_LoginStateChanged;
    }

    /// <summary>
    /// Async void, so errors from the fetch or from building the images are swallowed by the empty
    /// catches. Any error while parsing leaves bannerAds holding whatever was added before it.
    /// </summary>
    private async void UpdateBannerAds()
    {
        carouselIndex = 0;
        bannerAds.Clear();
        try
        {
            JObject res = await User.Instance.FetchBannerAds();
            JToken ads = res.SelectToken("banner_ads.ads");
            if (ads != null)
            {
                // This leading copy of the last ad and the trailing copy of the first ad are added
                // without the http check. They let the scroller step past either end and then jump
                // to the matching real image.
                bannerAds.Add(new Tuple<string, string>(ads.Last.Value<string>("image"), ads.Last.Value<string>("url")));
                foreach (var s in ads) {
                    if (StringExtensions.StartsWithText(s.Value<string>("image"), "http") && StringExtensions.StartsWithText(s.Value<string>("url"), "http"))
                    {
                        bannerAds.Add(new Tuple<string, string>(s.Value<string>("image"), s.Value<string>("url")));
                    }
                }
                bannerAds.Add(new Tuple<string, string>(ads.First.Value<string>("image"), ads.First.Value<string>("url")));
            }
        }
        catch { }
        try
        {
            UpdateBanners();
            if (BannerPanel.Children.Count > 0)
            {
                carouselTimer.Stop();
                carouselTimer.Interval = new TimeSpan(0, 0, 5);
                // Removing the handler before adding it keeps repeated reloads from attaching
                // Carousel_Tick more than once.
                carouselTimer.Tick -= Carousel_Tick;
                carouselTimer.Tick += Carousel_Tick;
                carouselTimer.Start();
            }
            else
            {
                PreviousButton.IsEnabled = false;
                NextButton.IsEnabled = false;
            }
        }
        catch { }
    }

    private void UserInstance_LoginStateChanged(bool isLogin)
    {
        if (isLogin) {
            carouselTimer.Start();
            UpdateBannerAds();
        }else{
            carouselTimer.Stop();
        }
    }

    private void GameProfile_Reloaded()
    {
        RefreshGameCards();
    }

    private void UpdateBanners()
    {
        UpdateImages();
        // With fewer than three entries there is no real ad between the two copies, so no
        // indicators are built.
        if (bannerAds.Count < 3)
        {
            return;
        }
        UpdateSwitches();
    }

    private void UpdateImages()
    {
        BannerPanel.Children.Clear();
        foreach (var s in bannerAds)
        {
            var img = new Image();
            BannerPanel.Children.Add(img);
            img.MouseUp += Carousel_ImageMouseUp;
            img.Tag = s;
            img.Width = 646.0;
            img.Height = 170.0;
            img.Cursor = Cursors.Hand;
            img.Source = (ImageSource)new ImageSourceConverter().ConvertFromString(s.Item1);
        }
        // Starts on offset 646, the first real ad, rather than on the leading copy at 0.
        CardScroller.ScrollToHorizontalOffset(646.0);
    }

    private void Carousel_ImageMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
    {
        var tag = (Tuple<string, string>)((Image)sender).Tag;
        Uri link;
        // Only absolute http or https links are handed to Process.Start.
        if (!StringExtensions.IsEmptyText(tag.Item2)
            && Uri.TryCreate(tag.Item2, UriKind.Absolute, out link)
            && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps)) {
            Process.Start(tag.Item2);
        }
    }

    private void Carousel_Tick(object sender, EventArgs e)
    {
        ShowNext();
    }

    private void SwitchButton_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        carouselTimer.Stop();
        int newPos = switchButtons.IndexOf((RadioButton)sender);
        ScrollAnimation.SetTimeDuration(CardScroller, new TimeSpan(0, 0, 0, 0, 300));
        // This also fires when ShowNext or ShowPrevious sets IsChecked. carouselIndex is already
        // updated by then, so the start and end offsets are equal, and the only effect is that the
        // timer restarts.
        ScrollAnimation.AnimateHorizontalOffset(CardScroller, 646 * (carouselIndex + 1), 646 * (newPos + 1), false);
        carouselIndex = newPos;
        carouselTimer.Start();
    }

    public void RefreshGameCards()
    {
        GamePanel.Children.Clear();
        tiles.Clear();
        var recent = SettingsStore.GetInstance().GetConfiguration().recentGames;
        // Looks only at the first five recent ids. Ids with no matching game are skipped, so fewer
        // than five tiles can appear.
        for (int i = 0; i < recent.Count && i < 5; i++) {
            var g = GameProfile.AllGames.Find(_ => _.Id == recent[i]);
            if (g != null)
            {
                var w = new SelectableTile(g);
                w.Selected += Tile_Selected;
                w.RefreshCaption();
                w.LoadThumbnail();
                tiles.Add(w);
            }
        }
        foreach (var w in tiles)
        {
            GamePanel.Children.Add(w);
        }
        if (GamePanel.Children.Count == 0)
        {
            // A placeholder panel fills the row when no recent game resolves.
            GamePanel.Children.Add(new NavigationPanel2());
        }
    }

    private void Tile_Selected(GameProfile game)
    {
        RecentGamesControl.Instance.SelectRecentGame(game);
        RecentGamesControl.Instance.GamesScrollViewer.ScrollToVerticalOffset(0);
        RefreshGameCards();
    }

    private void UpdateSwitches()
    {
        IndicatorPanel.Children.Clear();
        switchButtons.Clear();
        // Starting at 2 gives one indicator per real ad, which is bannerAds.Count minus the two
        // copies.
        for (int i = 2; i < bannerAds.Count; i++)
        {
            RadioButton rb = new RadioButton();
            rb.Style = (Style)this.FindResource("BannerSwitch");
            IndicatorPanel.Children.Add(rb);
            switchButtons.Add(rb);
            rb.Checked += SwitchButton_Checked;
        }
        ((RadioButton)IndicatorPanel.Children[0]).IsChecked = true;
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e)
    {
        carouselTimer.Stop();
        ShowPrevious();
        carouselTimer.Start();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        carouselTimer.Stop();
        ShowNext();
        carouselTimer.Start();
    }

    private void ShowPrevious()
    {
        // Without indicators there is nothing to index, so timer ticks and button clicks do
        // nothing.
        if (IndicatorPanel.Children.Count == 0)
        {
            return;
        }
        // The buttons stay disabled until the storyboard completes, so a second click cannot start
        // from an offset that is still mid-animation.
        PreviousButton.IsEnabled = false;
        NextButton.IsEnabled = false;
        double origin = CardScroller.HorizontalOffset;
        double to = origin - 646.0;
        carouselIndex--;
        // This only happens from offset 0, the leading copy of the last ad. The view jumps to that
        // ad's real image and then slides one step back. With three real ads (5 entries), origin
        // becomes 1938 and to becomes 1292, and the index wraps from -1 to 2 and then goes to 1.
        if (to < 0.0)
        {
            origin = 646 * (bannerAds.Count - 2);
            to = origin - 646.0;
        }
        if (carouselIndex < 0)
        {
            carouselIndex = bannerAds.Count - 3;
        }
        ((RadioButton)IndicatorPanel.Children[carouselIndex]).IsChecked = true;

        DoubleAnimation animation = new DoubleAnimation();
        animation.From = origin;
        animation.To = to;
        animation.Duration = new TimeSpan(0, 0, 0, 0, 300);
        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        Storyboard.SetTarget(animation, CardScroller);
        Storyboard.SetTargetProperty(animation, new PropertyPath(ScrollAnimation.HorizontalOffsetProperty));
        storyboard.Completed += (d, e) => {
            NextButton.IsEnabled = true;
            PreviousButton.IsEnabled = true;
        };
        storyboard.Begin();
    }

    private void ShowNext()
    {
        if (IndicatorPanel.Children.Count == 0)
        {
            return;
        }
        PreviousButton.IsEnabled = false;
        NextButton.IsEnabled = false;
        double origin = CardScroller.HorizontalOffset;
        double to = origin + 646.0;
        carouselIndex++;
        // This only happens on the trailing copy of the first ad. The view jumps to the first real
        // image at 646 and slides to the second at 1292, which matches carouselIndex wrapping to 0
        // and then becoming 1.
        if (to > CardScroller.ScrollableWidth)
        {
            origin = 646.0;
            to = 1292.0;
        }
        if (carouselIndex > IndicatorPanel.Children.Count - 1)
        {
            carouselIndex = 0;
        }
        ((RadioButton)IndicatorPanel.Children[carouselIndex]).IsChecked = true;

        DoubleAnimation animation = new DoubleAnimation();
        animation.From = origin;
        animation.To = to;
        animation.Duration = new TimeSpan(0, 0, 0, 0, 300);
        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        Storyboard.SetTarget(animation, CardScroller);
        Storyboard.SetTargetProperty(animation, new PropertyPath(ScrollAnimation.HorizontalOffsetProperty));
        storyboard.Completed += (d, e) => {
            NextButton.IsEnabled = true;
            PreviousButton.IsEnabled = true;
        };
        storyboard.Begin();
    }
}
