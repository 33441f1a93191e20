/*
 * A content page that only loads its XAML-defined content.
 */
namespace TorsaVel;

public partial class MainPage : ContentPage
{
    public MainPage()
	{
		this.InitializeComponent();
    }
}
