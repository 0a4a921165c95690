using System.Text.Json;
using CalleLio;
using CalleLio.Account;
using CalleLio.Behaviour;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom;
using CalleLio.Classroom.Models;
using CalleLio.Strategy.Models;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using dotnetCampus.Ipc.Pipes;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;

namespace FenvaRix.Tests;

/// <summary>
/// The AI classroom (issue 6) on a Linux device (so an adapted one: the DF16 standard strategy) with a bound DF16
/// edge box, all reached as the program reaches them: the box through the cloud stand-in, the local media capture
/// through the open service stand-in, the whiteboard over the behaviour pipe.
/// </summary>
public class ClassroomTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    [Fact]
    public async Task Class_StartsReportsHealthAndBehaviourThenStopsWithAlgorithmData()
    {
        using var room = new Room();
        var classroom = room.Classroom;
        var started = Signal<AiClassroomStartedEventArgs>(h => classroom.ClassroomStarted += h);
        var health = Signal<AiClassroomHealthChangedEventArgs>(h => classroom.HealthChanged += h);
        var point = new TaskCompletionSource<EdgeBoxBusinessPoint>(TaskCreationOptions.RunContinuationsAsynchronously);
        room.Box.BusinessPointReceived += p => point.TrySetResult(p);

        var start = await room.StartAsync();

        Assert.True(start.Success, start.Message);
        Assert.Equal(AiStrategyType.DF16, (await started.WaitAsync(Wait)).ClassroomInfo.StrategyType);
        await room.WhiteboardShowsPagesAsync(1, 2);
        var page = await point.Task.WaitAsync(Wait);
        Assert.Equal(("coursewarePageUseRecord", 1), (page.EventType, (int)page.EventData!["page_no"]!));
        Assert.Equal(start.Content!.ClassId, page.ClassUid);
        // The box finds the class healthy, so the report is the next check's: the local recording camera, which
        // has no stream here, as no adapter of a loopback-only machine shares the box's subnet.
        var report = await health.WaitAsync(Wait);
        Assert.Equal((false, 188), (report.Health, report.ErrorCode));
        var stop = await classroom.StopAsync();
        Assert.True(stop.Success, stop.Message);
        Assert.EndsWith("report/" + start.Content.ClassId, stop.Content!.AlgorithmData!.LandingShowUrl);
        Assert.Null(classroom.GetRecoverySaveInfo());
    }

    [Fact]
    public async Task HealthChanged_ReachesAHandlerSubscribedAfterTheStart()
    {
        using var room = new Room();
        var start = await room.StartAsync();
        Assert.True(start.Success, start.Message);

        var health = Signal<AiClassroomHealthChangedEventArgs>(h => room.Classroom.HealthChanged += h);

        var report = await health.WaitAsync(Wait);
        Assert.Equal((false, 188), (report.Health, report.ErrorCode));
        Assert.True((await room.Classroom.StopAsync()).Success);
    }

    [Fact]
    public async Task Start_RefusedByTheServer_RaisesStartFailed()
    {
        using var room = new Room();
        room.Box.RefuseStart = true;
        var failed = Signal<AiClassroomStartFailedEventArgs>(h => room.Classroom.ClassroomStartFailed += h);

        var start = await room.StartAsync();

        Assert.False(start.Success);
        Assert.Equal(86, (await failed.WaitAsync(Wait)).ErrorCode);
        Assert.False(room.Classroom.HasRecordingClass);
    }

    [Fact]
    public async Task SavedRecoveryRecord_IsValidAndRestoredAfterARestart()
    {
        using var room = new Room();
        var start = await room.StartAsync();
        Assert.True(start.Success, start.Message);

        room.Restart();
        var classroom = room.Classroom;
        var saveInfo = classroom.GetRecoverySaveInfo();
        Assert.True(classroom.IsValidRecoverySaveInfo(saveInfo!));
        classroom.TryRestoreRecoveryClassroom(saveInfo!);

        Assert.Equal(start.Content!.ClassId, classroom.GetClassroomInfo(out _, out _)?.ClassId);
        Assert.True((await classroom.StopAsync()).Success);
        Assert.NotNull(room.Box.Classes.Single().EndTime);
    }

    [Fact]
    public async Task Class_StoppedWhileAHealthCheckAwaitsItsReply_ChecksHealthNoMore()
    {
        using var room = new Room();
        var checking = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var reply = new ManualResetEventSlim();
        // The box holds its reply to the first health check until the class has stopped.
        room.Box.HealthCheckReceived += () =>
        {
            checking.TrySetResult();
            reply.Wait(Wait);
        };
        Assert.True((await room.StartAsync()).Success);
        // The strategy itself is stopped, as the classroom service disposes it right after a stop.
        var strategy = ((AiClassroomService)room.Classroom).AiStrategy!;
        try
        {
            var events = 0;
            strategy.HealthChanged += (_, _) => Interlocked.Increment(ref events);
            var inFlight = Signal<AiClassroomHealthChangedEventArgs>(h => strategy.HealthChanged += h);
            await checking.Task.WaitAsync(Wait);

            Assert.True((await strategy.StopAsync()).Success);
            reply.Set();

            await inFlight.WaitAsync(Wait);
            // A further check would report 10 s (the health check interval) after the one in flight.
            await Task.Delay(TimeSpan.FromSeconds(12));
            Assert.Equal(1, events);
        }
        finally
        {
            reply.Set();
            strategy.Dispose();
        }
    }

    private static Task<T> Signal<T>(Action<EventHandler<T>> subscribe)
    {
        var signal = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe((_, e) => signal.TrySetResult(e));
        return signal.Task;
    }

    /// <summary>
    /// The classroom network with the open service (a recording camera and a microphone);
    /// <see cref="ClassroomNetwork.Restart"/> builds the services anew on its settings file.
    /// </summary>
    private sealed class Room() : ClassroomNetwork(new OpenServiceStandIn(MediaDevices()))
    {
        public IAiClassroomService Classroom => Services.GetRequiredService<IAiClassroomService>();

        /// <summary>
        /// Starts a class on the services found, once the bound DF16 is found.
        /// </summary>
        public async Task<FlowExecutionResult<AiClassroomStartInfo>> StartAsync() =>
            await Classroom.StartAsync(await DiscoverAsync(), new AccountInfo { UserId = "teacher-1", Token = "token-1" });

        /// <summary>
        /// The whiteboard, once its behaviour pipe is served, tells of switches to the given pages.
        /// </summary>
        public async Task WhiteboardShowsPagesAsync(params int[] pages)
        {
            Services.GetRequiredService<IBehaviourIpcService>().Initialize();
            var whiteboard = new JsonIpcDirectRoutedProvider(new IpcProvider("whiteboard-" + Guid.NewGuid().ToString("N"),
                new IpcConfiguration()));
            var client = await whiteboard.GetAndConnectClientAsync("easinote_analysis_server_v1");
            var server = await client.GetResponseAsync<BehaviourPipeIpcServerInfo>("RequestBehaviourServerInfo");
            foreach (var page in pages)
            {
                var slide = new ClassroomSwitchSlideInfo
                {
                    Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(), NewSlideIndex = page, NewSlideId = "slide-" + page
                };
                await client.NotifyAsync("UpdateBehaviourInfo", new BehaviourPipeIpcAnalysisData
                {
                    TargetProcessId = server!.ProcessId,
                    CoursewareInfo = new ClassroomCoursewareInfo { Version = 1, CoursewareId = "cw-1", CoursewareName = "Lesson" },
                    BehaviourInfos = [new ClassroomBehaviourInfo(BehaviourKeys.SwitchSlide, JsonSerializer.Serialize(slide))]
                });
            }
        }
    }
}
