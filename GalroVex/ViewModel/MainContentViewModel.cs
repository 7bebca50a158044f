/*
 * Drives the main window: it owns the data access and updater for the current language and exposes
 * the header image, version text and article search view model. SetLanguage switches the thread
 * cultures and builds a new data access; once that signals its articles are read, a UI-thread
 * handler loads database info, replaces the search view model and recreates the updater. A
 * _loading flag blocks further language changes until that handler finishes.
 */
using GalroVex.Model;
using GalroVex.Repository;
using GalroVex.Resources;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalroVex.ViewModel
{
    class MainContentViewModel : ViewModelBase
    {
        #region Fields

        DataAccess _dataAccess;
        ArticleSearchViewModel _articleSearch;
        ImageSource _headerImage;
        string _versionInformation;
        Visibility _updateIconVisibility;
        private Updater _updater;
        bool _loading = false;

        #endregion

        #region Properties

        /// <summary>
        /// Set in the constructor from the starting id and read by OpenWebsite to choose the site
        /// path.
        /// </summary>
        public bool FrChecked { get; set; }
        public bool EnChecked { get; set; }
        public bool DeChecked { get; set; }
        
        public ArticleSearchViewModel ArticleSearch
        {
            get { return _articleSearch; }
            set
            {
                if (_articleSearch == value) return;
                _articleSearch = value;
                RaisePropertyChanged(() => ArticleSearch);
            }
        }
        
        public ImageSource HeaderImage
        {
            get { return _headerImage; }
            set
            {
                if (_headerImage == value) return;
                _headerImage = value;
                RaisePropertyChanged(() => HeaderImage);
            }
        }
        
        public string VersionInformation
        {
            get { return _versionInformation; }
            set
            {
                if (_versionInformation == value) return;
                _versionInformation = value;
                RaisePropertyChanged(() => VersionInformation);
            }
        }
        
        public Visibility UpdateIconVisibility
        {
            get { return _updateIconVisibility; }
            set
            {
                if (_updateIconVisibility == value) return;
                _updateIconVisibility = value;
                RaisePropertyChanged(() => UpdateIconVisibility);
            }
        }

        public string Update { get { return CatalogueResource.Update; } }
                
        public ICommand ChangeLanguageCommand { get; set; }
        public ICommand UpdateCommand { get; set; }
        public ICommand OpenWebsiteCommand { get; set; }

        #endregion

        #region Constructor

        public MainContentViewModel(int langId)
        {
            // Only the matching flag is set: 1036 sets FrChecked, and an id outside the three sets
            // none.
            switch (langId)
            {
                case 1031:
                    DeChecked = true;
                    break;
                case 1036:
                    FrChecked = true;
                    break;
                case 2057:
                    EnChecked = true;
                    break;
            }

            UpdateIconVisibility = Visibility.Hidden;
            ChangeLanguageCommand = new RelayCommand(ChangeLanguage);
            UpdateCommand = new RelayCommand(x => CheckForUpdate());
            OpenWebsiteCommand = new RelayCommand(x => OpenWebsite());
            SetLanguage(langId);
        }

        #endregion

        #region Methods

        private void SetLanguage(int langId)
        {
            var lang = new System.Globalization.CultureInfo(langId);
            System.Threading.Thread.CurrentThread.CurrentCulture = lang;
            System.Threading.Thread.CurrentThread.CurrentUICulture = lang;
            // Update reads the resource under the new culture, so raising it makes bound text pick
            // up the new language.
            RaisePropertyChanged(() => Update);

            InitializeDataAccess(langId);
        }

        private void InitializeDataAccess(int langId)
        {
            _dataAccess = new DataAccess(langId);
            // Dispatcher.Invoke runs the handler on the UI thread whatever thread raises the
            // event, since it sets bound properties.
            _dataAccess.ArticlesReadEvent += () => Application.Current.Dispatcher.Invoke(() =>
            {
                LoadDbInfo();
                // Clearing first raises a change with no search view model before the replacement
                // reads articles from the new data access.
                ArticleSearch = null;
                ArticleSearch = new ArticleSearchViewModel(_dataAccess);
                InitializeUpdater(langId);
                _loading = false;
            });
        }

        private void InitializeUpdater(int langId)
        {
            // An updater from an earlier language is closed before a new one replaces it.
            if (_updater != null) _updater.CloseUpdater();
            _updater = new Updater("GARRIREN", _dataAccess.DbFilePath, langId);
            _updater.UpdateAvailable += OnUpdateAvailable;
        }

        private void OnUpdateAvailable()
        {
            UpdateIconVisibility = Visibility.Visible;
        }

        private void LoadDbInfo()
        {
            var dbInfo = _dataAccess.GetDatabaseInfo();
            // When the database has no header image, a relative resource image is used instead.
            HeaderImage = dbInfo.HeaderImage ?? new BitmapImage(new Uri(@"..\Resources\garriren_header.png", UriKind.Relative));
            VersionInformation = dbInfo.DatabaseVersion;
        }

        private void ChangeLanguage(object value)
        {
            if (value == null) return;
            // Ignored while a previous switch is still waiting for its articles; the article-read
            // handler clears the flag.
            if (_loading) return;
            _loading = true;
            
            var selectedLanguage = value.ToString();
            switch (selectedLanguage)
            {
                case "1031":
                    SetLanguage(1031);
                    break;
                case "1036":
                    SetLanguage(1036);
                    break;
                case "2057":
                    SetLanguage(2057);
                    break;
            }
        }

        private void OpenWebsite()
        {
            // The path segment follows the flags in the order DeChecked, EnChecked, FrChecked, and
            // is empty when none is set.
            var gotoGarrirenUrl = "http://www.luminaire-maker.example/" + (DeChecked ? "de/" : EnChecked ? "en/" : FrChecked ? "fr/" : string.Empty);
            try
            {
                // Any exception from starting the process is swallowed, so a failed launch leaves
                // the app running.
                Process.Start(gotoGarrirenUrl);
            }
            catch (Exception)
            {
                // Cannot execute !
            }
        }

        private void CheckForUpdate()
        {
            // Before the first article-read event there is no updater, so the command does
            // nothing.
            if (_updater != null)
                _updater.StartUpdater();
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
			// Nothing to close if articles were never read and no updater was created.
			if (_updater != null)
				_updater.CloseUpdater();
        }

        #endregion
    }
}
