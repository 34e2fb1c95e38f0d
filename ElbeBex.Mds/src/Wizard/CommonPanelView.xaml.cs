using System;
using System.Windows;
using System.Diagnostics;

namespace ElbeBex.Mds.Wizard
{
    public class CommonPanelView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.TextBlock DisplayName;
        internal System.Windows.Controls.TextBlock Description;
        internal System.Windows.Controls.TextBlock EstimatedTime;
        internal System.Windows.Controls.TextBlock Result;
        internal System.Windows.Controls.TextBlock StartTime;
        internal System.Windows.Controls.TextBlock StopTime;
        internal System.Windows.Controls.TextBlock ElapsedTime;
        private bool _contentLoaded;

        public CommonPanelView()
        {
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ElbeBex.Mds;component/mds_archive/content/auto/wizard/pages/scriptinfo/commonpanel/commonpanelview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.DisplayName = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 2:
                    this.Description = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 3:
                    this.EstimatedTime = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 4:
                    this.Result = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 5:
                    this.StartTime = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 6:
                    this.StopTime = ((System.Windows.Controls.TextBlock)(target));
                    break;
                case 7:
                    this.ElapsedTime = ((System.Windows.Controls.TextBlock)(target));
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
