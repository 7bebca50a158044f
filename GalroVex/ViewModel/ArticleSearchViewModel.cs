/*
 * Holds the state of an article search panel: the article list from the data access, the selected
 * article with its picture and light distribution, and the search box text. Commands from the view
 * drive searching, selection and sending, and each search or selection change reloads the images
 * for the first or selected article. The search box shows a placeholder built from the article
 * number resource, and that exact text is treated as a request for the full list.
 */
using Dial.PlugInComponents.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GalroVex.Repository;
using GalroVex.Resources;

namespace GalroVex.ViewModel
{
    class ArticleSearchViewModel : ViewModelBase
    {
        #region Fields

        DataAccess _dataAccess;
        string _descriptionText;
        string _searchText;
        ImageSource _articlePicture;
        object _articleLdc;
        List<Article> _articles;
        Article _selectedArticle;
        bool _loading;

        #endregion

        #region Properties

        public ICommand SearchCommand { get; set; }
        public ICommand SelectionChangedCommand { get; set; }
        public ICommand ClickSearchTextCommand { get; set; }
        public ICommand DeselectSearchTextCommand { get; set; }
        public ICommand SearchTextCommand { get; set; }
        public ICommand SendToDialuxCommand { get; set; }

        public string Search { get { return CatalogueResource.Search; } }
        public string ArticleName { get { return CatalogueResource.ArticleName; } }
        public string ArticleNumber { get { return CatalogueResource.ArticleNumber; } }
        public string ProductInformation { get { return CatalogueResource.ProductInformation; } }
        public string Use { get { return CatalogueResource.Use; } }
        
        public string DescriptionText
        {
            get { return _descriptionText; }
            set
            {
                // Each setter returns early when the new value equals the stored one under ==, so
                // no change notification is raised for an unchanged value.
                if (_descriptionText == value) return;
                _descriptionText = value;
                RaisePropertyChanged(() => DescriptionText);
            }
        }
        
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value) return;
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }
        
        public ImageSource ArticlePicture
        {
            get { return _articlePicture; }
            set
            {
                if (_articlePicture == value) return;
                _articlePicture = value;
                RaisePropertyChanged(() => ArticlePicture);
            }
        }
        
        public object ArticleLdc
        {
            get { return _articleLdc; }
            set
            {
                if (_articleLdc == value) return;
                _articleLdc = value;
                RaisePropertyChanged(() => ArticleLdc);
            }
        }
        
        public List<Article> Articles
        {
            get { return _articles; }
            set
            {
                if (_articles == value) return;
                _articles = value;
                RaisePropertyChanged(() => Articles);
            }
        }
        
        public Article SelectedArticle
        {
            get { return _selectedArticle; }
            set
            {
                if (_selectedArticle == value) return;
                _selectedArticle = value;
                RaisePropertyChanged(() => SelectedArticle);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The main view model builds this only after articles have been read, so LoadArticles at
        /// the end reads the full article dictionary.
        /// </summary>
        public ArticleSearchViewModel(DataAccess dataAccess)
        {
            _dataAccess = dataAccess;
            SearchCommand = new RelayCommand(x => SearchForArticle(SearchText));
            SelectionChangedCommand = new RelayCommand(x => LoadArticlePictures());
            ClickSearchTextCommand = new RelayCommand(x => ClickSearchText());
            DeselectSearchTextCommand = new RelayCommand(x => DeselectSearchText());
            SearchTextCommand = new RelayCommand(WriteSearchText);
            SendToDialuxCommand = new RelayCommand(SendToDialux);
            
            // The placeholder must match the string SearchForArticle compares against, or
            // submitting it would filter by the literal text.
            SearchText = string.Format("{0}...", CatalogueResource.ArticleNumber);

            LoadArticles();
        }

        #endregion

        #region Methods

        private void LoadArticles()
        {
            // Sorted by Number; the first article, or null when there are none, is selected and
            // its images loaded.
            Articles = _dataAccess.Articles.Values.OrderBy(a => a.Number).ToList();
            SelectedArticle = Articles.FirstOrDefault();
            LoadArticlePictures();
        }

        private void LoadArticlePictures()
        {
            // A call that arrives while this method is still running returns at once instead of
            // loading again.
            if (_loading) return;
            _loading = true;

            if (SelectedArticle != null)
            {
                ArticlePicture = _dataAccess.GetArticlePicture(SelectedArticle.Picture);
                // An Ldc of zero or less means no light distribution, so the slot is cleared
                // rather than fetched.
                ArticleLdc = SelectedArticle.Ldc > 0 ? _dataAccess.GetLightDist(SelectedArticle.Ldc) : null;
            }
            else
            {
                ArticlePicture = null;
                ArticleLdc = null;
            }
            
            _loading = false;
        }

        private void ClickSearchText()
        {
            SearchText = string.Empty;
        }

        private void DeselectSearchText()
        {
            // Only an empty or whitespace box gets the placeholder back; typed text is kept.
            if (string.IsNullOrWhiteSpace(SearchText))
                SearchText = string.Format("{0}...", CatalogueResource.ArticleNumber);
        }
        
        private void WriteSearchText(object value)
        {
            // The search starts only if Return is held down at the moment the command executes.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                SearchForArticle(value.ToString());
            }
        }

        private void SearchForArticle(string articleNumber)
        {
            // Matching is a case-insensitive substring test on Number: "ab" finds both "XAB-12"
            // and "ab7". The placeholder text instead restores the full sorted list.
            if (articleNumber.Equals(string.Format("{0}...", CatalogueResource.ArticleNumber)))
                Articles = _dataAccess.Articles.Values.OrderBy(a => a.Number).ToList();
            else
                Articles = _dataAccess.Articles.Values.Where(a => a.Number.ToLower().Contains(articleNumber.ToLower())).OrderBy(a => a.Number).ToList();

            // With no match the list becomes empty while SelectedArticle and the images keep their
            // previous values.
            if (Articles.Any())
            {
                SelectedArticle = Articles.First();
                LoadArticlePictures();
            }
        }

        private void SendToDialux(object articleId)
        {
            // Convert.ToInt32 turns null into 0, and any id of zero or less is ignored; a
            // non-numeric string throws FormatException.
            var id = Convert.ToInt32(articleId);
            if (id > 0)
            {
                _dataAccess.SendToDialux(id);
            }
        }

        #endregion
    }
}
