// The start: plays the SharePoint page that hosts a web part, on the stand-in in stubs/.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: example <content.xml> <page url> <SPS_areaTree|WSS_sitesTree|WSS_1siteTree> [Property=Value ...]");
				return 2;
			}
			Console.Write(Render(args[0], args[1], args[2], args.Skip(3).ToArray()));
			return 0;
		}

		/// <summary>
		/// Does the host's part: a request for pageUrl on the site collection in contentFile, the
		/// web part of class partClass, the tool pane's Property=Value settings, and the HTML that
		/// the part renders.
		/// </summary>
		public static string Render(string contentFile, string pageUrl, string partClass, params string[] properties)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", pageUrl, ""), new HttpResponse(TextWriter.Null));
			SPControl.SetContextSite(HttpContext.Current, SPSite.Load(contentFile));
			WebPart part = (WebPart)Activator.CreateInstance(Type.GetType(partClass + "." + partClass + ", " + partClass, true));
			foreach (string setting in properties)
			{
				string[] pair = setting.Split(new[] { '=' }, 2);
				(part.GetType().GetProperty(pair[0]) ?? throw new ArgumentException(partClass + " has no property " + pair[0]))
					.SetValue(part, pair.Length > 1 ? pair[1] : "", null);
			}
			StringWriter html = new StringWriter();
			part.RenderControl(new HtmlTextWriter(html));
			return html.ToString();
		}
	}
}
