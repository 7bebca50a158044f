/*
 * Picks a language id, hands it to the main view model, then shows a splash screen for two seconds
 * before opening itself as a modal dialog.
 */
using GalroVex.ViewModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Windows;

namespace GalroVex
{
    public partial class MainWindow : Window
    {
        private readonly MainContentViewModel _mcvm;
        private readonly List<int> _allowedLanguages = new List<int> { 1031, 1036, 2057 };
        
        public MainWindow()
        {
            var langId = Thread.CurrentThread.CurrentCulture.LCID;

            var cmdLine = Environment.GetCommandLineArgs();
            // A first argument overrides the culture's id; one that fails to parse, such as "abc",
            // becomes 2057.
            if (cmdLine.Length > 1)
                if (Int32.TryParse(cmdLine[1], out langId)) { }
                else
                    langId = 2057;

            // Ids outside the list also become 2057, so only listed ids reach the view model.
            if (_allowedLanguages.Contains(langId) == false)
                langId = 2057;

            _mcvm = new MainContentViewModel(langId);
            DataContext = _mcvm;
            Closing += _mcvm.OnWindowClosing;
            
            InitializeComponent();

            var splashScreen = new SplashScreen();
            splashScreen.Show();

            // The continuation may run off the UI thread, so the splash and window calls go
            // through the dispatcher.
            Task.Delay(2000).ContinueWith(x =>
                Application.Current.Dispatcher.Invoke(() =>
                {
                    splashScreen.Close();
                    ShowDialog();
                })
            );
        }
    }
}
