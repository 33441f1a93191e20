/*
 * Shows the selected account's queued users to follow as a paged list and lets the user follow
 * one, refresh its Pinterest counts, or hide it after a confirmation dialog. LoadQueuedFollowUsers
 * is the single reload path: it reads the queue from the database into QueuedFollowUsers, clamps
 * CurrentPage and rebuilds PagedFollowUsers, the slice that BuildRenderTree draws. Every action
 * that changes stored rows calls it afterwards, and so does the OnClearRecords event from
 * NavigationService. The markup is built by hand in BuildRenderTree, including the pager and a
 * delete dialog whose keyboard handling relies on the element reference captured there.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;

namespace TorsaVel.Views.Pages.FollowUser;

public class FlwUsersPending : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Full queue for the selected account, as returned by the last LoadQueuedFollowUsers call; the
    /// pager and the "Showing x to y of z" label count against this list.
    /// </summary>
    public List<FollowUserManager.FollowUser> QueuedFollowUsers { get; set; } = [];
    /// <summary>
    /// Current page's slice of QueuedFollowUsers, rebuilt by UpdatePagedData whenever the list, the
    /// page or the page size changes; only these rows are rendered.
    /// </summary>
    public List<FollowUserManager.FollowUser> PagedFollowUsers { get; set; } = [];

    FollowUserManager.FollowUser _FollowUserToDelete;
    /// <summary>
    /// Filled by AddElementReferenceCapture on the delete dialog's root div during rendering, and
    /// stays null until that element has rendered once.
    /// </summary>
    public ElementReference? _deleteFollowUserModalRef;

    [Inject] Updater Updater { get; set; }
    [Inject] HttpClient HttpClient { get; set; }
    [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; }
    [Inject] Pinterest Pinterest { get; set; }
    [Inject] LoginMgr LoginMgr { get; set; }
    [Inject] AppState AppState { get; set; }
    [Inject] LoadingService LoadService { get; set; }
    [Inject] TaskRunnerService TaskRunnerService { get; set; }
    [Inject] CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
    [Inject] NavigationService NavService { get; set; }
    [Inject] AccountService AccService { get; set; }
    [Inject] NavigationManager Navigator { get; set; }
    [Inject] InvokeService InvokeService { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    [Inject] DBManager Db { get; set; }

    /// <summary>
    /// User the open delete dialog acts on; it starts as an empty instance and is reset to null
    /// after the dialog is confirmed or cancelled.
    /// </summary>
    FollowUserManager.FollowUser _selectedFollowUser = new();
    private int CurrentPage = 1;
    /// <summary>
    /// Rows per page, 50 unless the PageSize setter changes it.
    /// </summary>
    private int _pageSize = 50;
    /// <summary>
    /// Setting a new size jumps back to page 1 and re-slices at once, so the current page can never
    /// point past the end of the new page count.
    /// </summary>
    private int PageSize
    {
        get => _pageSize;
        set
        {
            _pageSize = value;
            CurrentPage = 1;
            UpdatePagedData();
        }
    }
    /// <summary>
    /// Rounds up so a partial last page still counts: 120 users at 50 per page give ceil(2.4) = 3
    /// pages; an empty queue gives 0.
    /// </summary>
    private int TotalPages
        => (int)Math.Ceiling((double)QueuedFollowUsers.Count / PageSize);

    protected override void OnInitialized()
    {
        // Subscribed here and removed again in DisposeAsync, so NavigationService does not keep
        // calling into a disposed component.
        NavService.OnClearRecords += NavService_OnUpdatePage;
        LoadQueuedFollowUsers();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Initialize tooltips after component renders
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    /// <summary>
    /// Runs on the OnClearRecords event; StateHasChanged is needed because this is not a UI event
    /// callback, so Blazor would not re-render on its own.
    /// </summary>
    void NavService_OnUpdatePage()
    {
        LoadQueuedFollowUsers();
        StateHasChanged();
    }

    /// <summary>
    /// Reads the queue for the selected account and the FollowUserFromFollowUser task type,
    /// publishes its size on Globals.TotalCounts and tells NavigationService that a page changed so
    /// that other components can refresh their counts.
    /// </summary>
    private void LoadQueuedFollowUsers()
    {
        QueuedFollowUsers = Db.FollowUserMgr.GetQueuedFollowUsers(AccService.SelectedAccount.Id, DBGlobals.TaskType.FollowUserFromFollowUser);
        Globals.TotalCounts = QueuedFollowUsers.Count;
        // Keeps the page in range after rows disappear: on page 3 with 120 users, hiding 21 leaves
        // 99 rows, which is 2 pages, so CurrentPage becomes 2. With no rows TotalPages is 0, the
        // page is left alone and the slice comes out empty.
        if (CurrentPage > TotalPages && TotalPages > 0)
            CurrentPage = TotalPages;
        UpdatePagedData();
        NavService.NotifyPageChange(); // Refresh counts across components
    }
    /// <summary>
    /// Opens the user's profile in the system's default handler; a blank or whitespace name returns
    /// without doing anything.
    /// </summary>
    public void OpenPinterestUser(string username)
    {
        if (string.IsNullOrWhiteSpace(username))
            return;

        // The name is escaped, so characters such as spaces or slashes become a single path
        // segment instead of breaking the URL.
        var pinterestUrl = $"https://www.pinterest.com/{Uri.EscapeDataString(username)}/";

        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo(pinterestUrl)
            {
                UseShellExecute = true // Required for opening URLs via default browser
            });
    }
    /// <summary>
    /// Follows one queued user on Pinterest and records the outcome in several tables. On success
    /// it updates the queue row, saves a followed-user record and an unfollow record, writes a
    /// report and reloads. On failure it stores the error on the queue row, writes an error report
    /// and shows the error text.
    /// </summary>
    async Task FollowNow(FollowUserManager.FollowUser followUser)
    {
        // Checks the "followUser" feature allowance for one action before any state changes; when
        // it is refused, only the upgrade popup is shown.
        bool isAllowed = await Globals.IsFeatureAllowed("followUser", 1, AppState, Db);

        if (!isAllowed)
        {
            AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
            return;
        }

        // The row is marked posted with the current time before the network call, so a successful
        // update below persists IsPosted true and PostedOn.
        followUser.IsPosted = true;
        followUser.PostedOn = DateTime.Now;

        bool isFollowed = false;
        string error = null;

        LoadService.ShowWait(Globals.Lang.Term("followUser.alert-followingUser"), Globals.Lang.Term("followUser.alert-pleaseWait"), false);
        (isFollowed, error) = await Pinterest.FollowUserAsync(AccService.SelectedAccount, followUser);


        // Success path; the order matters because the unfollow record below copies fields from
        // followUser after it has been persisted.
        if (isFollowed)
        {
            Db.FollowUserMgr.UpdateFollowUser(followUser);

            // The followed-user record gets the current time as its last update, next update and
            // follow date, together with the selected account's Id.
            var followedUser = new FollowedUserManager.FollowedUser()
            {
                FirstName = followUser.FirstName,
                LastName = followUser.LastName,
                FullName = followUser.FullName,
                Username = followUser.UserName,
                AccountId = AccService.SelectedAccount.Id,
                Gender = followUser.Gender,
                BoardId = followUser.BoardId,
                LastUpdated = DateTime.Now,
                NextUpdatedOn = DateTime.Now,
                FollowedDate = DateTime.Now,
                UserId = followUser.UserId,
            };
            Db.FollowedUserMgr.SaveFollowedUserDetails(followedUser);

            // Only the in-memory object is reset here, after UpdateFollowUser has already stored
            // IsPosted true, so the unfollow record starts out as not posted and visible while
            // keeping the original PostedOn.
            followUser.IsPosted = false;
            followUser.IsHide = false;
            var unfollowUser = new UnfollowUserManager.UnfollowUser()
            {
                Id = followUser.Id,
                FirstName = followUser.FirstName,
                LastName = followUser.LastName,
                BoardId = followUser.BoardId,
                AccountId = AccService.SelectedAccount.Id,
                ImageSmallUrl = followUser.ImageSmallUrl,

                IsPosted = followUser.IsPosted,
                PostedOn = followUser.PostedOn,
                IsError = followUser.IsError,
                ErrorName = followUser.ErrorName,
                IsHide = followUser.IsHide,
                CollectedOn = followUser.CollectedOn,

                UserId = followUser.UserId,
                UserName = followUser.UserName,
                Url = followUser.Url,
                PinsCount = followUser.PinsCount,
                FollowersCount = followUser.FollowersCount,
                BoardsCount = followUser.BoardCount.ToString(),
                Type = followUser.Type,
            };
            // BoardsCount is a string on the unfollow record, hence the ToString on the integer
            // BoardCount.
            Db.UnfollowUserMgr.SaveUnFollowUsers(unfollowUser, AccService.SelectedAccount.Id);


            // Report entry for the success case: the error flag is false and it points at the new
            // followed-user record, with the account's full name built from the first and last
            // name.
            Db.ReportMgr.SaveReport(error, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.FollowUserFromFollowUser, false, followedUser.Id);

            // Reloading removes the followed user from the visible list if the queue query leaves
            // out posted rows, and it re-clamps the page.
            LoadQueuedFollowUsers();
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-success"), Globals.Lang.Term("followUser.alert-userFollowed"), "success");
        }
        else
        {
            // On failure IsPosted is rolled back to false, so the row stays queued, now flagged
            // with the error text returned by FollowUserAsync.
            followUser.IsError = true;
            followUser.ErrorName = error;
            followUser.IsPosted = false;
            Db.FollowUserMgr.UpdateFollowUser(followUser);

            Db.ReportMgr.SaveReport(error, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id,
                AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, 
                DBGlobals.TaskType.FollowUserFromFollowUser, true, followUser.Id);
            
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-SomethingWentWrong"), $"{error}", "error");
        }

        // Shared by both branches, so the wait overlay opened before the network call is closed
        // once the alert has been shown.
        LoadService.HideWait();
    }
    /// <summary>
    /// Fetches current pins, followers and board counts for one user by name and saves them on the
    /// queue row. Afterwards the list shows numbers in place of "Not Fetched"; on failure the
    /// returned result is shown as the error text and nothing is saved.
    /// </summary>
    async Task FetchInfo(FollowUserManager.FollowUser user)
    {
        LoadService.ShowWait(Globals.Lang.Term("followUser.alert-fatchingUserFromWeb"), Globals.Lang.Term("followUser.alert-pleaseWait"), false);

        var (success, result) = await Pinterest.GetUserInfosAsync(AccService.SelectedAccount, user.UserName);
        if (success)
        {
            user.PinsCount = result.PinsCount;
            user.FollowersCount = result.FollowersCount;
            user.BoardCount = result.BoardCount;

            Db.FollowUserMgr.UpdateFollowUser(user);
            // The reload replaces every list object with fresh database rows, so the page shows
            // what was actually stored.
            LoadQueuedFollowUsers();
        }
        else
        {
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-SomethingWentWrong"), $"{result}", "error");
        }

        LoadService.HideWait();
    }
    /// <summary>
    /// Deletion only hides the row by setting IsHide; the return value of UpdateFollowUser is what
    /// ConfirmDeleteFollowUser treats as success when it is above zero.
    /// </summary>
    int Delete(FollowUserManager.FollowUser followUser)
    {
        followUser.IsHide = true;

        return Db.FollowUserMgr.UpdateFollowUser(followUser);
    }
    /// <summary>
    /// Remembers which user the dialog applies to, opens it, then pauses 50 ms before focusing the
    /// dialog element so its onkeydown handler receives Enter and Escape.
    /// </summary>
    public async Task ShowDeleteFollowUserModal(FollowUserManager.FollowUser user)
    {
        _selectedFollowUser = user;
        await InvokeService.ShowModal("deleteFollowUserModal");
        await Task.Delay(50);
        if (_deleteFollowUserModalRef.HasValue)
        {
            await _deleteFollowUserModalRef.Value.FocusAsync();
        }
    }
    /// <summary>
    /// The dialog is hidden first, whatever the outcome. The null check covers a second
    /// confirmation after _selectedFollowUser was already cleared, for example Enter pressed twice.
    /// </summary>
    async Task ConfirmDeleteFollowUser()
    {
        await InvokeService.HideModal("deleteFollowUserModal");
        if (_selectedFollowUser is null)
            return;

        if (Delete(_selectedFollowUser) > 0)
        {
            LoadQueuedFollowUsers();
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-deleted"), Globals.Lang.Term("followUser.alert-userDeleted"), "success");
        }
        else
        {
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-failedToDeleteUser"), "error");
        }

        // Clearing the selection means a later Enter or Yes does nothing until a delete button
        // opens the dialog again.
        _selectedFollowUser = null;
    }
    async Task CancelDeleteFollowUser()
    {
        await InvokeService.HideModal("deleteFollowUserModal");
        _selectedFollowUser = null;
    }
    /// <summary>
    /// Keyboard shortcuts for the focused dialog: Enter confirms and Escape cancels; every other
    /// key is ignored.
    /// </summary>
    async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await ConfirmDeleteFollowUser();
        }
        else if (e.Key == "Escape")
        {
            await CancelDeleteFollowUser();
        }
    }
    /// <summary>
    /// Zero-based skip from the one-based page: page 2 at 50 per page skips 50 and takes rows 51 to
    /// 100. Take returns fewer rows on the last page.
    /// </summary>
    private void UpdatePagedData()
    {
        PagedFollowUsers = QueuedFollowUsers
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
    }

    /// <summary>
    /// The guard keeps the page at 1 or more even if the button is clicked while it only carries
    /// the disabled class.
    /// </summary>
    private void PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            UpdatePagedData();
        }
    }

    /// <summary>
    /// Stops at TotalPages; with an empty queue TotalPages is 0, so this never advances.
    /// </summary>
    private void NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            UpdatePagedData();
        }
    }

    /// <summary>
    /// Out-of-range page numbers are ignored, which also covers the last-page button when
    /// TotalPages is 0.
    /// </summary>
    private void GoToPage(int page)
    {
        if (page >= 1 && page <= TotalPages)
        {
            CurrentPage = page;
            UpdatePagedData();
        }
    }

    /// <summary>
    /// Removing the handler here pairs with the subscription in OnInitialized.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        NavService.OnClearRecords -= NavService_OnUpdatePage;
        // Clean up tooltips when component is disposed
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    private async Task HideTooltips()
    {
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, and rows inside the loop reuse the same
    /// numbers, as Blazor's diffing expects. Changing or renumbering them changes how existing DOM
    /// is matched on re-render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // One flag decides both between the list and the empty-state picture and whether the pager
        // is drawn at all.
        bool hasUsers = PagedFollowUsers != null && PagedFollowUsers.Any();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid ");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row justify-content-between");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-md-12");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "scroll-sec");
        if (hasUsers)
        {
            foreach (var user in PagedFollowUsers)
            {
                // A count of zero is shown as "Not Fetched", because FetchInfo is what fills these
                // numbers; the followers count below is shown without this substitution.
                string pinsText = user.PinsCount != 0 ? user.PinsCount.ToString() : "Not Fetched";
                string boardsText = user.BoardCount != 0 ? user.BoardCount.ToString() : "Not Fetched";

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "src", user.ImageMediumUrl);
                builder.AddAttribute(14, "class", "search-img mx-auto");
                builder.AddAttribute(15, "alt", "image");
                // The lambda captures the foreach variable, which is a fresh variable on each
                // iteration, so each image opens its own user's profile.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPinterestUser(user.UserName)));
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n                            ");

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "search-result-sec w-100");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "search-result-con");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "mb-1 search-con");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "search-con");
                builder.OpenElement(26, "b");
                builder.AddContent(27, user.UserName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                                    ");

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "mb-2 search-con");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "search-title");
                builder.AddContent(33, Globals.Lang.Term("followUser.pins"));
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                                        ");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "search-con");
                builder.AddContent(37, pinsText);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                                    ");

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "mb-2 search-con");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "search-title");
                builder.AddContent(43, Globals.Lang.Term("followUser.followers"));
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                                        ");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "search-con");
                builder.AddContent(47, user.FollowersCount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(48, "\r\n                                    ");

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "mb-2 search-con");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "search-title");
                builder.AddContent(53, Globals.Lang.Term("followUser.boards"));
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n                                        ");
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "search-con");
                builder.AddContent(57, boardsText);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(58, "\r\n                                    ");

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "mb-2 search-con");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "search-title");
                builder.AddContent(63, Globals.Lang.Term("followUser.collectedOn"));
                builder.CloseElement();
                builder.AddMarkupContent(64, "\r\n                                        ");
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "search-con");
                builder.AddContent(67, user.CollectedOn.ToString("MMM dd yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(68, "\r\n                                ");

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "d-flex gap-2 mt-3 align-items-center flex-wrap");

                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "class", "btn btn-theme-3 btn-width-200");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // Tooltips are hidden first so none stays visible over the list when it changes.
                    _ = HideTooltips();
                    await FollowNow(user);
                }));
                builder.AddAttribute(74, "data-bs-toggle", "tooltip");
                builder.AddAttribute(75, "data-bs-placement", "right");
                builder.AddAttribute(76, "data-bs-title", Globals.Lang.Term("button.followNow"));
                builder.AddMarkupContent(77, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\">");
                builder.AddContent(78, Globals.Lang.Term("button.followNow"));
                builder.CloseElement();
                builder.AddMarkupContent(79, "\r\n                                    ");

                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "class", "btn btn-theme-3 btn-width-200");
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // Tooltip hiding is started without awaiting it, so FetchInfo starts without
                    // waiting for the JavaScript call to finish.
                    _ = HideTooltips();
                    await FetchInfo(user);
                }));
                builder.AddAttribute(83, "data-bs-toggle", "tooltip");
                builder.AddAttribute(84, "data-bs-placement", "right");
                builder.AddAttribute(85, "data-bs-title", Globals.Lang.Term("button.fetchInfo"));
                builder.AddMarkupContent(86, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
                builder.AddContent(87, Globals.Lang.Term("button.fetchInfo"));
                builder.CloseElement();
                builder.AddMarkupContent(88, "\r\n                                    ");

                builder.OpenElement(89, "button");
                builder.AddAttribute(90, "class", "btn btn-theme-2 btn-width-200");
                builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _ = HideTooltips();
                    // Both calls are discarded rather than awaited, so the click handler returns
                    // at once while the dialog opens and takes focus.
                    _ = ShowDeleteFollowUserModal(user);
                }));
                builder.AddAttribute(92, "data-bs-toggle", "tooltip");
                builder.AddAttribute(93, "data-bs-placement", "right");
                builder.AddAttribute(94, "data-bs-title", Globals.Lang.Term("button.delete"));
                builder.AddMarkupContent(95, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\"> ");
                builder.AddContent(96, Globals.Lang.Term("button.delete"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            // Empty state, drawn when the current slice has no rows, including when the queue
            // itself is empty.
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "container");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "row justify-content-between");
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "col-md-12 text-center my-5");
            builder.AddMarkupContent(103, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">\r\n                                ");
            builder.OpenElement(104, "p");
            builder.AddAttribute(105, "class", "text-muted");
            builder.AddAttribute(106, "style", "font-size: 24px;");
            builder.AddContent(107, Globals.Lang.Term("followUser.noResultPending"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The pager sits inside the same column as the list but outside the scroll-sec div closed
        // just above, so it does not scroll with the rows.
        if (hasUsers)
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

            builder.OpenElement(110, "div");
            builder.OpenElement(111, "label");
            builder.AddAttribute(112, "class", "showing-tb-no fw-500");
            builder.AddContent(113, "Showing ");
            // Range label, worked for page 3 of 120 rows at 50 per page: first is (3 - 1) * 50 + 1
            // = 101, last is min(150, 120) = 120, giving "Showing 101 to 120 of 120 entries".
            builder.AddContent(114, (CurrentPage - 1) * PageSize + 1);
            builder.AddContent(115, " to ");
            builder.AddContent(116, Math.Min(CurrentPage * PageSize, QueuedFollowUsers.Count));
            builder.AddContent(117, " of ");
            builder.AddContent(118, QueuedFollowUsers.Count);
            builder.AddContent(119, " entries");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n\r\n                        ");

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "paging-sec");

            builder.OpenElement(123, "button");
            // On page 1 the button only gets the disabled class; PreviousPage still guards the
            // bound itself.
            builder.AddAttribute(124, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            builder.AddContent(126, Globals.Lang.Term("button.previous"));
            builder.CloseElement();

            // With three pages or fewer every page gets its own button; above that a compact
            // window with first, last and ellipsis buttons is drawn.
            if (TotalPages <= 3)
            {
                for (int i = 1; i <= TotalPages; i++)
                {
                    // Copying the loop counter matters because a for-loop variable is shared by
                    // all lambdas; without the copy every button would call GoToPage with the
                    // value i has once the loop ends.
                    int pageNumber = i;
                    builder.OpenElement(127, "button");
                    builder.AddAttribute(128, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                    builder.AddContent(130, pageNumber);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(131, "button");
                builder.AddAttribute(132, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                builder.AddMarkupContent(134, "\r\n                                    1\r\n                                ");
                builder.CloseElement();

                // The leading ellipsis appears once page 2 is no longer next to the window; it is
                // plain markup with no click handler.
                if (CurrentPage > 2)
                {
                    builder.AddMarkupContent(135, "<button class=\"btn btn-page-dis\">...</button>");
                }

                // Window of the current page and its neighbours, kept between 2 and TotalPages - 1
                // so it never duplicates the first or last button. With 10 pages: page 5 gives 1 …
                // 4 5 6 … 10, page 1 gives 1 2 … 10 and page 10 gives 1 … 9 10.
                for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                {
                    int pageNumber = i;
                    builder.OpenElement(136, "button");
                    builder.AddAttribute(137, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                    builder.AddContent(139, pageNumber);
                    builder.CloseElement();
                }

                if (CurrentPage < TotalPages - 1)
                {
                    builder.AddMarkupContent(140, "<button class=\"btn btn-page-dis\">...</button>");
                }

                builder.OpenElement(141, "button");
                builder.AddAttribute(142, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                builder.AddContent(144, TotalPages);
                builder.CloseElement();
            }

            builder.OpenElement(145, "button");
            // The next button is marked disabled on the last page; NextPage repeats the same bound
            // check.
            builder.AddAttribute(146, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
            builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddContent(148, Globals.Lang.Term("button.next"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(149, "\r\n\r\n");

        // The delete dialog is always rendered, after the list wrappers close, so that
        // InvokeService can open and hide it by its id "deleteFollowUserModal".
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "id", "deleteFollowUserModal");
        builder.AddAttribute(152, "class", "modal fade");
        builder.AddAttribute(153, "tabindex", "-1");
        builder.AddAttribute(154, "role", "dialog");
        builder.AddAttribute(155, "aria-hidden", "true");
        // Key handling is attached to the dialog root, so it only fires while focus is inside the
        // dialog, which ShowDeleteFollowUserModal arranges.
        builder.AddAttribute(156, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
        // The captured reference is what ShowDeleteFollowUserModal later calls FocusAsync on.
        builder.AddElementReferenceCapture(157, reference => _deleteFollowUserModalRef = reference);

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "modal-content");

        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "modal-header py-1");
        builder.AddMarkupContent(164, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n                ");
        builder.OpenElement(165, "button");
        builder.AddAttribute(166, "class", "btn btn-transparent py-0 px-0");
        builder.AddAttribute(167, "type", "button");
        builder.AddAttribute(168, "data-bs-dismiss", "modal");
        builder.AddAttribute(169, "aria-label", "Close");
        builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
        builder.AddMarkupContent(171, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(172, "\r\n            ");

        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "modal-body");
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "d-flex gap-2 align-items-center");
        builder.AddMarkupContent(177, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n                    ");
        builder.OpenElement(178, "p");
        builder.AddAttribute(179, "class", "mb-0 modal-para");
        builder.AddContent(180, Globals.Lang.Term("followUser.doYouWantToDeleteThisUser"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(181, "\r\n            ");

        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "modal-footer text-end");
        builder.OpenElement(184, "button");
        builder.AddAttribute(185, "type", "button");
        builder.AddAttribute(186, "class", "btn btn-no m-0 me-1");
        builder.AddAttribute(187, "data-bs-dismiss", "modal");
        builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
        builder.AddContent(189, Globals.Lang.Term("button.no"));
        builder.CloseElement();
        builder.AddMarkupContent(190, "\r\n                ");
        builder.OpenElement(191, "button");
        builder.AddAttribute(192, "type", "button");
        builder.AddAttribute(193, "class", "btn btn-yes m-0");
        builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteFollowUser));
        builder.AddContent(195, Globals.Lang.Term("button.yes"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
