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
    /// <summary>
    /// Cached instance behind Instance; created on first read of that property.
    /// </summary>
    private static GameCarousel _instance;

    public static GameCarousel Instance
    {
        get { return _instance ?? (_instance = new GameCarousel()); }
    }

    private int carouselIndex = 0;

    private List<SelectableTile> watchers = new List<SelectableTile>();

    private List<RadioButton> switchButtons = new List<RadioButton>();

    /// <summary>
    /// Each entry holds (image source, link). The list is padded so the strip can wrap: entry 0
    /// repeats the last ad and the final entry repeats the first ad.
    /// </summary>
    private List<Tuple<string, string>> bannerAds = new List<Tuple<string, string>>();

    private DispatcherTimer t = new DispatcherTimer();

    public GameCarousel()
    {
        InitializeComponent();
        GameProfile.Reloaded += GameProfile_Reloaded;
        UpdateBannerAds();
        User.Instance.LoginStateChanged += UserInstance_LoginStateChanged;
    }

    /// <summary>
    /// Rebuilds the banner strip from the server. Fetch or parse errors leave the list empty. The
    /// index is reset first so it never points past a shorter new list.
    /// </summary>
    private async void UpdateBannerAds()
    {
        carouselIndex = 0;
        bannerAds.Clear();
        try
        {
            JObject res = await User.Instance.FetchBannerAds();
            JToken strArr = res.SelectToken("banner_ads.ads");
            if (strArr != null)
            {
                // Leading copy of the last ad, shown at offset 0 while wrapping backwards.
                bannerAds.Add(new Tuple<string, string>(strArr.Last.Value<string>("image"), strArr.Last.Value<string>("url")));
                foreach (var s in strArr) {
                    if (StringExtensions.StartsWithText(s.Value<string>("image"), "http") && StringExtensions.StartsWithText(s.Value<string>("url"), "http"))
                    {
                        bannerAds.Add(new Tuple<string, string>(s.Value<string>("image"), s.Value<string>("url")));
                    }
                }
                // Trailing copy of the first ad, shown at the end while wrapping forwards.
                bannerAds.Add(new Tuple<string, string>(strArr.First.Value<string>("image"), strArr.First.Value<string>("url")));
            }
        }
        catch { }
        try
        {
            UpdateBanners();
            if (BannerPanel.Children.Count > 0)
            {
                t.Stop();
                t.Interval = new TimeSpan(0, 0, 5);
                // Removing before adding keeps one handler when this runs again on each login.
                t.Tick -= Carousel_Tick;
                t.Tick += Carousel_Tick;
                t.Start();
            }
            else
            {
                // With no images there is nothing to step through.
                PreviousButton.IsEnabled = false;
                NextButton.IsEnabled = false;
            }
        }
        catch { }
    }

    private void UserInstance_LoginStateChanged(bool isLogin)
    {
        if (isLogin) {
            t.Start();
            UpdateBannerAds();
        }else{
            t.Stop();
        }
    }

    private void GameProfile_Reloaded()
    {
        RefreshGameCards();
    }

    private void UpdateBanners()
    {
        UpdateDots();
        // Two entries are only the wrap copies, so no indicator dots are built and the step
        // methods return early.
        if (bannerAds.Count < 3)
        {
            return;
        }
        UpdateSwitches();
    }

    private void UpdateDots()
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
        // Skips the leading copy so the first real ad is shown.
        CardScroller.ScrollToHorizontalOffset(646.0);
    }

    private void Carousel_ImageMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
    {
        var tag = (Tuple<string, string>)((Image)sender).Tag;
        Uri link;
        // Only absolute http or https links are opened; empty or other links are ignored.
        if (!StringExtensions.IsEmptyText(tag.Item2)
            && Uri.TryCreate(tag.Item2, UriKind.Absolute, out link)
            && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps)) {
            Process.Start(tag.Item2);
        }
    }

    private void Carousel_Tick(object sender, EventArgs e)
    {
        RightButton_Click();
    }

    private void SwitchButton_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        t.Stop();
        int newPos = switchButtons.IndexOf((RadioButton)sender);
        ScrollAnimation.SetTimeDuration(CardScroller, new TimeSpan(0, 0, 0, 0, 300));
        // Dot n sits at 646 * (n + 1) because offset 0 holds the leading copy; dot 2 scrolls to
        // 1938.
        ScrollAnimation.AnimateHorizontalOffset(CardScroller, 646 * (carouselIndex + 1), 646 * (newPos + 1), false);
        carouselIndex = newPos;
        t.Start();
    }

    public void RefreshGameCards()
    {
        GamePanel.Children.Clear();
        watchers.Clear();
        var recent = SettingsStore.GetInstance().GetConfiguration().recentGames;
        // At most five recent ids are shown. Ids with no matching game are skipped and do not free
        // a slot.
        for (int i = 0; i < recent.Count && i < 5; i++) {
            var g = GameProfile.AllGames.Find(_ => _.Id == recent[i]);
            if (g != null)
            {
                var w = new SelectableTile(g);
                w.Selected += Tile_Selected;
                w.RefreshCaption();
                w.LoadThumbnail();
                watchers.Add(w);
            }
        }
        foreach (var w in watchers)
        {
            GamePanel.Children.Add(w);
        }
        if (GamePanel.Children.Count == 0)
        {
            // Placeholder shown when no recent game resolves.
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
        // One dot per real ad, leaving out the two copies: 5 entries give 3 dots.
        for (int i = 2; i < bannerAds.Count; i++)
        {
            RadioButton rb = new RadioButton();
            rb.Style = (Style)this.FindResource("BannerSwitch");
            IndicatorPanel.Children.Add(rb);
            switchButtons.Add(rb);
            rb.Checked += SwitchButton_Checked;
        }
        (((RadioButton)IndicatorPanel.Children[0]) as RadioButton).IsChecked = true;
    }

    /// <summary>
    /// Stopping and restarting the timer gives a full 5 s before the next automatic step.
    /// </summary>
    private void LeftButton_Click0(object sender, RoutedEventArgs e)
    {
        t.Stop();
        LeftButton_Click();
        t.Start();
    }

    private void RightButton_Click0(object sender, RoutedEventArgs e)
    {
        t.Stop();
        RightButton_Click();
        t.Start();
    }

    private void LeftButton_Click()
    {
        if (IndicatorPanel.Children.Count == 0)
        {
            return;
        }
        // Disabled until the 300 ms animation completes, so the next step starts from a settled
        // offset.
        PreviousButton.IsEnabled = false;
        NextButton.IsEnabled = false;
        double origin = CardScroller.HorizontalOffset;
        double to1 = origin - 646.0;
        carouselIndex--;
        // Before offset 0, jump to the real last ad, which looks the same as the leading copy, and
        // scroll one step back. With 5 entries that is 2584 to 1938.
        if (to1 < 0.0)
        {
            origin = 646 * (bannerAds.Count - 2);
            to1 = origin - 646.0;
        }
        if (carouselIndex < 0)
        {
            // Wraps to the last dot, Count - 3.
            carouselIndex = bannerAds.Count - 3;
        }
        (((RadioButton)IndicatorPanel.Children[carouselIndex]) as RadioButton).IsChecked = true;

        DoubleAnimation intro = new DoubleAnimation();
        intro.From = origin;
        intro.To = to1;
        intro.Duration = new TimeSpan(0, 0, 0, 0, 300);
        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(intro);
        Storyboard.SetTarget(intro, CardScroller);
        Storyboard.SetTargetProperty(intro, new PropertyPath(ScrollAnimation.HorizontalOffsetProperty));
        storyboard.Completed += (d, e) => {
            NextButton.IsEnabled = true;
            PreviousButton.IsEnabled = true;
        };
        storyboard.Begin();
    }

    private void RightButton_Click()
    {
        if (IndicatorPanel.Children.Count == 0)
        {
            return;
        }
        PreviousButton.IsEnabled = false;
        NextButton.IsEnabled = false;
        double origin = CardScroller.HorizontalOffset;
        double to1 = origin + 646.0;
        carouselIndex++;
        // Past the trailing copy, jump to the real first ad at 646, which looks the same, and
        // scroll to 1292.
        if (to1 > CardScroller.ScrollableWidth)
        {
            origin = 646.0;
            to1 = 1292.0;
        }
        if (carouselIndex > IndicatorPanel.Children.Count - 1)
        {
            carouselIndex = 0;
        }
        (((RadioButton)IndicatorPanel.Children[carouselIndex]) as RadioButton).IsChecked = true;

        DoubleAnimation animation = new DoubleAnimation();
        animation.From = origin;
        animation.To = to1;
        animation.Duration = new TimeSpan(0, 0, 0, 0, 300);
        Storyboard storyboard1 = new Storyboard();
        storyboard1.Children.Add(animation);
        Storyboard.SetTarget(animation, CardScroller);
        Storyboard.SetTargetProperty(animation, new PropertyPath(ScrollAnimation.HorizontalOffsetProperty));
        storyboard1.Completed += (d, e) => {
            NextButton.IsEnabled = true;
            PreviousButton.IsEnabled = true;
        };
        storyboard1.Begin();
    }
}
