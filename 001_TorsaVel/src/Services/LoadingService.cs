/*
 * Keeps the global loading overlay state. ShowWait sets the texts and, on request, a fresh
 * cancellation source, while HideWait clears them. Both raise LoadingStateChanged so the overlay
 * can re-render.
 */
using Microsoft.AspNetCore.Components;
using System.Threading;

namespace TorsaVel.Services
{
    public class LoadingService
    {
        public bool IsLoading { get; private set; } = false;
        public string? LoadingCaption { get; private set; } = "Please wait";
        public string? LoadingMessage { get; private set; } = "Fetching Data For You...";
        public CancellationTokenSource? CancellationTokenSource { get; set; }
        public event Action? LoadingStateChanged;

        // Show loading spinner with optional custom message and cancellation support
        public void ShowWait(string? message = "Fetching Data For You...", string? caption = "Please wait", bool showCancel = false)
        {
            LoadingMessage = message;
            LoadingCaption = caption;
            IsLoading = true;
            // Without showCancel the source is null, so Cancel does nothing for that wait. Callers
            // that want cancellation must take the token from this source before HideWait clears
            // it.
            CancellationTokenSource = showCancel ? new CancellationTokenSource() : null;
            NotifyStateChanged();
        }

        // Hide loading spinner
        public void HideWait()
        {
            if (IsLoading)
            {
                IsLoading = false;
                CancellationTokenSource?.Dispose();
                CancellationTokenSource = null;
                NotifyStateChanged();
            }
        }

        // Cancel the ongoing task and hide loading spinner
        public void Cancel()
        {
            if (IsLoading && CancellationTokenSource != null)
            {
                // Cancel runs before HideWait disposes the source, so token holders see the
                // cancellation first.
                CancellationTokenSource.Cancel();
                HideWait();
            }
        }

        private void NotifyStateChanged()
        {
            LoadingStateChanged?.Invoke();
        }
    }
}
