using System.Windows.Controls;

namespace GalroVex.View
{
    /// <summary>
    /// Interaction logic for ArticleSearchView.xaml
    /// </summary>
    public partial class ArticleSearchView : UserControl
    {
        public ArticleSearchView()
        {
            // Loads the XAML layout; controls exist only after this call.
            InitializeComponent();
        }
    }
}
