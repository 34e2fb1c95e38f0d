/*
 * Empty view class whose layout and behavior all come from the WidgetsPanelView base.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ExpertView : WidgetsPanelView
    {
        public ExpertView()
        {
        }
    }
}
