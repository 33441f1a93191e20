/*
 * Holds shared UI state for the selected account, the current board and the board lists, and
 * passes changes to components through events. Setting SelectedAccount, SelectedBoards or Boards
 * raises OnChange. CurrentBoard raises only OnBoardChanged, and only when the board Id differs.
 * The three connectivity methods set the two popup flags as a pair and raise OnInternetConnected.
 * The remaining Notify and Refresh methods only raise their events for whichever components have
 * subscribed.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Text.Json;

using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;

namespace TorsaVel.Services
{
    public class AccountService
    {
        #region User Popup
        private Account _selectedAccount = new Account();
        private Board _currentBoard = new Board();
        private List<Board> _selectedBoards = new List<Board>();
        private List<Board> _boards = new List<Board>();

        public ElementReference? ExitModal { get; set; } = null!;
        public ElementReference? _deleteBoardModalRef { get; set; } = null!;

        public bool IsShowInternetConnectionIssuePopup { get; private set; } = false;
        public bool IsShowInternetIsBackAlert { get; private set; } = false;
        #endregion

        #region method
        public Account SelectedAccount
        {
            get
            {
                return this._selectedAccount;
            }
            set
            {
                this._selectedAccount = value;
                NotifyStateChanged();
            }
        }
        public Board? CurrentBoard
        {
            get
            {
                return this._currentBoard;
            }
            set
            {
                // The setter compares by Id, not by reference. Example: with a current board of Id
                // 5, assigning another Board object with Id 5 changes nothing, keeps the old
                // instance and raises no event. Assigning null while a board is set stores null
                // and raises OnBoardChanged with 0.
                var before = this._currentBoard?.Id;
                var after = value?.Id;

                if(before != after)
                {
                    this._currentBoard = value;
                    OnBoardChanged?.Invoke(value?.Id ?? 0);
                }
            }
        }
        public List<Board> SelectedBoards
        {
            get
            {
                return this._selectedBoards;
            }
            set
            {
                this._selectedBoards = value;
                NotifyStateChanged();
            }
        }
        public List<Board> Boards
        {
            get
            {
                return this._boards;
            }
            set
            {
                this._boards = value;
                NotifyStateChanged();
            }
        }
        #endregion method

        #region event method

        /// <summary>
        /// These three methods keep the connection-issue popup and the back-online alert exclusive,
        /// so at most one flag is true. Each raises OnInternetConnected whatever the new state, so
        /// listeners must re-read both flags.
        /// </summary>
        public void OpenInternetConnectionIssuePopup()
        {
            this.IsShowInternetConnectionIssuePopup = true;
            this.IsShowInternetIsBackAlert = false;
            this.OnInternetConnected?.Invoke();
        }
        public void CloseInternetConnectionIssuePopup()
        {
            this.IsShowInternetConnectionIssuePopup = false;
            this.IsShowInternetIsBackAlert = false;
            this.OnInternetConnected?.Invoke();
        }
        public void ShowInternetConnectedAlert()
        {
            this.IsShowInternetConnectionIssuePopup = false;
            this.IsShowInternetIsBackAlert = true;
            this.OnInternetConnected?.Invoke();
        }
        public void RefreshPage()
        {
            this.OnRefreshRecords?.Invoke();
        }
        /// <summary>
        /// Events are raised with the null-conditional call, so raising one with no subscribers
        /// does nothing.
        /// </summary>
        public event Action OnChange;
        public event Action OnClickAccount;
        public event Action OnInternetConnected;
        public event Action OnClickMove;
        public event Action<int> OnBoardChanged;
        public event Action? OnSidebarToggle;
        public event Action OnRefreshRecords;

        public void NotifySidebarToggleChanged()
        {
            this.OnSidebarToggle?.Invoke();
        }
        private void NotifyStateChanged()
        {
            this.OnChange?.Invoke();
        }
        public void NotifyClickAccount()
        {
            this.OnClickAccount?.Invoke();
        }
        public void NotifyClickMove()
        {
            this.OnClickMove?.Invoke();
        }

        #endregion event method
    }
}
