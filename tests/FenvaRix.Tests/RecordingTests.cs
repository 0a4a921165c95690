/*
 * Exercises the recording windows on the headless platform: a time prompt that stops the class
 * when not extended, a show/hide race on the main recording window, and a full start-to-stop run
 * through IndependentRunnerService on a ClassroomNetwork. Static UICommands are replaced to
 * capture a stop, or executed to start and confirm one. Windows opened anywhere are collected
 * through a class handler on WindowOpenedEvent, so the test can find windows it did not create.
 * Unlike the login helper, UntilAsync here asserts at the end, so a timeout fails at the wait
 * itself.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CalleLio.Account;
using CalleLio.Classroom;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Platforms.Device;
using CommunityToolkit.Mvvm.Input;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Services;
using FenvaRix.Services.Providers;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using Sytazo.Configurations;
using Sytazo.QOS.Live;

namespace FenvaRix.Tests;

/// <summary>
/// The recording windows (issue 11) as <see cref="WindowProvider"/> and <see cref="IndependentRunnerService"/> drive
/// them, on the headless Avalonia platform.
/// </summary>
[Collection(nameof(UICommands))]
public sealed class RecordingTests
{
    /// <summary>
    /// Awaits (the UI thread runs meanwhile) until <paramref name="condition"/> holds, at most 30 s.
    /// </summary>
    private static async Task UntilAsync(Func<bool> condition)
    {
        // 600 polls of 50 ms give up to 30 s.
        for (var i = 0; i < 600 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        // Fails the test when the deadline passes without the condition.
        Assert.True(condition());
    }

    [AvaloniaFact]
    public async Task TimePrompt_NotExtendedWithinItsHintTime_StopsTheClassAsATimeout()
    {
        StopClassRecordCommandArgs? stop = null;
        // Captures the stop arguments instead of ending a real class.
        UICommands.StopClassRecord = new RelayCommand<StopClassRecordCommandArgs>(args => stop = args);
        var viewModel = new MainViewModel();
        viewModel.Reset();
        var provider = new WindowProvider(viewModel, new PlatformImplMicrophonePeakService());
        // The prompt settings live in a fresh settings file, so HintTime starts from this test
        // alone.
        var settings = Path.Combine(Directory.CreateTempSubdirectory("recording").FullName, "Configs.coin");
        var timePrompt = new ConfigurationFile(settings).Of<TimePromptConfiguration>("TimePrompt");
        timePrompt.HintTime = 2;

        // The recording window folds away to the sidebar after its first ticks; the prompt is placed beside it.
        provider.InitializeAndShowRecordingMainWindow(new AccountInfo { Nickname = "Teacher" });
        // Four ticks here plus two after the prompt make the expected Duration of 6.
        for (var i = 0; i < 4; i++)
        {
            provider.RecordingTick();
        }

        await UntilAsync(() => viewModel.RecordingViewModel.HasHidden);
        // The class start is given as 45 minutes before now.
        provider.ShowRecordingTimeoutWindow(timePrompt, DateTimeOffset.Now.AddMinutes(-45).ToUnixTimeMilliseconds(), 90);
        // Gives the prompt time to be shown before the ticks that count against it.
        await Task.Delay(200);

        provider.RecordingTick();
        // With HintTime 2, one tick after the prompt must not stop the class yet; the short wait
        // lets a premature stop surface.
        await Task.Delay(100);
        Assert.Null(stop);
        provider.RecordingTick();
        await UntilAsync(() => stop is not null);

        // The stop must come from the timeout and report the launcher window as minimized.
        Assert.Equal(("StopFromTimeout", true), (stop!.Source, stop.IsLauncherWindowMinimized));
        Assert.Equal(6, viewModel.RecordingViewModel.Duration);
    }

    [AvaloniaFact]
    public async Task MainWindow_ShownAgainAfterAHideRequestedDuringItsSlideIn_EndsShown()
    {
        var window = new RecordingMainWindow(new RecordingViewModel(), new RecordingSidebarWindow(), new PlatformImplMicrophonePeakService());
        window.Show();

        // Show and hide are started without awaiting, so the hide is requested during the
        // slide-in, and a second show follows; all three are then awaited and the last request
        // must win.
        var show = window.ShowMainWindow();
        var hide = window.HideMainWindow();
        await Task.WhenAll(show, hide, window.ShowMainWindow());

        Assert.True(window.IsVisible);
        window.Close();
    }

    [AvaloniaFact]
    public async Task StopConfirmed_EndsTheClassOnTheEdgeBoxAndReturnsToTheLauncherWithTheReportTips()
    {
        // The network has no UDI daemon and binds its edge box as the DF16 by default.
        using var network = new ClassroomNetwork(new OpenServiceStandIn(ClassroomNetwork.MediaDevices()));
        var services = network.Services;
        var environment = services.GetRequiredService<IEnvironmentService>();
        var classroom = services.GetRequiredService<IAiClassroomService>();
        var windows = new List<Window>();
        // Disposing the subscription at the end keeps later tests from adding to this list.
        using var opened = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => windows.Add(window));
        using var runner = new IndependentRunnerService(services.GetRequiredService<IDeviceService>(),
            new EventCollection("test"),
            new VelsatecAccountService(ActivatorUtilities.CreateInstance<VelsatecAccountConfiguration>(services)),
            environment, classroom, services.GetRequiredService<IPlatformImplMicrophonePeakService>());
        // The runner is initialized and the bound DF16 discovered before the start command is
        // executed.
        runner.Initialize();
        await network.DiscoverAsync();

        UICommands.StartClassRecord!.Execute(new StartClassRecordCommandArgs
        {
            AccountInfo = new AccountInfo { UserId = "teacher-1", Token = "token-1" },
            Source = "StartFromClickButton"
        });
        await UntilAsync(() => windows.OfType<RecordingMainWindow>().Any(w => w.IsVisible));
        // "End", then "confirm" in the confirmation beside the sidebar.
        UICommands.ShowStopConfirmation!.Execute(null);
        await UntilAsync(() => windows.OfType<RecordingStopConfirmationWindow>().Any(w => w.IsVisible));
        // The confirm button is found by its content text; Single requires exactly one
        // confirmation window with exactly one such button.
        var confirm = windows.OfType<RecordingStopConfirmationWindow>().Single().GetVisualDescendants().OfType<Button>()
            .Single(b => Equals(b.Content, "确 认"));
        // Raising Click directly stands in for a pointer press on the button.
        confirm.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The run ends only when a visible launcher shows the report tips.
        await UntilAsync(() => windows.OfType<LauncherWindow>()
            .Any(l => l.IsVisible && ((LauncherViewModel)l.DataContext!).ToBeStartedViewModel.IsReportTipsVisible));
        Assert.False(classroom.HasRecordingClass);
        // The single class recorded on the edge box must have an end time, proving the stop
        // reached it.
        Assert.NotNull(network.Box.Classes.Single().EndTime);
        Assert.DoesNotContain(windows, w => w is RecordingMainWindow or RecordingSidebarWindow && w.IsVisible);
    }
}
