/*
 * Abstract base for download-site handlers. Subclasses raise link events while checking links,
 * build a Downloader for a found link, decode containers and load their site XML. Three virtual
 * members fall back on reflection. Each looks up a public method of the same name on the runtime
 * type and calls it only when that method was first declared outside this class, which reaches a
 * same-named method that a subclass hides rather than overrides. Otherwise they do nothing or
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HtmlAgilityPack;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Megaget
{
    public abstract class IDownloadSites
    {
        public abstract event LinkEvent OnLinkDetected;
        public abstract event LinkEvent OnLinkVerified;
        public abstract void CheckLinks(string link, bool verify);
        public abstract bool PredetectLinks(string link);
        public abstract Downloader GetDownloaderFor(LinkInfo info, bool secure);
        public abstract List<string> DecodeContainer(string name, ref string error);
      
        public abstract System.Xml.XmlDocument LoadSites();
 
        public virtual void CancelSearch()
        {
            try
            {
                var type = this.GetType();
                System.Reflection.MethodInfo info = type.GetMethod("CancelSearch");
                // GetBaseDefinition of an override resolves to this class, so only a hiding
                // declaration passes. Without this check the call would come back into this method
                // and recurse.
                if (info != null && info.GetBaseDefinition().DeclaringType != typeof(IDownloadSites))
                    info.Invoke(this, null);
            }
            catch { }
        }
        public virtual List<LinkInfo> SyncCheckLinks(string link)
        {
            try
            {
                var type = this.GetType();
                System.Reflection.MethodInfo info = type.GetMethod("SyncCheckLinks");
                if (info != null && info.GetBaseDefinition().DeclaringType != typeof(IDownloadSites))
                    return info.Invoke(this, new Object[] { link }) as List<LinkInfo>;
            }
            catch { }
            // Also reached when no hiding method exists, or when lookup or invocation throws (for
            // example, an ambiguous overload), since the catch swallows it.
            return null;
        }
        public virtual Type GetDownloaderStatic(string url)
        {
            try
            {
                var type = this.GetType();
                // The loop body returns on its first pass, so this acts as a single check. Any
                // exception from lookup, invocation or the cast yields null.
                for (System.Reflection.MethodInfo info = type.GetMethod("GetDownloaderStatic"); info != null && info.GetBaseDefinition().DeclaringType != typeof(IDownloadSites); info = type.GetMethod("GetDownloaderStatic"))
                {
                    Type x = (Type)info.Invoke(this, new Object[] { url });
                    return x;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }
    }
}
