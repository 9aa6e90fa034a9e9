using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Watches WPF input and, after the configured number of idle minutes, opens the password reprompt
/// dialog. The constructor hooks global input preprocessing, loads the reprompt preferences in the
/// background, and starts or stops the polling timer as connection messages arrive. Every 15
/// seconds the timer compares the last activity time with the preference. When the limit is passed,
/// it stops itself on the UI thread and opens the dialog with StartTimer as the dialog's argument.
/// </summary>
public class IdleDetectorHelper
{
	private readonly IPreferencesService preferencesService;

	private readonly IDialogsService dialogsService;

	private IDisposable timer;

	private Point inactiveMousePosition;

	private int preferenceMinutes;

	private bool preferenceStart;

	private DateTime lastActivityTime;

	public IdleDetectorHelper(IPreferencesService preferencesService, IDialogsService dialogsService, IMessageHub messageHub)
	{
		inactiveMousePosition = new Point(0.0, 0.0);
		this.dialogsService = dialogsService;
		this.preferencesService = preferencesService;
		InputManager.Current.PreProcessInput += OnActivity;
		// Until this load finishes, preferenceStart is false and preferenceMinutes is 0, so an
		// earlier connection message does not start the timer.
		Task.Run(async delegate
		{
			await LoadPreferences();
		});
		messageHub.Messages<ConnectionChanged>().Subscribe(delegate(ConnectionChanged e)
		{
			if (e.IsConnected)
			{
				if (preferenceStart)
				{
					StartTimer();
				}
			}
			else
			{
				StopTimer();
			}
		});
	}

	private async Task LoadPreferences()
	{
		Preferences preferences = await preferencesService.Load();
		preferenceStart = preferences.IsRepromtPassword;
		preferenceMinutes = preferences.RepromtPasswordAfter;
	}

	public void StartTimer()
	{
		lastActivityTime = DateTime.Now;
		timer = Observable.Interval(TimeSpan.FromSeconds(15.0)).Subscribe(delegate
		{
			// Example: with preferenceMinutes at 10, the dialog opens on the first 15-second tick
			// at least 10 minutes after the last activity, so it can be up to 15 seconds late.
			if (lastActivityTime < DateTime.Now.AddMinutes(-preferenceMinutes))
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					StopTimer();
					dialogsService.Open<Action>(Dialog.RepromptPasswordViewModel, StartTimer);
				});
			}
		});
	}

	public void StopTimer()
	{
		timer?.Dispose();
	}

	private void OnActivity(object sender, PreProcessInputEventArgs e)
	{
		if (e.StagingItem.Input is MouseEventArgs || e.StagingItem.Input is KeyboardEventArgs)
		{
			MouseEventArgs mouseEventArgs = e.StagingItem.Input as MouseEventArgs;
			// A mouse event with no button pressed at the last recorded position is ignored, so
			// mouse events without movement or clicks do not reset the idle time.
			if (mouseEventArgs != null && mouseEventArgs.LeftButton == MouseButtonState.Released && mouseEventArgs.RightButton == MouseButtonState.Released && mouseEventArgs.MiddleButton == MouseButtonState.Released && mouseEventArgs.XButton1 == MouseButtonState.Released && mouseEventArgs.XButton2 == MouseButtonState.Released && inactiveMousePosition == mouseEventArgs.GetPosition(Application.Current.MainWindow))
			{
				return;
			}
			lastActivityTime = DateTime.Now;
			inactiveMousePosition = Mouse.GetPosition(Application.Current.MainWindow);
		}
	}
}
