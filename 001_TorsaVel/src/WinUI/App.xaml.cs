/*
 * Windows application host that loads its XAML components and builds the app through
 * MauiProgram.CreateMauiApp.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace TorsaVel.WinUI
{
    public partial class App : MauiWinUIApplication
    {
        public App()
        {
            this.InitializeComponent();
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
