/*
 * Renders a SharePoint portal web part that draws the portal's area hierarchy as nested,
 * collapsible HTML divs. RenderWebPart looks up the Everyone system area and the area of the
 * current web, emits the client scripts and sync button from myScript, then walks the hierarchy
 * through the recursive listMySubAreas. Along the way it highlights the area whose navigation URL
 * matches the current one. The five tool pane properties are shared settings read during
 * rendering, and the color, indent and sync-side values pass through Attr before being placed in
 * attributes. In the browser, clicking a div toggles its nested divs, and the sync button clicks
 * each div enclosing the highlighted area.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Utilities;

namespace SPS_areaTree
{
	/// <summary>
	/// Areas tree
	/// </summary>
	[XmlRoot(Namespace="SPS_areaTree")]
    [DefaultProperty("Root"), ToolboxData("<{0}:SPS_areaTree runat=server></{0}:SPS_areaTree>")]
	public class SPS_areaTree : Microsoft.SharePoint.WebPartPages.WebPart
	{
		/// <summary>
		/// Each default is also named in its property's DefaultValue attribute. An empty Root means
		/// the whole tree is drawn from the Everyone area down.
		/// </summary>
		private const string defaultRoot  = "";
		private const string defaultCurColor  = "Peach";
		private const string defaultOthersColor  = "Blue";
		private const string defaultIndent  = "10";
		private const string defaultSyncSide  = "left";

		string root = defaultRoot;
		string curColor = defaultCurColor;
		string othersColor = defaultOthersColor;
		string indentAmount = defaultIndent;
		string syncSide = defaultSyncSide;
		
		/// <summary>
		/// Shared storage keeps one Root for all users of the page. A non-empty Root is matched
		/// against area titles at any depth, and only matching areas and what lies below them are
		/// drawn.
		/// </summary>
		[
		System.ComponentModel.Description("Root of tree"),
		System.ComponentModel.Category("Custom"),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.DefaultValue(defaultRoot),
		WebPartStorage(Storage.Shared),
		FriendlyName("Root")
		]
		public string Root
		{
			get{ return root;}
			set{ root=value;}
		}
			
		[
		WebPartStorage(Storage.Shared),
		FriendlyName("CurColor"),
		Category("Custom"),
		Description("Color of current folder"),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.DefaultValue(defaultCurColor)
		]
		public string CurColor
		{
			get{ return curColor;}
			set{ curColor=value;}
		}
		
		[
		System.ComponentModel.Description("Color of other (non current) folders"),
		System.ComponentModel.Category("Custom"),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.DefaultValue(defaultOthersColor),
		WebPartStorage(Storage.Shared),
		FriendlyName("OthersColor")
		]
		public string OthersColor
		{
			get{ return othersColor;}
			set{ othersColor=value;}
		}

		[
		System.ComponentModel.Description("Indentation in pixels"),
		System.ComponentModel.Category("Custom"),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.DefaultValue(defaultIndent),
		WebPartStorage(Storage.Shared),
		FriendlyName("Indent")
		]
		public string Indent
		{
			get{ return indentAmount;}
			set{ indentAmount=value;}
		}
		
		[
		System.ComponentModel.Description("Sync side (right / left)"),
		System.ComponentModel.Category("Custom"),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.DefaultValue(defaultSyncSide),
		WebPartStorage(Storage.Shared),
		FriendlyName("SyncSide")
		]
		public string SyncSide
		{
			get{ return syncSide;}
			set{ syncSide=value;}
		}
		
		/// <summary>
		/// Renders area tree.
		/// </summary>
		/// <param name="output">The HTML writer.</param>
		protected override void RenderWebPart(HtmlTextWriter output)
		{
			PortalContext pCtx = PortalContext.Current;
			Guid everyoneAreaGuid = AreaManager.GetSystemAreaGuid(pCtx, SystemArea.Everyone);

			Area anArea = AreaManager.GetArea(pCtx, everyoneAreaGuid);
			AreaCollection areaC = anArea.Areas;
			SPWeb web = SPControl.GetContextWeb(this.Context);
			PortalContext pCtx2 = PortalApplication.GetContext(this.Context);
			// The current web's ID is used as the area GUID, so the highlight follows the area
			// that owns the page being viewed.
			Area curArea = AreaManager.GetArea(pCtx2,web.ID);
			string curAreaUrl = curArea.UrlNavigation;

			string outputHTML="";
			string outputHTMLEnd = "";
			// With no Root, the Everyone area itself becomes the outermost div, and every area div
			// written later lands inside it before outputHTMLEnd closes it; with a Root, neither
			// the outer div nor its closing tag is written.
			if(Root=="")
			{
				string arName = "<A HREF='" + SPEncode.HtmlEncode(anArea.UrlNavigation) + "'>" + SPEncode.HtmlEncode(anArea.Title) + "</A>";
				// Indent is attribute-encoded but otherwise kept as given, so a bare number like "10"
				// becomes "margin-left:10" with no unit.
				outputHTML = "<div id=x_0_0 style='cursor:hand;margin-top:2;margin-right:" + Attr(Indent) + ";margin-left:" + Attr(Indent) + "' onclick='showHide(window.event,0);' style='display:block'> + ";
				if(anArea.UrlNavigation==curArea.UrlNavigation)
					outputHTML = outputHTML + "<font id=open color='" + Attr(curColor) + "' face=Wingdings>1</font> <B>" + arName + "</B>";
				else
					outputHTML = outputHTML + "<font color='" + Attr(othersColor) + "' face=Wingdings>0</font> " + arName;
				outputHTMLEnd = "</div>";
			}
			// The sync button sits between the scripts and the tree. Inside each div the marker
			// font and the link or bold tag are children 0 and 1, so nested area divs start at
			// child 2, which showHide relies on.
			output.Write(myScript() + outputHTML + listMySubAreas(pCtx,areaC,1,Root,curAreaUrl)+outputHTMLEnd);

		}
		
		/// <summary>
		/// Generates the script that will be rendered.
		/// </summary>
		/// <returns>The script.</returns>
		private string myScript()
		{
			// showHide stops the click from bubbling so only the innermost clicked div toggles,
			// and divs with two children or fewer are leaves and are left alone. It checks child 2
			// to tell whether the div is closed, then flips every nested div and swaps the first
			// '+' or '-' in its markup.
			string showHideScript = "<script language=javascript>"+
				"function showHide(e,j)"+
				"{"+
				" e.cancelBubble=true;"+
				" if(e.srcElement.children.length > 2) "+
				" { "+
				"  if(e.srcElement.children(2).style.display=='none')" +
				"  { " +
				"   for (i=2; i<e.srcElement.children.length; i++) " +
				"    {e.srcElement.children(i).style.display='block';}" +
				"    var re = /\\+/i;" +
				"    var s = e.srcElement.innerHTML ;" +
				"    var l = s.search(re) ;" +
				"    e.srcElement.innerHTML = s.substr(0,l-1) + '-' + s.substr(l+1) ;" +
				" } else {" +
				"  for (i=2; i<e.srcElement.children.length; i++) " +
				"    {e.srcElement.children(i).style.display='none';}" +
				"    var re = /\\-/i;" +
				"    var s = e.srcElement.innerHTML ;" +
				"    var l = s.search(re) ;" +
				"    e.srcElement.innerHTML = s.substr(0,l-1) + '+' + s.substr(l+1) ;" +
				"    /* e.srcElement.innerHTML = e.srcElement.innerHTML.replace(re,'+') ;} */" +
				" }" +
				" }" +
				"}</script>";
			// SyncSide is encoded into the quoted align attribute, so values such as "left" or
			// "right" set the button's side.
			string syncTreeButton = "<div id=synctree align='"+Attr(syncSide)+"' style='cursor:hand;margin-top:2;margin-right:"+Attr(Indent)+";margin-left:"+Attr(Indent)+"' onclick='synctree();' title = 'Sync tree'>"+
				"  <font color='"+Attr(curColor)+"' face=Wingdings>ÛÜ</font>" +
				" </div>";
			// synctree starts at the element with id 'open', the current area's marker, and clicks
			// every enclosing DIV on its way up until it reaches an element with id 'HTML' or one
			// with no parent.
			string syncTreeScript = "<script language=javascript>"+
				"function synctree()"+
				"{"+
				"\tvar el = document.all['open'];"+
				"\tfor (el ; el.id != 'HTML'; el = el.parentElement){"+
				"\t\tif (el.tagName == 'DIV') { el.click(); } "+
				"\t\tif (el.parentElement == null) { break; } "+
				"\t} }</script>";

			return showHideScript+syncTreeScript+syncTreeButton;
		}

		/// <summary>
		/// Recursive tree list rendering.
		/// </summary>
		/// <param name="pCtx">Portal context</param>
		/// <param name="areaC">Area collection</param>
		/// <param name="j">counter</param>
		/// <param name="topOfTree">Skip areas if not topOfTree</param>
		/// <param name="curAreaUrl">url of current area</param>
		/// <returns>html of tree</returns>
		private string listMySubAreas(PortalContext pCtx,AreaCollection areaC,int j, string topOfTree, string curAreaUrl)
		{
			// Div ids are built as x_index_depth: with Root empty, the first child of Everyone is
			// x_0_1 and that child's second child is x_1_2.
			string myAreas = "";

			for(uint i=0;i < areaC.Count;i++)
			{
				// An exception for one area is swallowed, so the loop goes on with the rest of the
				// collection.
				try{
					Area anArea = AreaManager.GetArea(pCtx, areaC[i].ID);
					// Until a title matches Root, areas are only searched, not drawn; once one
					// matches, its descendants are passed an empty topOfTree and drawn in full.
					// Several areas sharing the Root title each draw their own subtree.
					if(topOfTree == "" || anArea.Title == topOfTree) // Skip non-selected areas
					{
						string arName = "<A HREF='" + SPEncode.HtmlEncode(anArea.UrlNavigation) + "'>" + SPEncode.HtmlEncode(anArea.Title) + "</A>";
						// Areas with children get the click handler and a leading '+' for showHide
						// to swap, while leaves get spaces instead and no handler.
						if(anArea.Areas.Count > 0)
						{
							myAreas = myAreas +		"<div id=x_" + i + "_" + j + " onclick='showHide(window.event," + j + ");' style='cursor:hand;margin-top:2;margin-right:" + Attr(Indent) + ";margin-left:" + Attr(Indent) + ";";
							// A matched Root area starts visible, while the areas below it start
							// hidden until clicked open.
							if(topOfTree == "")
								myAreas=myAreas+"display:none'> + ";	// Root closed
							else
								myAreas=myAreas+"display:block'> + "; // Root open
						}
						else
						{
							myAreas = myAreas +		"<div id=x_" + i + "_" + j + " style='margin-top:2;margin-right:" + Attr(Indent) + ";margin-left:" + Attr(Indent) + ";";
							myAreas = myAreas + (topOfTree == "" ? "display:none" : "display:block") + "'>&nbsp;&nbsp;&nbsp;";				
						}
						// The comparison is exact string equality on UrlNavigation, and the
						// matching marker gets id 'open' for synctree to find.
						if(anArea.UrlNavigation==curAreaUrl)
							myAreas = myAreas + "<font id=open color='" + Attr(curColor) + "' face=Wingdings>1</font> <B>" + arName + "</B>";
						else
							myAreas = myAreas + "<font color='" + Attr(othersColor) + "' face=Wingdings>0</font> " + arName;
						// Children are rendered inside this div before it closes, which makes them
						// its child elements 2 and up.
						myAreas = myAreas +
							listMySubAreas(pCtx,anArea.Areas,j+1,"",curAreaUrl)+"</div>";
					}
					else // Do recursion but don't print previous levels
						myAreas = myAreas + listMySubAreas(pCtx,anArea.Areas,j+1,Root,curAreaUrl);
				}catch(Exception)
				{
				}
			}
			return myAreas;
		}

		/// <summary>
		/// Encodes a tool pane value for a quoted attribute.
		/// </summary>
		private static string Attr(string value)
		{
			// Used for every tool pane value written into an attribute, while area titles and URLs
			// go through SPEncode.HtmlEncode instead.
			return HttpUtility.HtmlAttributeEncode(value);
		}
	}


}
