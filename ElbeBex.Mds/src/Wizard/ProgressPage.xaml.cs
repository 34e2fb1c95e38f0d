using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Diagnostics;
using System.Windows;
using ElbeBex.Core;
using ElbeBex.View;
using ElbeBex.Mds.Wizard;
using Caliburn.Micro;
using IScreen = Caliburn.Micro.IScreen;

namespace ElbeBex.Mds.Wizard
{
    public class ProgressPageView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.ContentControl Info;

        private bool _contentLoaded;

        public ProgressPageView()
        {
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
		{
			if (this._contentLoaded)
            {
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/ElbeBex.Mds;component/mds_archive/content/auto/wizard/pages/progresspageview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				this.Info = ((System.Windows.Controls.ContentControl)(target));
				return;
			}
			this._contentLoaded = true;
		}
	}
}
