// Global functions the C# code calls through IJSRuntime (InvokeService and the components),
// built on Bootstrap 5 (window.bootstrap, from lib/bootstrap/dist/js/bootstrap.bundle.min.js).
(function () {
    'use strict';

    // ---- Toasts: addToast(title, message, type) -------------------------------------------

    // The code passes "success", "error", "info", "warning" (and once "Success", once "OK").
    var toastColours = {
        success: 'success',
        error: 'danger',
        danger: 'danger',
        warning: 'warning',
        info: 'info'
    };

    function toastContainer() {
        var container = document.getElementById('toast-container');
        if (!container) {
            container = document.createElement('div');
            container.id = 'toast-container';
            container.className = 'toast-container position-fixed top-0 end-0 p-3';
            document.body.appendChild(container);
        }
        return container;
    }

    window.addToast = function (title, message, type) {
        var colour = toastColours[String(type || '').toLowerCase()] || 'secondary';
        var dark = colour === 'warning' || colour === 'info';

        var toast = document.createElement('div');
        toast.className = 'toast app-toast border-0 text-bg-' + colour;
        toast.setAttribute('role', colour === 'danger' ? 'alert' : 'status');
        toast.setAttribute('aria-live', colour === 'danger' ? 'assertive' : 'polite');
        toast.setAttribute('aria-atomic', 'true');

        var header = document.createElement('div');
        header.className = 'toast-header text-bg-' + colour;
        var strong = document.createElement('strong');
        strong.className = 'me-auto';
        strong.textContent = title == null ? '' : String(title);
        var close = document.createElement('button');
        close.type = 'button';
        close.className = 'btn-close' + (dark ? '' : ' btn-close-white');
        close.setAttribute('data-bs-dismiss', 'toast');
        close.setAttribute('aria-label', 'Close');
        header.appendChild(strong);
        header.appendChild(close);

        var body = document.createElement('div');
        body.className = 'toast-body';
        body.textContent = message == null ? '' : String(message);

        toast.appendChild(header);
        toast.appendChild(body);
        toastContainer().appendChild(toast);

        toast.addEventListener('hidden.bs.toast', function () { toast.remove(); });
        bootstrap.Toast.getOrCreateInstance(toast, { delay: colour === 'danger' ? 8000 : 5000 }).show();
    };

    // ---- Modals: showModal(id), hideModal(id) ---------------------------------------------

    // A modal that Blazor removed while it was open leaves Bootstrap's backdrop behind.
    // (Some modals carry "show" and aria-modal in their markup, so only a modal that Bootstrap
    // itself has open counts.)
    function removeStrayBackdrops() {
        var anyOpen = Array.prototype.some.call(document.querySelectorAll('.modal'), function (m) {
            return bootstrap.Modal.getInstance(m) && getComputedStyle(m).display !== 'none';
        });
        if (anyOpen) return;
        document.querySelectorAll('.modal-backdrop').forEach(function (b) { b.remove(); });
        document.body.classList.remove('modal-open');
        document.body.style.removeProperty('overflow');
        document.body.style.removeProperty('padding-right');
    }

    window.showModal = function (id) {
        var el = document.getElementById(id);
        if (!el) {
            console.warn('showModal: no element #' + id);
            return;
        }
        bootstrap.Modal.getOrCreateInstance(el).show();
    };

    window.hideModal = function (id) {
        var el = document.getElementById(id);
        if (!el) {
            removeStrayBackdrops();
            return;
        }
        var modal = bootstrap.Modal.getInstance(el);
        if (modal) {
            el.addEventListener('hidden.bs.modal', removeStrayBackdrops, { once: true });
            modal.hide();
        }
    };

    // ---- focusAndSelect(elementRef) --------------------------------------------------------

    // An ElementReference arrives here as the DOM element itself.
    window.focusAndSelect = function (element) {
        if (!element || typeof element.focus !== 'function') return;
        element.focus();
        if (typeof element.select === 'function') element.select();
    };

    // ---- Tooltips: initializeTooltips(), hideAllTooltips() -----------------------------------

    var tooltipTitles = new WeakMap();

    function titleOf(el) {
        return el.getAttribute('data-bs-title') || el.getAttribute('data-bs-original-title') || el.getAttribute('title') || '';
    }

    window.initializeTooltips = function () {
        document.querySelectorAll('[data-bs-toggle="tooltip"]').forEach(function (el) {
            var title = titleOf(el);
            var tooltip = bootstrap.Tooltip.getInstance(el);
            if (!tooltip) {
                bootstrap.Tooltip.getOrCreateInstance(el);
            } else if (tooltipTitles.get(el) !== title) {
                // Blazor changed data-bs-title after the tooltip was made (e.g. another account).
                tooltip.setContent({ '.tooltip-inner': title });
            }
            tooltipTitles.set(el, title);
        });
    };

    window.hideAllTooltips = function () {
        document.querySelectorAll('[data-bs-toggle="tooltip"]').forEach(function (el) {
            var tooltip = bootstrap.Tooltip.getInstance(el);
            if (tooltip) tooltip.hide();
        });
        // Tooltips whose trigger element Blazor has already removed can no longer be hidden by
        // their instance.
        document.querySelectorAll('.tooltip').forEach(function (tip) { tip.remove(); });
    };
})();
