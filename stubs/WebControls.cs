// Stand-in for the page side of Windows SharePoint Services, which can't be had here: only what
// the web parts call. The host sets the loaded site for the request; SPControl answers with that
// site, and with the web whose url is the longest prefix of the request's URL.
using System;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.Utilities
{
	public static class SPEncode
	{
		public static string HtmlEncode(string value)
		{
			return HttpUtility.HtmlEncode(value);
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public static class SPControl
	{
		/// <summary>
		/// What the host does: sets the site collection that serves the request.
		/// </summary>
		public static void SetContextSite(HttpContext context, SPSite site)
		{
			context.Items[typeof(SPSite)] = site;
		}

		public static SPSite GetContextSite(HttpContext context)
		{
			return (SPSite)context.Items[typeof(SPSite)];
		}

		public static SPWeb GetContextWeb(HttpContext context)
		{
			string page = context.Request.Url + "/";
			SPWeb found = null;
			foreach (SPWeb web in GetContextSite(context).Webs)
				if (page.StartsWith(web.Url + "/", StringComparison.OrdinalIgnoreCase) && (found == null || web.Url.Length > found.Url.Length))
					found = web;
			if (found == null)
				throw new InvalidOperationException("No web of the site collection holds " + context.Request.Url);
			return found;
		}
	}
}

namespace Microsoft.SharePoint.WebPartPages
{
	/// <summary>
	/// A server control whose rendering is the web part's RenderWebPart.
	/// </summary>
	public abstract class WebPart : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			RenderWebPart(writer);
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
		}
	}

	public enum Storage
	{
		Personal,
		Shared
	}

	/// <summary>
	/// Where the tool pane keeps a property's value; the stand-in has no store of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
		}
	}

	/// <summary>
	/// The name that the tool pane shows for a property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name)
		{
		}
	}
}
