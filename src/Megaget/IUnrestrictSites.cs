/*
 * Abstract registry whose subclasses load unrestrictors, keep types in the protected Sites list,
 * and return one or all unrestrictors matching a link or host.
 */
using System;
using System.Collections.Generic;

namespace Megaget
{
    public abstract class IUnrestrictSites
    {
        protected List<Type> Sites;
        public abstract void LoadUnrestrictors();
        public abstract IUnrestrictor GetUnrestrictorFor(string LinkOrHost);
        public abstract List<IUnrestrictor> GetUnrestrictorsFor(string LinkOrHost);
    }
}
