using System.Windows;

namespace GalroVex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void App_Startup(object sender, StartupEventArgs e)
        {
            // The window shows itself from its own constructor, so no Show call follows.
            var mainWindow = new MainWindow();
        }
    }
}
