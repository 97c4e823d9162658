#pragma warning disable 1591

namespace Wellevio {
    
    
    public partial class ImageWT : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Border _BackGround;
        
        internal System.Windows.Controls.Image _Image;
        
        internal System.Windows.Controls.TextBlock _Text;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Wellevio;component/WellevioControl/FilesBrowser/ImageWT.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this._BackGround = ((System.Windows.Controls.Border)(this.FindName("_BackGround")));
            this._Image = ((System.Windows.Controls.Image)(this.FindName("_Image")));
            this._Text = ((System.Windows.Controls.TextBlock)(this.FindName("_Text")));
        }
    }
}

#pragma warning restore 1591
