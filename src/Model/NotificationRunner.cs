/*
 * Keeps two repeating dispatcher timers for the logged-in user: one fetches the latest data and
 * one refreshes the token. Each timer is built lazily on first access, and its tick handler checks
 * login state before doing any work. Start runs one refresh and fetch immediately if the user is
 * logged in, then starts both timers.
 */
using System;
using System.Windows.Threading;

namespace Veltetec.Model
{
    public class NotificationRunner
    {
        public static NotificationRunner _instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on later calls.
        /// </summary>
        public static NotificationRunner GetInstance()
        {
            if (_instance == null)
                _instance = new NotificationRunner();
            return _instance;
        }

        DispatcherTimer _timer;

        DispatcherTimer timer
        {
            get
            {
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    // Login is checked at each tick, so the timer keeps running after logout but
                    // does nothing until the user logs in again.
                    _timer.Tick += async (object o, EventArgs e) =>
                    {
                        if (User.Instance.loggedIn)
                        {
                            await User.Instance.FetchLatest(false);
                        }
                    };
                    _timer.Interval = TimeSpan.FromSeconds(DefaultValues.NotificationIntervalSeconds);
                }
                return _timer;
            }
        }

        DispatcherTimer _timerTokenRefresh;
        DispatcherTimer timerTokenRefresh
        {
            get
            {
                if (_timerTokenRefresh == null)
                {
                    _timerTokenRefresh = new DispatcherTimer();
                    _timerTokenRefresh.Tick += async (object o, EventArgs e) =>
                    {
                        if (User.Instance.loggedIn)
                        {
                            await User.Instance.RefreshToken();
                        }
                    };
                    _timerTokenRefresh.Interval = TimeSpan.FromSeconds(DefaultValues.TokenRefreshSeconds);
                }
                return _timerTokenRefresh;
            }
        }

        SettingsStore settings = SettingsStore.GetInstance();

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions; the token
        /// refresh finishes before the first fetch, which passes true, while timer ticks pass
        /// false.
        /// </summary>
        public async void Start()
        {
            if (User.Instance.loggedIn)
            {
                await User.Instance.RefreshToken();
                await User.Instance.FetchLatest(true);
            }

            // Both timers start even when nobody is logged in, so a later login is picked up by
            // the next tick.
            timerTokenRefresh.Start();
            timer.Start();
        }
    }
}
