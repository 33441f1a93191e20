/*
 * Turns queued pins, repins, hard-drive images, board and user follow tasks, and AI image settings
 * into calls on the Pinterest client, then writes each outcome back through the DBManager together
 * with a report row. Every public entry point first loads the account by id and returns with no
 * write or report when the account's IsAutoPost is false. It then loads the board and changes the
 * task object before or after the network call. One _index field is shared by pin, repin and image
 * posting, so links rotate across all three in call order. AI steps spend _appState.Credits, which
 * each successful AI call lowers by its returned cost.
 */
using TorsaVel.Api;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AISettingsManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowedUserManager;
using static VelvotiaModels.FollowUserManager;
using static VelvotiaModels.HarddriveImageManager;
using static VelvotiaModels.ImageAIManager;
using static VelvotiaModels.PinManager;
using static VelvotiaModels.UnfollowBoardManager;
using static VelvotiaModels.UnfollowUserManager;

namespace TorsaVel.Classes;

/// <summary>
/// Keeps no database handle of its own: each task method receives the DBManager as a parameter and
/// writes only through it.
/// </summary>
public class WorkerPoster
{
    private readonly Pinterest _pinterest;
    private readonly VelvotiaAIApi _velvotiaAI;
    /// <summary>
    /// Shared application state: UserLevel and Credits are read here, and Credits is reduced after
    /// every successful AI call.
    /// </summary>
    private readonly AppState _appState;
    // Rotates through an auto-post's comma-separated links across the posts of this service.
    private int _index;

    public WorkerPoster(Pinterest pinterest, VelvotiaAIApi velvotiaAIApi, AppState appState)
    {
        _pinterest = pinterest;
        _velvotiaAI = velvotiaAIApi;
        _appState = appState;
    }
    #region Pin and RePin

    /// <summary>
    /// Routes by pin.Type. A pin of any other type is left untouched, with no database write and no
    /// report.
    /// </summary>
    public async Task PostPin(Pin pin, AutoPost autoPost, DBManager db)
    {
        if (pin.Type == DBGlobals.TaskType.Pin)
        {
            await MakePostPin(pin, autoPost, db);
        }
        else if (pin.Type == DBGlobals.TaskType.RePin)
        {
            await MakePostRePin(pin, autoPost, db);
        }
    }
    /// <summary>
    /// Builds the final title, description and link, optionally rewrites them with AI, then posts.
    /// Posting goes through PostAIGeneratedImage when a new image was generated and through the
    /// private PostPin otherwise.
    /// </summary>
    public async Task MakePostPin(Pin pin, AutoPost autoPost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(pin.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(pin.BoardId);
        // The template title is used only when the pin has none; a null template title becomes an
        // empty string.
        if (string.IsNullOrEmpty(pin.Title))
        {
            pin.Title = autoPost.Title ?? string.Empty;
        }

        // Append description
        var pinDescription = pin.Description ?? "";
        var apDescription = autoPost.Description;
        // Example: pin text "Red shoes" and template "Shop now" give "Red shoes Shop now". When
        // the joined text is over 500 characters, the pin's own text is dropped and the template
        // text is used alone, without any further length check.
        var allDescription = (pinDescription + " " + apDescription).Trim();
        if (allDescription.Length > 500)
        {
            pin.Description = apDescription;
        }
        else
        {
            pin.Description = allDescription;
        }

        if (!string.IsNullOrWhiteSpace(autoPost.Link))
        {
            // Example: "a,b,,c" splits into three entries, a, b and c. With _index at 4, 4 % 3
            // picks b and _index becomes 2. Taking the modulo on read keeps the index in range
            // when a shorter list follows a longer one. Entries are not trimmed, so "a, b" yields
            // " b". A string of only commas yields no entries and an empty link.
            var links = autoPost.Link.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (links.Length > 0)
            {
                pin.Link = links[_index % links.Length];
                _index = (_index + 1) % links.Length;
            }
            else
            {
                pin.Link = string.Empty;
            }
        }
        else
        {
            pin.Link = string.Empty;
        }
        //if enable AI
        if (_appState.UserLevel == AppState.MembershipLevel.PRO)
            if (_appState.Credits > 250)
            {
                // Reached only for PRO members with more than 250 credits. The settings are looked
                // up by account, board and the PinAI task type, and null means no AI step. The
                // credit check happens once, so the three costs below can take the balance under
                // 250 within a single pin.
                var aiSettings = db.AISettingsMgr.Get(account.Id, board.Id, DBGlobals.TaskType.PinAI);
                if (aiSettings is not null)
                {
                    if (aiSettings.IsWriteTitle)
                    {
                        // A failed rewrite leaves the text as it was and spends nothing. A
                        // successful one is saved at once, so it survives even if a later step
                        // fails.
                        var (success, title, cost) = await _velvotiaAI.ReWriteTitle(pin.Title, aiSettings.TextAIModel);
                        if (success)
                        {
                            _appState.Credits -= cost;
                            pin.Title = title;
                            db.PinMgr.UpdatePin(pin);
                        }
                    }
                    if (aiSettings.IsWriteDes)
                    {
                        var (success, description, cost) = await _velvotiaAI.ReWriteDescription(pin.Description, aiSettings.TextAIModel);
                        if (success)
                        {
                            _appState.Credits -= cost;
                            pin.Description = description;
                            db.PinMgr.UpdatePin(pin);
                        }
                    }
                    if (aiSettings.IsGenerateImg)
                    {
                        // On success the pin's ImageUrl is replaced and the pin is posted as an AI
                        // image. The return then skips the ordinary post. On failure, control
                        // falls through to the ordinary post, using whatever title and description
                        // rewrites already succeeded.
                        var (success, image, cost) = await _velvotiaAI.AnalyzeAndCreateUniqueImage(pin.ImageUrl, aiSettings.ImageRatio, aiSettings.ImageStyle, aiSettings.ImageAIModel);
                        if (success)
                        {
                            _appState.Credits -= cost;
                            pin.ImageUrl = image;
                            db.PinMgr.UpdatePin(pin);
                            await PostAIGeneratedImage(pin, account, board, aiSettings, db);
                            return;
                        }
                    }
                }
            }
        // Reached when the account is not PRO, has 250 credits or fewer, has no AI settings, has
        // image generation off, or image generation failed.
        await PostPin(pin, account, board, db);
    }
    /// <summary>
    /// Posts the pin's fields through the image-upload call instead of the pin call, and reports
    /// under the PinAI type. IsHide is set before the call, so the pin stays hidden even when
    /// posting fails. On failure IsPosted keeps its earlier value.
    /// </summary>
    async Task PostAIGeneratedImage(Pin pin, Account account, Board board, AISettings aiSettings, DBManager db)
    {
        pin.IsHide = true;
        var (isPosted, result) = await _pinterest.PostImage(pin.Title, pin.Description, pin.Link, pin.ImageUrl, account, board);
        if (isPosted)
        {
            pin.IsPosted = true;
            pin.PostedOn = DateTime.Now;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PinAI, false, pin.Id);
        }
        else
        {
            pin.IsError = true;
            pin.ErrorName = result;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PinAI, true, pin.Id);
        }
    }
    /// <summary>
    /// Private overload told apart from the public PostPin by its parameter list. It handles
    /// success and failure the same way as PostAIGeneratedImage, but reports under the Pin type.
    /// </summary>
    async Task PostPin(Pin pin, Account account, Board board, DBManager db)
    {
        pin.IsHide = true;
        var (isPosted, result) = await _pinterest.PostPin(pin, account, board);
        if (isPosted)
        {
            pin.IsPosted = true;
            pin.PostedOn = DateTime.Now;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.Pin, false, pin.Id);
        }
        else
        {
            pin.IsError = true;
            pin.ErrorName = result;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.Pin, true, pin.Id);
        }
    }
    /// <summary>
    /// Uses the same description merge and link rotation as MakePostPin, but has no title fallback
    /// and no AI step. The pin is marked posted and hidden before the call; a failure clears
    /// IsPosted again but leaves it hidden.
    /// </summary>
    public async Task MakePostRePin(Pin pin, AutoPost autopost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(pin.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(pin.BoardId);


        // Append Description
        var pinDescription = pin.Description ?? "";
        var apDescription = autopost.Description;
        var allDescription = (pinDescription + " " + apDescription).Trim();
        if (allDescription.Length > 500)
        {
            pin.Description = apDescription;
        }
        else
        {
            pin.Description = allDescription;
        }

        if (!string.IsNullOrWhiteSpace(autopost.Link))
        {
            var links = autopost.Link.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (links.Length > 0)
            {
                pin.Link = links[_index % links.Length];
                _index = (_index + 1) % links.Length;
            }
            else
            {
                pin.Link = string.Empty;
            }
        }
        else
        {
            pin.Link = string.Empty;
        }


        pin.PostedOn = DateTime.Now;
        pin.IsPosted = true;
        pin.IsHide = true;
        // The type is forced to RePin whatever the pin held, so the saved row is always recorded
        // as a repin.
        pin.Type = DBGlobals.TaskType.RePin;
        //result success post, if false result come with error message
        var (isPosted, result) = await _pinterest.PostRepin(pin, account, board);

        if (isPosted)
        {
            // On success the client's result text is stored as the redirect link and is also used
            // as the report text.
            pin.RedirectLink = result;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.RePin, false, pin.Id);
        }
        else
        {
            pin.IsError = true;
            pin.ErrorName = result;
            pin.IsPosted = false;
            db.PinMgr.UpdatePin(pin);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + account.LastName, board.BoardName, DBGlobals.TaskType.RePin, true, pin.Id);
        }
    }
    #endregion


    #region image
    /// <summary>
    /// Posts a stored hard-drive image. The rotated link goes into RedirectLink, which is the link
    /// sent to Pinterest. On success RedirectLink is then overwritten with the client's result, so
    /// the saved row holds the returned text rather than the chosen link.
    /// </summary>
    public async Task PostImage(HarddriveImage image, AutoPost autoPost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(image.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(image.BoardId);
        if (!string.IsNullOrWhiteSpace(autoPost.Link))
        {
            var links = autoPost.Link.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (links.Length > 0)
            {
                image.RedirectLink = links[_index % links.Length];
                _index = (_index + 1) % links.Length;
            }
            else
            {
                image.RedirectLink = string.Empty;
            }
        }
        else
        {
            image.RedirectLink = string.Empty;
        }
        // The template description joins the image's own, as PinNowImage joins them.
        var description = $"{image.Description} {autoPost.Description}".Trim();
        // When the joined text is over 500 characters, the template description alone is kept.
        image.Description = description.Length > 500 ? autoPost.Description : description;
        image.PostedOn = DateTime.Now;
        // Marked posted and hidden before the call. Only IsPosted is reset on failure, so a failed
        // image stays hidden.
        image.IsPosted = true;
        image.IsHide = true;
        var (isPosted, result) = await _pinterest.PostImage(image.Title, image.Description, image.RedirectLink, image.ImageUrl, account, board);
        if (isPosted)
        {
            image.RedirectLink = result;
            db.HarddriveImageMgr.UpdateImage(image);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.Harddrive, false, image.Id);
        }
        else
        {
            image.IsError = true;
            image.ErrorName = result;
            image.IsPosted = false;
            db.HarddriveImageMgr.UpdateImage(image);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.Harddrive, true, image.Id);
        }
    }
    #endregion

    #region Follow and Unfollow Board
    /// <summary>
    /// The finally block writes the follow-board row and one report on every path: success, a
    /// failed result, or an exception from FollowBoardAsync. Exceptions from the account or board
    /// lookups happen before the try and are not caught here. After an exception IsHide keeps its
    /// old value, because it is set only once the call returns.
    /// </summary>
    public async Task FollowBoard(FollowBoard followBoard, AutoPost autoPost, DBManager db)
    {
        bool isError = false;
        string resultOutput = string.Empty;
        var account = db.AccountMgr.GetAccountById(followBoard.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(followBoard.BoardId);
        try
        {
            var (isPosted, result) = await _pinterest.FollowBoardAsync(account, followBoard);
            followBoard.IsHide = true;
            resultOutput = result;
            if (isPosted)
            {
                followBoard.PostedOn = DateTime.Now;
                followBoard.IsPosted = true;


                // A successful follow queues a matching UnfollowBoard entry. CreatedDate is the
                // follow row's CollectedOn as text, while the new entry's own CollectedOn is the
                // current time.
                UnfollowBoard unfollowBoard = new UnfollowBoard()
                {
                    AccountId = account.Id,
                    Name = followBoard.BoardName,
                    CreatorUrl = followBoard.url,
                    UnfollowBoardId = followBoard.FollowBoardId,
                    CreatorFirstName = followBoard.CreatorName,
                    ImageThumbnail = followBoard.ImageThumbnail,
                    PinCount = followBoard.PinCount,
                    Privacy = followBoard.Privacy,
                    CreatedDate = followBoard.CollectedOn.ToString(),
                    CreatorUserName = followBoard.CreatorUsername,
                    Type = DBGlobals.TaskType.UnFollowBoard,
                    CollectedOn = DateTime.Now,
                    IsHide = false,
                    BoardId = followBoard.BoardId,
                    Url = followBoard.url,
                };
                db.UnfollowBoardMgr.SaveUnfollowBoard(unfollowBoard);
                // Returning from inside try still runs the finally block, so the row update and
                // report happen before the method ends.
                return;
            }
            else
            {
                followBoard.IsError = true;
                followBoard.ErrorName = result;
                isError = true;
                return;
            }
        }
        catch (Exception ex)
        {
            followBoard.IsError = true;
            followBoard.ErrorName = ex.Message;
            resultOutput = ex.Message;
            isError = true;
            return;
        }
        finally
        {
            db.FollowBoardMgr.UpdateFollowBoard(followBoard);
            db.ReportMgr.SaveReport(resultOutput, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.FollowBoard, isError, followBoard.Id);
        }
    }
    /// <summary>
    /// Takes a FollowBoard row and unfollows by its FollowBoardId. The row is marked posted and
    /// hidden before the call. On failure IsPosted is reset but the row stays hidden.
    /// </summary>
    public async Task UnfollowBoard(FollowBoard followedBoard, AutoPost autoPost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(followedBoard.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(followedBoard.BoardId);
        followedBoard.PostedOn = DateTime.Now;
        followedBoard.IsPosted = true;
        followedBoard.IsHide = true;
        var (isPosted, result) = await _pinterest.UnFollowBoard(account, followedBoard.FollowBoardId);
        if (isPosted)
        {
            // Posted but no longer hidden: GetBoardToUnfollow, which takes posted and hidden
            // rows, does not pick an unfollowed board again.
            followedBoard.IsHide = false;
            db.FollowBoardMgr.UpdateFollowBoard(followedBoard);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.UnFollowBoard, false, followedBoard.Id);
        }
        else
        {
            followedBoard.IsError = true;
            followedBoard.ErrorName = result;
            followedBoard.IsPosted = false;
            db.FollowBoardMgr.UpdateFollowBoard(followedBoard);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.UnFollowBoard, true, followedBoard.Id);
        }
    }
    #endregion

    #region FollowAndUnfollow
    /// <summary>
    /// On success the FollowUser row is saved with IsPosted true. Next a FollowedUser record is
    /// added with all three dates set to now, and then an UnfollowUser entry is queued.
    /// </summary>
    public async Task FollowUser(FollowUser user, AutoPost autoPost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(user.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(user.BoardId);
        user.IsPosted = true;
        user.PostedOn = DateTime.Now;
        var (isPosted, result) = await _pinterest.FollowUserAsync(account, user);
        if (isPosted)
        {
            db.FollowUserMgr.UpdateFollowUser(user);

            FollowedUser saveFollowedUser = new FollowedUser()
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                FullName = user.FullName,
                Username = user.UserName,
                AccountId = account.Id,
                Gender = user.Gender,
                BoardId = user.BoardId,
                LastUpdated = DateTime.Now,
                NextUpdatedOn = DateTime.Now,
                FollowedDate = DateTime.Now,
                UserId = user.UserId,
            };
            db.FollowedUserMgr.SaveFollowedUserDetails(saveFollowedUser);
            // These flags change only the object in memory after its last save. They make the
            // queued UnfollowUser start as not posted and not hidden, while the stored FollowUser
            // row keeps IsPosted true.
            user.IsPosted = false;
            user.IsHide = false;
            // The unfollow entry reuses the FollowUser's Id, and the board count is stored as a
            // string.
            var unfollowUser = new UnfollowUser()
            {
                Id = user.Id,
                FirstName = user.FirstName,
                LastName = user.LastName,
                BoardId = user.BoardId,
                AccountId = account.Id,
                ImageSmallUrl = user.ImageSmallUrl,
                IsPosted = user.IsPosted,
                PostedOn = user.PostedOn,
                IsError = user.IsError,
                ErrorName = user.ErrorName,
                IsHide = user.IsHide,
                CollectedOn = user.CollectedOn,
                UserId = user.UserId,
                UserName = user.UserName,
                Url = user.Url,
                PinsCount = user.PinsCount,
                FollowersCount = user.FollowersCount,
                BoardsCount = user.BoardCount.ToString(),
                Type = user.Type,
            };
            db.UnfollowUserMgr.SaveUnFollowUsers(unfollowUser, account.Id);

            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.FollowUser, false, user.Id);
        }
        else
        {
            user.IsError = true;
            user.ErrorName = result;
            // IsPosted was set to true before the call, so it is reset here before the failed row
            // is saved.
            user.IsPosted = false;
            db.FollowUserMgr.UpdateFollowUser(user);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + account.LastName, board.BoardName, DBGlobals.TaskType.FollowUser, true, user.Id);
        }
    }
    /// <summary>
    /// Unfollows by the user's UserId. On success the row is saved as posted and hidden. On failure
    /// IsPosted is reset but IsHide stays true.
    /// </summary>
    public async Task UnfollowUser(FollowUser user, AutoPost autoPost, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(user.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(user.BoardId);
        user.PostedOn = DateTime.Now;
        user.IsPosted = true;
        user.IsHide = true;
        var (isPosted, result) = await _pinterest.UnFollowUserAsync(account, user.UserId);
        if (isPosted)
        {
            db.FollowUserMgr.UpdateFollowUser(user);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.UnFollowUser, false, user.Id);
        }
        else
        {
            user.IsError = true;
            user.ErrorName = result;
            user.IsPosted = false;
            db.FollowUserMgr.UpdateFollowUser(user);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.UnFollowUser, true, user.Id);
        }
    }
    #endregion

    #region AI
    /// <summary>
    /// Unlike MakePostPin, this path checks neither membership level nor credit balance before
    /// generating. When generation fails, nothing is posted and no report is written.
    /// </summary>
    public async Task GenAndPostImageAI(AISettings aiSettings, DBManager db)
    {
        var account = db.AccountMgr.GetAccountById(aiSettings.AccountId);
        if (!account.IsAutoPost)
        {
            return;
        }
        var board = db.BoardMgr.GetBoardById(aiSettings.BoardId);
        var (isGenerated, imageAI) = await GenerateImage(aiSettings, db);
        if (isGenerated)
        {
            await PostImageAI(imageAI, account, board, db);
        }
    }

    /// <summary>
    /// Posts the generated file from ImagePath with the settings' WebsiteLink as the link. The row
    /// is marked posted and hidden first, and only IsPosted is reset on failure.
    /// </summary>
    async Task PostImageAI(ImageAI imageAI, Account account, Board board, DBManager db)
    {
        imageAI.PostedOn = DateTime.Now;
        imageAI.IsPosted = true;
        imageAI.IsHide = true;
        var (isPosted, result) = await _pinterest.PostImage(imageAI.Title, imageAI.Description, imageAI.WebsiteLink, imageAI.ImagePath, account, board);
        if (isPosted)
        {
            db.ImageAIMgr.UpdateImageAI(imageAI);
            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.TaskAI, false, imageAI.Id);
        }
        else
        {
            imageAI.IsError = true;
            imageAI.ErrorMessage = result;
            imageAI.IsPosted = false;
            db.ImageAIMgr.UpdateImageAI(imageAI);

            db.ReportMgr.SaveReport(result, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.TaskAI, true, imageAI.Id);
        }
    }

    /// <summary>
    /// Picks one topic, asks the AI client for an image with title and description, deducts the
    /// cost and saves a new unposted ImageAI row. The row is saved before posting, so it exists
    /// even if posting later fails. On failure it returns false with an empty ImageAI, and nothing
    /// is saved or charged.
    /// </summary>
    async Task<(bool, ImageAI)> GenerateImage(AISettings aiSettings, DBManager db)
    {
        // Entries are neither trimmed nor filtered. For example, "cats,,dogs" gives three topics,
        // one of them empty.
        var topics = aiSettings.ImageTopics.Split(',').ToList();
        var topic = GetRandomTopic(topics);
        var (isGenerated, path, title, desc, cost) = await _velvotiaAI.GenImageWithTitleDesc(topic, aiSettings.ImageStyle, aiSettings.ImageRatio, aiSettings.TextAIModel, aiSettings.ImageAIModel);
        if (isGenerated)
        {
            _appState.Credits -= cost;

            var imageAI = new ImageAI()
            {
                AISettingsId = aiSettings.Id,
                Title = title,
                Description = desc,
                ImagePath = path,
                Cost = cost,
                IsAutoPost = aiSettings.IsAutoPost,
                WebsiteLink = aiSettings.WebsiteLink,
                IsPosted = false,
                IsHide = false,
                IsError = false,
                ErrorMessage = string.Empty,
                CreatedOn = DateTime.Now,
                PostedOn = DateTime.Now,
                Type = DBGlobals.TaskType.TaskAI
            };
            db.ImageAIMgr.SaveImageAI(imageAI);
            return (true, imageAI);
        }
        return (false, new ImageAI());
    }
    /// <summary>
    /// Random.Next(count) returns a value from 0 to count - 1. Splitting a string always yields at
    /// least one element, so the list is never empty here. A new Random is created on each call.
    /// </summary>
    string GetRandomTopic(List<string> topics)
    {
        var random = new Random();
        var index = random.Next(topics.Count);
        return topics[index];
    }
    #endregion
}
