/*
 * Builds each window MAUI asks for around the one MainPage given to the constructor.
 */
namespace MobilinxApp;

public class App:Application
{
    private readonly MainPage mainPage;

    public App(MainPage mainPage)
    {
        this.mainPage = mainPage;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(mainPage);
    }
}
