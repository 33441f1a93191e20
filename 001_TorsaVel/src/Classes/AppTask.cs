/*
 * Runs one pass of background automation over the database: auto-post rules, AI image-generation
 * settings and scheduled pins. ExecuteTasksAsync starts the three passes together and waits for
 * all of them. Each pass reads work from DBManager, awaits WorkerPoster on a thread-pool task for
 * one item at a time, and then writes the next run time back to the rule. IsTaskRunning is exposed
 * for the duration of a pass, and any exception is logged rather than rethrown. AppState is used
 * only to read the credit balance and to show the low-credit popup.
 */
using Microsoft.Extensions.Logging;
using VelvotiaModels;
using AutoPostDBMgr = VelvotiaModels.AutoPostManager;
using PinDBMgr = VelvotiaModels.PinManager;
using HarddriveImageDBMgr = VelvotiaModels.HarddriveImageManager;
using FollowBoardDBMgr = VelvotiaModels.FollowBoardManager;
using FollowUserDBMgr = VelvotiaModels.FollowUserManager;

namespace TorsaVel.Classes
{
    public class AppTask
    {
        private readonly ILogger<AppTask> _logger;
        private readonly DBManager _db;
        private readonly WorkerPoster _worker;
        private readonly AppState _appState;
        /// <summary>
        /// True from the start of ExecuteTasksAsync until its finally block, whether the pass
        /// succeeds, fails or is cancelled.
        /// </summary>
        public bool IsTaskRunning { get; private set; } = false;

        public AppTask(ILogger<AppTask> logger, DBManager db, WorkerPoster workerPoster, AppState appState)
        {
            _logger = logger;
            // Only db is null-checked; the logger, worker and app state are stored as given.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _worker = workerPoster;
            _appState = appState;
        }

        public async Task ExecuteTasksAsync(CancellationToken cancellationToken)
        {
            try
            {
                IsTaskRunning = true;
                _logger.LogInformation("Starting task execution.");

                // Each method runs synchronously until its first await, so the database reads at
                // their start happen in order on the calling thread before Task.WhenAll is
                // reached.
                Task[] taskArray = [
                    AssignPostingAsync(cancellationToken),
                    AssignPostingImageAI(cancellationToken),
                    AssignScheduledPostingAsync(cancellationToken)
                ];

                // WhenAll waits for all three passes even if one faults; awaiting it rethrows only
                // the first exception, so only that one reaches the log below. A cancellation is
                // caught and logged as an error in the same way.
                await Task.WhenAll(taskArray);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred during task execution.");
            }
            finally
            {
                IsTaskRunning = false;
                _logger.LogInformation("Task execution completed.");
            }
        }

        private async Task AssignPostingAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Executing posting tasks.");

            // A null or empty list leaves this pass with nothing to do beyond the log line above.
            List<AutoPostDBMgr.AutoPost>? autoPosts = _db.AutoPostMgr.GetAutoPosts();

            if (autoPosts is not null and { Count: > 0 })
            {
                foreach (AutoPostDBMgr.AutoPost autoPost in autoPosts)
                {
                    // Post and Repost share one handler, and the rule's Type is passed into the
                    // pin lookup.
                    switch (autoPost.Type)
                    {
                        case DBGlobals.TaskType.Post:
                        case DBGlobals.TaskType.Repost:
                            // Rules are awaited one after another, so a slow worker call delays
                            // every later rule in this pass.
                            await PostQueuedPin(autoPost, cancellationToken);
                            break;
                        case DBGlobals.TaskType.PostImage:
                            await PostUploadedImage(autoPost, cancellationToken);
                            break;
                        case DBGlobals.TaskType.FollowBoard:
                            await PostQueuedFollowBoard(autoPost, cancellationToken);
                            break;
                        case DBGlobals.TaskType.UnFollowBoard:
                            await PostQueuedUnfollowBoard(autoPost, cancellationToken);
                            break;
                        case DBGlobals.TaskType.FollowUser:
                            await PostQueuedFollowUser(autoPost, cancellationToken);
                            break;
                        case DBGlobals.TaskType.UnFollowUser:
                            await PostQueuedUnfollowUser(autoPost, cancellationToken);
                            break;
                        default:
                            _logger.LogWarning("Unknown task type: {TaskType}", autoPost.Type);
                            break;
                    }
                }
            }
        }

        private async Task PostQueuedPin(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            PinDBMgr.Pin? unpostedPin = _db.PinMgr.GetUnpostedPin(autoPost.BoardId, autoPost.Type);

            if (unpostedPin is not null)
            {
                // The token only stops the work if it is already cancelled before Task.Run starts
                // it; PostPin itself is not given the token.
                await Task.Run(async () =>
                {
                    await _worker.PostPin(unpostedPin, autoPost, _db);
                }, cancellationToken);
                // The rule is rescheduled only after the worker finishes without throwing. An
                // exception skips this line and all remaining rules, and a rule with no pin is not
                // rescheduled, so it is tried again on the next pass.
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No unposted pin found for board ID: {BoardId}", autoPost.BoardId);
        }

        private async Task PostUploadedImage(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            HarddriveImageDBMgr.HarddriveImage? unpostedImage = _db.HarddriveImageMgr.GetUnpostedImage(autoPost.BoardId, autoPost.Type);

            if (unpostedImage is not null)
            {
                await Task.Run(async () =>
                {
                    await _worker.PostImage(unpostedImage, autoPost, _db);
                }, cancellationToken);
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No unposted image found for board ID: {BoardId}", autoPost.BoardId);
        }

        private async Task PostQueuedFollowBoard(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            // Follow-board work is looked up by the rule's account, not by its board.
            FollowBoardDBMgr.FollowBoard? unpostedFollowBoard = _db.FollowBoardMgr.GetUnpostedFollowBoard(autoPost.AccountId, autoPost.Type);

            if (unpostedFollowBoard is not null)
            {
                await Task.Run(async () =>
                {
                    await _worker.FollowBoard(unpostedFollowBoard, autoPost, _db);
                }, cancellationToken);
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No unposted follow board found for board ID: {BoardId}", autoPost.BoardId);

        }

        private async Task PostQueuedUnfollowBoard(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            // The boards to unfollow are followed FollowBoard rows, which carry the follow type.
            FollowBoardDBMgr.FollowBoard? boardToUnfollow = _db.FollowBoardMgr.GetBoardToUnfollow(autoPost.AccountId, autoPost.CertainTime, DBGlobals.TaskType.FollowBoard);
            if (boardToUnfollow is not null)
            {
                await Task.Run(async () =>
                {
                    await _worker.UnfollowBoard(boardToUnfollow, autoPost, _db);
                }, cancellationToken);
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No board found for account ID: {AccountId} to unfollow", autoPost.AccountId);
        }

        private async Task PostQueuedFollowUser(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            FollowUserDBMgr.FollowUser? unpostedFollowUser = _db.FollowUserMgr.GetUnpostedFollowUser(autoPost.AccountId, autoPost.Type);

            if (unpostedFollowUser is not null)
            {
                await Task.Run(async () =>
                {
                    await _worker.FollowUser(unpostedFollowUser, autoPost, _db);
                }, cancellationToken);
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No user found for BoardId ID: {BoardId}", autoPost.BoardId);
        }

        private async Task PostQueuedUnfollowUser(AutoPostDBMgr.AutoPost autoPost, CancellationToken cancellationToken)
        {
            // The users to unfollow are followed FollowUser rows, which carry the follow type.
            FollowUserDBMgr.FollowUser? userToUnfollow = _db.FollowUserMgr.GetUserToUnfollow(autoPost.AccountId, autoPost.CertainTime, DBGlobals.TaskType.FollowUser);

            if (userToUnfollow is not null)
            {
                await Task.Run(async () =>
                {
                    await _worker.UnfollowUser(userToUnfollow, autoPost, _db);
                }, cancellationToken);
                UpdateAutoPost(autoPost);
            }
            else
                _logger.LogWarning("No user found for account ID: {AccountId} to unfollow", autoPost.AccountId);
        }

        private void UpdateAutoPost(AutoPostDBMgr.AutoPost autoPost)
        {
            // The gap is in minutes because it is passed to AddMinutes. For example, a random
            // value of 45 at 10:00 gives a NextUpdatedOn of 10:45. DateTime.Now is read twice, so
            // LastUpdatedOn can be a little later than the base of NextUpdatedOn.
            var randomInterval = Globals.GetRandomTime(autoPost.MinimumGap, autoPost.MaximumGap);
            autoPost.NextUpdatedOn = DateTime.Now.AddMinutes(randomInterval);
            autoPost.LastUpdatedOn = DateTime.Now;
            // The AutoPost object passed in is changed in place and then saved.
            _db.AutoPostMgr.UpdateAutoPost(autoPost);
        }

        private async Task AssignScheduledPostingAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Executing scheduled posting tasks.");

            var scheduledPosts = _db.PinMgr.GetScheduledPinForPost();

            if (scheduledPosts is not null and { Count: > 0 })
            {
                foreach (PinDBMgr.Pin post in scheduledPosts)
                {
                    // Only pins whose ScheduleFor is strictly before now are posted; later ones
                    // stay in the list for a future pass.
                    if (post.ScheduleFor < DateTime.Now)
                    {
                        // Without a rule for the board an empty one is passed, as PinSchedule's
                        // post-now does. No auto-post row is rescheduled on this path.
                        AutoPostDBMgr.AutoPost autoPost = _db.AutoPostMgr.GetAutoPost(post.BoardId, post.AccountId, post.Type) ?? new AutoPostDBMgr.AutoPost();

                        await Task.Run(async () =>
                        {
                            await _worker.PostPin(post, autoPost, _db);
                        }, cancellationToken);
                    }
                }
            }
        }

        private async Task AssignPostingImageAI(CancellationToken cancellationToken)
        {
            List<AISettingsManager.AISettings>? aiSettingsList = _db.AISettingsMgr.GetAISettings();

            if (aiSettingsList is not null && aiSettingsList.Any())
            {
                // The balance is checked once per pass, before any generation. At 249 the AI
                // settings are turned off, the popup is shown and nothing runs; at exactly 250 the
                // loop proceeds, and credits are not checked again between generations.
                if(_appState.Credits < 250)
                {
                    _db.AISettingsMgr.TurnOffAI();
                    _appState.ShowCreditPopup("Oops, AI features are currently disabled due to low credits. Please top up to ensure seamless generation and posting of pins using AI.");
                    return;
                }

                foreach (AISettingsManager.AISettings? aiSettings in aiSettingsList)
                {
                    // A setting is due when NextUpdatedOn is at or before now, which includes the
                    // current moment, unlike the strict comparison used for scheduled pins.
                    if (aiSettings.NextUpdatedOn <= DateTime.Now)
                    {
                        await Task.Run(async () =>
                        {
                            await _worker.GenAndPostImageAI(aiSettings, _db);
                        }, cancellationToken);
                        // Rescheduling happens only after generation completes; a worker exception
                        // ends the loop and leaves this setting due again.
                        SetNextAIUpdate(aiSettings);
                    }
                }
            }
            else
                _logger.LogWarning("No AI task found");
        }

        private void SetNextAIUpdate(AISettingsManager.AISettings aiSettings)
        {
            // MinGap and MaxGap are minutes, the same scheme UpdateAutoPost uses for auto-post
            // rules.
            int randomInterval = Globals.GetRandomTime(aiSettings.MinGap, aiSettings.MaxGap);
            aiSettings.NextUpdatedOn = DateTime.Now.AddMinutes(randomInterval);
            aiSettings.LastUpdatedOn = DateTime.Now;
            _db.AISettingsMgr.UpdateAISettings(aiSettings);
        }
    }
}
