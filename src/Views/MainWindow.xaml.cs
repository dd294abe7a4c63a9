using ObleBex.Base;

namespace ObleBex
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ScreenBase
    {
        #region Constructor

        /// <summary>
        /// Only loads the XAML; other behaviour comes from ScreenBase.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion
    }
}
