using System;
using System.Windows;
using System.Diagnostics;

namespace ElbeBex.Mds.Wizard
{
    public class DependDetailView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.ItemsControl ItemsControl;
        private bool _contentLoaded;

        public DependDetailView()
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
			System.Uri resourceLocater = new System.Uri("/ElbeBex.Mds;component/mds_archive/content/auto/wizard/pages/scriptinfo/detailsscriptpanel/scriptdetails/dependenciesdetail/dependdetailview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				this.ItemsControl = ((System.Windows.Controls.ItemsControl)(target));
				return;
			}
			this._contentLoaded = true;
		}
	}
}
