/*
 * Shows a panel of built-in self-test results: it holds one status child per test result and shows
 * whether each one passed. The constructor creates every child. Each child gets a selector for its
 * caption and a predicate that is true only when that result equals ETestResultEnum.Correct.
 * Update sets the panel caption and passes the same STestResults to every child. SetToUnknown sets
 * all children to a grey "unknown" state when no data is available. Once the view has loaded, its
 * width is set from a column count.
 */
using System.Linq;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
	public class SelfControlOutputViewModel : ControlsGroupViewModel, ICanUnknown, IUpdatable<STestResults>
	{
		public SelfControlOutputViewModel ()
		{
			DisplayName = null;
			// Children are activated in this order, which is the order they are shown.
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.AdcResult.ADC_CHANNEL1ItemProxyType ().Title, a => a.AdcResult.ADC_CHANNEL1 == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.ArincResults.ARINC_CHANNEL1ItemProxyType ().Title, a => a.ArincResults.ARINC_CHANNEL1 == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.ArincResults.ARINC_CHANNEL2ItemProxyType ().Title, a => a.ArincResults.ARINC_CHANNEL2 == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_VOR_OUTPUT_CONTROLItemProxyType ().Title, a => a.OutputResults.ILS_VOR_OUTPUT_CONTROL == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_VOR_OUTPUT_INPUT_SELECTIONItemProxyType ().Title, a => a.OutputResults.ILS_VOR_OUTPUT_INPUT_SELECTION == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_VOR_OUTPUT_SET_20ItemProxyType ().Title, a => a.OutputResults.ILS_VOR_OUTPUT_SET_20 == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_VOR_OUTPUT_SET_21ItemProxyType ().Title, a => a.OutputResults.ILS_VOR_OUTPUT_SET_21 == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_OUTPUT_CDGItemProxyType ().Title, a => a.OutputResults.ILS_OUTPUT_CDG == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_OUTPUT_CDKItemProxyType ().Title, a => a.OutputResults.ILS_OUTPUT_CDK == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_OUTPUT_FPKItemProxyType ().Title, a => a.OutputResults.ILS_OUTPUT_FPK == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.ILS_OUTPUT_CDGItemProxyType ().Title, a => a.OutputResults.ILS_OUTPUT_CDG == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.VOR_OUTPUT_CTRL_GEN_ONItemProxyType ().Title, a => a.OutputResults.VOR_OUTPUT_CTRL_GEN_ON == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.VOR_OUTPUT_RPM_SENSITIVITYItemProxyType ().Title, a => a.OutputResults.VOR_OUTPUT_RPM_SENSITIVITY == ETestResultEnum.Correct ));
			ActivateItem ( new ValueWithStateViewModel<STestResults> ( a => a.OutputResults.VOR_OUTPUT_RPM_BANItemProxyType ().Title, a => a.OutputResults.VOR_OUTPUT_RPM_BAN == ETestResultEnum.Correct ));
		}

		protected override void	OnViewLoaded		(object view)
		{
			base.			OnViewLoaded			(view);
			// With 3 columns the view width becomes 3 * 100 - 10 = 290.
			UpdateWidth		(3);
		}

		void UpdateWidth (int width)
		{
			// GetView can return null or a different view type, so the cast result is checked
			// before it is used.
			var view = GetView (null) as SelfControlOutputView;
			if (view == null)
			{
				return;
			}
			// Each column is 100 units wide, and 10 is subtracted once from the total.
			view.Width = width * 100.0 - 10;
		}

		#region IUpdateable

		public void Update		(STestResults value)
		{
			// The caption comes from the data, so DisplayName stays null until the first Update
			// call.
			DisplayName		=	value.
				OutputResultsItemProxyType ().Title;

			// Children that do not implement IUpdatable<STestResults> become null in the cast and
			// are then dropped by IgnoreNulls.
			foreach (var i in Items
				.Select (a => a as IUpdatable<STestResults>)
				.IgnoreNulls ())
			{
				i.Update	(value);
			}
		}

		public void WriteChanges		(STestResults value)
		{
		}
		#endregion


		#region ICanUnknown

		/// <summary>
		/// Установить состояние UNKNOWN
		/// </summary>
		public void SetToUnknown		()
		{
			// The non-generic ValueWithStateViewModel cast reaches every typed child, because each
			// child is a ValueWithStateViewModel<STestResults>.
			foreach (var i in Items
				.Select (a => a as ValueWithStateViewModel)
				.IgnoreNulls ())
			{
				i.Icon.IconBrush	=	System.Windows.Media.Brushes.Gray;
				i.Icon.IconName		=	"help_circle_outline";
				i.Icon.DisplayName	=	"Неизвестно";
				i.Value				=	"Неизвестно";
			}
		}
		#endregion
	}
}
