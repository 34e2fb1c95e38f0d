/*
 * Builds a two-level selector of global actions from the action library of the host's
 * IUddbNetService, and writes the chosen service group and action id into trace queries. The first
 * service entry is a catch-all listing the actions of all services together, followed by one entry
 * per service; SelectedService starts on the catch-all. Each ServiceViewModel in turn conducts
 * ActionViewModel leaves, and Customize travels down from here to the selected leaf.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc.Profile;
using JetBrains.Annotations;
using Net.Services;
using TELSAVEL.DM.DMS;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
  [Export(typeof(IRequestCustomizer))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class GlobalActionsViewModel : ConductorActiveWithEvents<ServiceViewModel>, IRequestCustomizer
  {
    ServiceViewModel _selectedService;
    bool _isNotEmpty;

    [ImportingConstructor]
    public GlobalActionsViewModel([NotNull]IUrbHost urb)
    {
      IUddbNetService uddbNetService;
      // If the service cannot be resolved, no items are created and IsNotEmpty keeps its default
      // false. SelectedService therefore stays null, and Customize leaves the query untouched.
      if (!urb.IoC.TryResolve(out uddbNetService))
      {
        IsNotEmpty = false;
        return;
      }
      // The catch-all entry wraps the actions of all services without a parent id. Picking one of
      // its actions sets ActionID but leaves ActionGroup null.
      ActivateItem(SelectedService = new ServiceViewModel(uddbNetService.GlobalActionLibrary.Services.SelectMany(a=>a.Actions)));
      foreach (var service in uddbNetService.GlobalActionLibrary.Services)
      {
        ActivateItem(new ServiceViewModel(service));
      }
      // Reflects whether activation left any entries in the conductor's Items.
      IsNotEmpty = Items.Any();
    }

    public bool IsNotEmpty
    {
      get { return _isNotEmpty; }
      set
      {
        if (value == _isNotEmpty) return;
        _isNotEmpty = value;
        NotifyOfPropertyChange(() => IsNotEmpty);
      }
    }

    public ServiceViewModel SelectedService
    {
      get { return _selectedService; }
      set
      {
        if (Equals(value, _selectedService)) return;
        _selectedService = value;
        NotifyOfPropertyChange(() => SelectedService);
      }
    }

    public void OnMessage(TraceEventViewModel info)
    {
    }

    public void Customize(TraceQuery query)
    {
      // The null-conditional call covers the unresolved-service case, where no service was ever
      // selected.
      SelectedService?.Customize(query);
    }
  }

  /// <summary>
  /// Leaf of the selector: one global action, or an 'All' entry whose Id is null. ParentId is the
  /// owning service's id, or null under the catch-all service.
  /// </summary>
  public class ActionViewModel: ScreenWithEvents, IRequestCustomizer
  {
    public ActionViewModel()
    {
      DisplayName = "Все";
      Id = null;
      Name = "All";
      ParentId = null;
    }

    /// <summary>
    /// 'All' entry for a single service: it narrows the query by group only, since Id stays null.
    /// </summary>
    public ActionViewModel(int parentId)
    {
      DisplayName = "Все";
      Id = null;
      Name = "All";
      ParentId = parentId;
    }

    public ActionViewModel(GlobalActionDescription act)
    {
      DisplayName = act.Title ?? act.Text;
      Id = act.ID;
      Name = act.Name;
      ParentId = null;
    }

    public ActionViewModel(GlobalActionDescription act, int parentId)
    {
      DisplayName = act.Title ?? act.Text;
      Id = act.ID;
      Name = act.Name;
      ParentId = parentId;
    }

    public string Name { get; set; }

    public int? Id { get; set; }
    public int? ParentId { get; set; }

    public void OnMessage(TraceEventViewModel info)
    {
    }

    public void Customize(TraceQuery query)
    {
      // A null query is rejected here, while the service and global levels pass it straight down.
      if (query == null)
        throw new System.Exception("Запрос не может быть null");

      // These are narrowing casts, with ParentId going to a 16-bit group and Id to a byte action
      // id. Outside those ranges, an unchecked context wraps the value, so Id 300 becomes 44; null
      // stays null.
      query.ActionGroup = (ushort?) ParentId;
      query.ActionID = (byte?) Id;
    }
  }
}
