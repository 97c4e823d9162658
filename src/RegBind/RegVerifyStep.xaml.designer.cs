#pragma warning disable 1591

namespace Wellevio {
    
    
    public partial class RegVerifyStep {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal WellevioControl.MyProgressBar tBindProgressBar;
        
        internal System.Windows.Controls.TextBlock ApplicationTitle;
        
        internal System.Windows.Controls.TextBlock PageTitle;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal System.Windows.Controls.TextBox tPhoneEdit;
        
        internal System.Windows.Controls.Button tGetCodeBtn;
        
        internal System.Windows.Controls.TextBox tCodeEdit;
        
        internal System.Windows.Controls.Button tCancelBtn;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Wellevio;component/RegBind/RegVerifyStep.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.tBindProgressBar = ((Wellevio.WellevioControl.MyProgressBar)(this.FindName("tBindProgressBar")));
            this.ApplicationTitle = ((System.Windows.Controls.TextBlock)(this.FindName("ApplicationTitle")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.tPhoneEdit = ((System.Windows.Controls.TextBox)(this.FindName("tPhoneEdit")));
            this.tGetCodeBtn = ((System.Windows.Controls.Button)(this.FindName("tGetCodeBtn")));
            this.tCodeEdit = ((System.Windows.Controls.TextBox)(this.FindName("tCodeEdit")));
            this.tCancelBtn = ((System.Windows.Controls.Button)(this.FindName("tCancelBtn")));
        }
    }
}

#pragma warning restore 1591
