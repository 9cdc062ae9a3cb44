using System;
using System.Collections.Generic;
using Megaget;

namespace MegaDownloaderAdvanced.Runtime
{
    internal enum TransferType
    {
        None
    }

    internal class AppState
    {
        private static AppState instance = new AppState();

        public IUnrestrictSites UnrestrictManager;

        private AppState()
        {
            UnrestrictManager = new UnrestrictSites();
            UnrestrictManager.LoadUnrestrictors();
        }

        public static AppState Instance()
        {
            return instance;
        }
    }

    internal class UnrestrictSites : IUnrestrictSites
    {
        // the IUnrestrictor types of this assembly
        public override void LoadUnrestrictors()
        {
            List<Type> sites = new List<Type>();
            foreach (Type type in typeof(UnrestrictSites).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(IUnrestrictor)) && !type.IsAbstract)
                    sites.Add(type);
            }
            Sites = sites;
        }

        public override IUnrestrictor GetUnrestrictorFor(string LinkOrHost)
        {
            List<IUnrestrictor> unrestrictors = GetUnrestrictorsFor(LinkOrHost);
            return unrestrictors.Count > 0 ? unrestrictors[0] : null;
        }

        // those enabled and valid for the link or host
        public override List<IUnrestrictor> GetUnrestrictorsFor(string LinkOrHost)
        {
            List<IUnrestrictor> unrestrictors = new List<IUnrestrictor>();
            foreach (Type type in Sites)
            {
                IUnrestrictor unrestrictor = (IUnrestrictor)Activator.CreateInstance(type);
                if (unrestrictor.IsEnabled() && unrestrictor.IsValidFor(LinkOrHost))
                    unrestrictors.Add(unrestrictor);
            }
            return unrestrictors;
        }
    }
}
