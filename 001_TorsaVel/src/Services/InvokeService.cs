/*
 * Gives C# callers typed wrappers over page JavaScript functions for toasts, modals and input
 * focus. Each method awaits one JS interop call by function name, so each function must exist on
 * the page or the call fails with a JSException.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Security.Cryptography;
using System.Text.Encodings.Web;

namespace TorsaVel.Services
{
    public class InvokeService
    {
        private readonly IJSRuntime _jsRuntime;

        public InvokeService(IJSRuntime jSRuntime) { 
            this._jsRuntime = jSRuntime;
        }
        public async Task ShowAlert(string title , string message, string type)
        {
            await _jsRuntime.InvokeVoidAsync("addToast", title, message, type);
        }

        public async Task ShowModal(string modalId)
        {
            await _jsRuntime.InvokeVoidAsync("showModal", modalId);
        }
        public async Task HideModal(string modalId)
        {
            await _jsRuntime.InvokeVoidAsync("hideModal", modalId);
        }
        /// <summary>
        /// Passes the element reference to the script, which receives the live DOM element.
        /// </summary>
        public async Task EditingInputRef (ElementReference editingInputRef) {
            await _jsRuntime.InvokeVoidAsync("focusAndSelect", editingInputRef);
        }

    }
}
