// Stand-in for SharePoint Portal Server (namespace Microsoft.SharePoint.Portal), which can't be
// had here: only what the areas tree calls. The areas are the site collection's webs: an area's
// ID is its web's ID, its UrlNavigation the web's url and its Areas the child webs. The Everyone
// system area is the root web.
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Portal
{
	public class PortalContext
	{
		internal readonly SPSite Site;

		internal PortalContext(SPSite site)
		{
			Site = site;
		}

		public static PortalContext Current
		{
			get { return PortalApplication.GetContext(HttpContext.Current); }
		}
	}

	public static class PortalApplication
	{
		public static PortalContext GetContext(HttpContext context)
		{
			return new PortalContext(SPControl.GetContextSite(context));
		}
	}
}

namespace Microsoft.SharePoint.Portal.SiteData
{
	public enum SystemArea
	{
		Everyone
	}

	public static class AreaManager
	{
		public static Guid GetSystemAreaGuid(PortalContext context, SystemArea area)
		{
			return context.Site.RootWeb.ID;
		}

		/// <summary>
		/// The area of that ID; throws for an unknown ID and for an area that the user may not view.
		/// </summary>
		public static Area GetArea(PortalContext context, Guid id)
		{
			SPWeb web = context.Site.Webs.Find(w => w.ID == id);
			if (web == null)
				throw new ArgumentException("No area has the ID " + id + ".");
			if (web.Denied)
				throw new UnauthorizedAccessException("Access to the area '" + web.Title + "' is denied.");
			return new Area(web);
		}
	}

	public class Area
	{
		private readonly SPWeb web;

		internal Area(SPWeb web)
		{
			this.web = web;
		}

		public Guid ID { get { return web.ID; } }
		public string Title { get { return web.Title; } }
		public string UrlNavigation { get { return web.Url; } }
		public AreaCollection Areas { get { return new AreaCollection(web.Subwebs); } }
	}

	public class AreaCollection
	{
		private readonly List<SPWeb> webs;

		internal AreaCollection(List<SPWeb> webs)
		{
			this.webs = webs;
		}

		public int Count { get { return webs.Count; } }

		public Area this[uint index]
		{
			get { return new Area(webs[(int)index]); }
		}
	}
}
