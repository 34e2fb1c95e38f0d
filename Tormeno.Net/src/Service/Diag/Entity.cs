/*
 * Loads the name, title, text and DIAG link arguments of a description entity. Subclasses can use
 * the parameterless constructor and call load themselves.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Service.Diag;
using Tormeno.Net.Desc;
using Tormeno.UDDB;

namespace Tormeno.Net.Service.Diag
{
    public class Entity
    {
        private List<string> link_list;

        public Entity(iEntity ent)
        {
            load(ent);
        }

        public Entity()
        {
        }

        public string Name { get; protected set; }
        private static readonly List<string> empty_link_list = new List<string>();
        /// <summary>
        /// Returns a shared empty list when no link attribute was found, so callers never get null.
        /// </summary>
        public IReadOnlyList<string> Links { get { return link_list ?? empty_link_list; } }
        public string Title { get; protected set; }
        public string Text { get; protected set; }

        protected void load(iEntity ent)
        {
            Text = ent.Text;
            Title = ent.Title;
            Name = ent.Name;

            for (int index = 0; index < ent.Attributes.Count; ++index)
            {
                UDDB.Attribute attr = ent.Attributes[index];
                // Only attributes with prefix DIAG, name link and at least one argument count. The
                // first argument of each is kept in attribute order, including duplicates.
                if (attr.PrefixString != "DIAG")
                    continue;
                if (attr.Name != "link")
                    continue;
                if (attr.ArgsCount == 0)
                    continue;
                if (link_list == null)
                    link_list = new List<string>();
                link_list.Add(attr.getArg(0).Value);
            }
        }
    }
}
