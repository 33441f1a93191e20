/*
 * Runs the app's background tasks every five minutes while the host runs, but only for PRO and
 * ELITE members. StartAsync checks the level, links a cancellation source to the host's token and
 * starts the loop without awaiting it. StopAsync cancels that source, which ends the loop's wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class TaskRunnerService : IHostedService, IDisposable
{
    private readonly TorsaVel.Classes.AppTask _appTask;
    private readonly TorsaVel.Classes.AppState _appState;
    private readonly ILogger<TaskRunnerService> _logger;
    private PeriodicTimer _timer;
    private CancellationTokenSource _cts;

    public TaskRunnerService(TorsaVel.Classes.AppTask appTask, ILogger<TaskRunnerService> logger, TorsaVel.Classes.AppState appState)
    {
        _appTask = appTask;
        _logger = logger;
        _appState = appState;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // A start ends the loop before it; only PRO and ELITE (not FREE, nor signed out) run one.
        _cts?.Cancel();
        if (_appState.UserLevel is not (TorsaVel.Classes.AppState.MembershipLevel.PRO or TorsaVel.Classes.AppState.MembershipLevel.ELITE))
        {
            _logger.LogInformation("TaskRunnerService will not start in FREE version.");
            return Task.CompletedTask;
        }

        _logger.LogInformation("TaskRunnerService is starting.");
        // Linking lets either the host's token or a later cancel of _cts stop the loop.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _timer = new PeriodicTimer(TimeSpan.FromMinutes(5)); // Set the timer interval
        // This call is not awaited, so StartAsync returns at once. The first run happens now,
        // before any tick.
        RunTasksAsync(_cts.Token);
        return Task.CompletedTask;
    }

    private async Task RunTasksAsync(CancellationToken token)
    {
        var timer = _timer;   // this loop's own timer: a later start replaces the field
        try
        {
            do
            {
                _logger.LogInformation("Executing background tasks.");

                // Trigger the task execution
                try
                {
                    await _appTask.ExecuteTasksAsync(token);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "An error occurred while executing tasks.");
                }
            }
            while (await timer.WaitForNextTickAsync(token));
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("TaskRunnerService has been canceled.");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("TaskRunnerService is stopping.");
        _cts?.Cancel();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Disposing the timer also ends a loop that is still waiting.
        _timer?.Dispose();
        _cts?.Dispose();
    }
}
