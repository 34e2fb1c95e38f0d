/*
 * One service in the global-actions selector. It conducts an 'All' action followed by one entry
 * per action, with 'All' preselected. Customize hands the query to the selected action, which sets
 * the group and action id.
 */
using System.Collections.Generic;

using Caliburn.Micro;
using Tormeno.Net.Desc.Profile;
using TELSAVEL.DM.DMS;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
  public class ServiceViewModel : ConductorActiveWithEvents<ActionViewModel>, IRequestCustomizer
  {
    private ActionViewModel _selectedAction;

    /// <summary>
    /// Catch-all service: its actions carry no parent id, so selecting one narrows ActionID only,
    /// and its 'All' entry leaves both fields null.
    /// </summary>
    public ServiceViewModel(IEnumerable<GlobalActionDescription> actions)
    {
      DisplayName = "Все";
      Id = null;
      Name = "All";
      ActivateItem(SelectedAction = new ActionViewModel());
      foreach (var action in actions)
        ActivateItem(new ActionViewModel(action));
    }

    public ServiceViewModel(GlobalServiceDescription serv)
    {
      DisplayName = serv.Title ?? serv.Text;
      Id = serv.ID;
      Name = serv.Name;
      // The 'All' action carries this service's id, so it restricts the query by group and leaves
      // ActionID null.
      ActivateItem(SelectedAction = new ActionViewModel(serv.ID));
      foreach (var action in serv.Actions)
        ActivateItem(new ActionViewModel(action, serv.ID));
    }

    public ActionViewModel SelectedAction
    {
      get { return _selectedAction; }
      set
      {
        if (Equals(value, _selectedAction)) return;
        _selectedAction = value;
        NotifyOfPropertyChange(() => SelectedAction);
      }
    }

    public string Name { get; set; }

    public int? Id { get; set; }

    public void OnMessage(TraceEventViewModel info)
    {
    }

    public void Customize(TraceQuery query)
    {
      // Requires SelectedAction to be non-null; both constructors set it.
      SelectedAction.Customize(query);
    }
  }
}
