namespace HealthMonitor
{
    /// <summary>
    /// View model for the home page; it shows the signed-in user and the menu.
    /// </summary>
    class IntroViewModel : BaseViewModel
    {
    }
}
