/*
 * Counts a button's label down once per second from 300 on a DispatcherTimer. Reset grays the text
 * and restarts the count. Finish, reached at zero or called, stops the timer and shows a white,
 * enabled "OK".
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

public class ButtonCountdown
{
	private const int startCountdown = 300;
	private readonly Button button;
	private DispatcherTimer countdownTimer = new DispatcherTimer();
	private int counter = startCountdown;

	public ButtonCountdown(Button button)
	{
		this.button = button;
		countdownTimer.Interval = new TimeSpan(0, 0, 0, 1);
		countdownTimer.Tick += CountDown;
	}

	private void CountDown(object sender, EventArgs e)
	{
		--counter;
		// After 299 ticks counter is 1, and the next tick reaches 0 and calls Finish, so "0s"
		// never shows.
		if (counter <= 0)
		{
			Finish();
		}
		else
		{
			button.Content = counter + "s";
		}
	}

	public void Reset()
	{
		try
		{
			countdownTimer.Stop();
		}
		catch
		{
			// ignored
		}
		counter = startCountdown;
		button.Foreground = new SolidColorBrush(Colors.Gray);
		countdownTimer.Start();
	}

	public void Finish()
	{
		try
		{
			countdownTimer.Stop();
		}
		finally
		{
			button.Content = "OK";
			button.Foreground = new SolidColorBrush(Colors.White);
			button.IsEnabled = true;
		}
	}
}
