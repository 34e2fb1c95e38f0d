using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Scripts
{
	/// <summary>
	/// Opens the scripts shell from the program's tool list; each Execute opens a new shell window.
	/// </summary>
	[Export(typeof(IToolLink))]
	public class ScriptsToolLink : BaseToolLinkViewModel
	{
		private readonly IWindowManager _windowManager;

		[ImportingConstructor]
		public ScriptsToolLink(IWindowManager windowManager)
		{
			_windowManager = windowManager;
			DisplayName = "Scripts";
			IsAvalable = true;
			CanExecute = true;
		}

		public override void Execute()
		{
			_windowManager.ShowWindow(IoC.Get<ShellViewModel>());
		}
	}
}
