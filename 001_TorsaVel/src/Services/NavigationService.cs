/*
 * Tracks the selected menu and page type for the UI and raises events so views can react. The menu
 * and page setters raise their event only when the value actually changes, while RefreshPage
 * raises OnClearRecords every time it is called.
 */
using TorsaVel.Views.Pages.Pin;

namespace TorsaVel.Services;

internal class NavigationService
{
    #region Menu Selection
    public event Action? OnChangePage;
    public event Action? OnChangeMenu;
    public event Action? OnClearRecords;
    public enum Menu
    {
        None = 0,
        Pin = 1,
        Repin = 2,
        Upload = 3,
        ImageAI = 4,
        FollowBoard = 5,
        UnfollowBoard = 6,
        FollowUser = 7,
        UnfollowUser = 8,
    }

    private Menu _currentMenu = Menu.Pin;
    /// <summary>
    /// These defaults match ResetToDefaultPage, so calling it before any navigation raises only
    /// OnClearRecords.
    /// </summary>
    private Type _selectedPage = typeof(PinSearchResults);

    public Menu CurrentMenu
    {
        get => _currentMenu;
        private set
        {
            // Assigning the current value raises nothing; for example, SetMenu(Menu.Pin) at
            // startup is silent.
            if (_currentMenu != value)
            {
                _currentMenu = value;
                NotifyMenuChange();
            }
        }
    }

    public Type? SelectedPage
    {
        get => _selectedPage;
        private set
        {
            if (_selectedPage != value)
            {
                _selectedPage = value;
                NotifyPageChange();
            }
        }
    }

    public void NotifyMenuChange()
    {
        OnChangeMenu?.Invoke();
    }

    public void NotifyPageChange()
    {
        OnChangePage?.Invoke();
    }

    public void SetMenu(Menu menu)
    {
        CurrentMenu = menu;
    }

    public void SetPage(Type page)
    {
        SelectedPage = page;
    }

    public void RefreshPage()
    {
        OnClearRecords?.Invoke();
    }

    public void ResetToDefaultPage()
    {
        // Subscribers get the menu event first, then the page event, then the clear-records event.
        SetMenu(Menu.Pin);
        SetPage(typeof(PinSearchResults));
        RefreshPage();
    }

    #endregion
}
