using System;
using Caliburn.Micro;

namespace ElbeBex.Gspn1Rcu
{
    /// <summary>
    /// An entry of the grouped list: the conductor activates, filters, marks and disposes it.
    /// </summary>
    public interface IGroupedListItem : IScreen, IDisposable
    {
        string Id { get; set; }

        string IconName { get; set; }

        string Description { get; set; }

        string GroupDisplayName { get; set; }

        bool IsAvailable { get; set; }

        bool IsFavorite { get; set; }

        bool IsPinned { get; set; }

        bool Filter(string value);
    }
}
