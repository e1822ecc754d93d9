/*
 * Renders a SharePoint web part that shows the current site's document libraries as a collapsible
 * tree, driven by a configuration list whose items pair a doclibName with a parentDoclibName.
 * RenderWebPart writes a root entry linking to the site, then calls doTheQuery, which recursively
 * turns each level of configuration items into nested divs. The emitted script toggles those divs
 * on click. Colors, indentation and the sync button's side come from per-user web part properties,
 * and each of these passes through AttrEncode before entering the markup.
 */
namespace WSS_1siteTree
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Xml.Serialization;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Utilities;
	using Microsoft.SharePoint.WebControls;
	using Microsoft.SharePoint.WebPartPages;
	
	[DefaultProperty("DoclibName"), 
		ToolboxData("<{0}:WSS_1siteTree runat=server></{0}:WSS_1siteTree>"), 
		XmlRoot(Namespace="WSS_1siteTree")]
	public class WSS_1siteTree : Microsoft.SharePoint.WebPartPages.WebPart
	{	private	const string defaultDoclibName	= "";
        private const string defaultCurColor    = "Peach";
        private const string defaultOthersColor = "Blue";
        private const string defaultIndent		= "10";
        private const string defaultSyncSide	= "left";
		private string doclibName	= defaultDoclibName;
        private string curColor     = defaultCurColor;
        private string othersColor  = defaultOthersColor;
        private string indentAmount = defaultIndent;
        private string syncSide		= defaultSyncSide;
		
		/// <summary>
		/// Personal storage lets each user keep their own value for this property, on top of the
		/// shared one.
		/// </summary>
		[WebPartStorage(Storage.Personal),
			Browsable(true),
			Category("Custom"),
			FriendlyName("DoclibName"),
			Description("DoclibName of tree"),
			DefaultValue(defaultDoclibName)]
		public string DoclibName
		{	get	{	return doclibName;	}
			set	{	doclibName = value;	}
		}


        [WebPartStorage(Storage.Personal),
            Browsable(true),
            Category("Custom"),
            FriendlyName("CurColor"),
            Description("Color of current folder"),
            DefaultValue(defaultCurColor)]
        public string CurColor
        {
            get { return curColor; }
            set { curColor = value; }
        }

        [WebPartStorage(Storage.Personal),
            Browsable(true),
            Category("Custom"),
            FriendlyName("OthersColor"),
            Description("Color of other (non current) folders"),
            DefaultValue(defaultOthersColor)]
        public string OthersColor
        {
            get { return othersColor; }
            set { othersColor = value; }
        }

        /// <summary>
        /// The string is placed unchanged, after encoding, into the CSS margin-left and
        /// margin-right of every tree div.
        /// </summary>
        [WebPartStorage(Storage.Personal),
            Browsable(true),
            Category("Custom"),
            FriendlyName("Indent"),
            Description("Indentation in pixels"),
            DefaultValue(defaultIndent)]
        public string Indent
        {
            get { return indentAmount; }
            set { indentAmount = value; }
        }

        [WebPartStorage(Storage.Personal),
            Browsable(true),
            Category("Custom"),
            FriendlyName("SyncSide"),
            Description("Sync side (right / left)"),
            DefaultValue(defaultSyncSide)]
        public string SyncSide
        {
            get { return syncSide; }
            set { syncSide = value; }
        }

		/// <summary>
		/// Exceptions from the list lookup or tree building are caught, and only an encoded
		/// "Problem" message is written in place of the tree.
		/// </summary>
		protected override void RenderWebPart(HtmlTextWriter output) 
		{	SPWeb w = SPControl.GetContextWeb(Context);
			string webURL = w.Url;
			string myDL = DoclibName;
			// An empty DoclibName falls back to the configuration list named "docliblist".
			if (myDL == "") myDL = "docliblist";
			try 
			{	string topS = "", botS = "";

				string rootS = "<A HREF='" + SPEncode.HtmlEncode(webURL) + "'>" + SPEncode.HtmlEncode(w.Title) + "</A>";
				// The root is the only div rendered visible. Every div below it starts with
				// display:none, so the tree opens collapsed. The " + " text is the marker that
				// showHide finds and flips.
				topS = "<div id=x_0_0 style='cursor:hand;margin-top:2;margin-right:" + AttrEncode(Indent) + ";margin-left:" + AttrEncode(Indent) + "' onclick='showHide(window.event,0);' style='display:block'> + <font color='" + AttrEncode(curColor) + "' face=Wingdings>&</font> "
					+ rootS;
				botS = "</div>";
				SPList lst = w.Lists[myDL];
				// The script and the sync button come first. The tree starts at parent "-", level
				// 1, with no ancestors.
				output.Write(myScript()+topS + doTheQuery("-", lst, w, webURL,1, new List<string>())+ botS);
			} 
			catch (System.Exception e)
			{	output.Write("Problem : "+SPEncode.HtmlEncode(e.Message));
			}
		}
		
		/// <summary>
		/// Builds nested divs for every configuration item whose parentDoclibName equals
		/// doclibParent, recursing with j+1 per level; top-level entries have parent "-". An entry
		/// naming one of its ancestors, held in ancestors, is left out.
		/// </summary>
		private string doTheQuery(string doclibParent, SPList lst, SPWeb web, string webURL, int j, List<string> ancestors)
		{	string retVal = "";
			try
			{	SPQuery oQuery = new SPQuery();
				string parentCol = "parentDoclibName";
				string doclibCol = "doclibName";
				// SecurityElement.Escape escapes XML characters such as & and < in the parent
				// name, so the CAML query stays well-formed.
				oQuery.Query = "<Where><Eq><FieldRef Name='"+parentCol+"'/><Value Type='String'>"+System.Security.SecurityElement.Escape(doclibParent)+"</Value></Eq></Where>";
				SPListItemCollection items = lst.GetItems(oQuery);
				// i counts only emitted entries. If the second of three items is skipped, the ids
				// are x_1_j and x_2_j.
				int i = 1;
				foreach (SPListItem item in items) 
				{	try {
					string doclibName = item[lst.Fields[doclibCol].Title].ToString();
					// For a cycle A→B→A, ancestors holds A and B when B's children are read, so A
					// is skipped and the recursion ends.
					if (ancestors.Contains(doclibName)) continue;
					SPList doclib = web.Lists[doclibName];
					// A library the user cannot view is dropped together with its whole subtree.
					if (!doclib.Permissions.DoesUserHavePermissions(SPRights.ViewPages)) continue;
					string linkName = "<A HREF='" + SPEncode.HtmlEncode(webURL+"/"+doclibName+"/Forms/AllItems.aspx") + "'>" + SPEncode.HtmlEncode(doclibName) + "</A>";
					// The shared ancestors list is extended only for the duration of this child's
					// recursion. Sibling branches therefore never see each other's names.
					ancestors.Add(doclibName);
					string chElem = doTheQuery(doclibName, lst, web, webURL, j+1, ancestors);
					ancestors.Remove(doclibName);
					// A parent gets a pointer cursor, a click handler and a "+" marker. A leaf
					// gets plain padding, so the script has no marker to find.
					if (chElem.Length > 0)
					{	retVal = retVal + "<div id=x_" + i + "_" + j + " style='cursor:hand;margin-top:2;margin-right:" + AttrEncode(Indent) + ";margin-left:" + AttrEncode(Indent) + ";display:none'  onclick='showHide(window.event,"+j+");'> + ";
					} else {	retVal = retVal + "<div id=x_" + i + "_" + j + " style='margin-top:2;margin-right:" + AttrEncode(Indent) + ";margin-left:" + AttrEncode(Indent) + ";display:none'>&nbsp;&nbsp;&nbsp;";
					}
					// The order of font, link, then child divs matters. showHide treats children
					// from index 2 onward as the subtree.
					retVal = retVal + "<font color='" + AttrEncode(othersColor) + "' face=Wingdings>0</font> "
						+ linkName;
					retVal = retVal + chElem + "</div>";
					i = i + 1;
					} catch (System.Exception e)
					{	retVal = retVal + "Problem : "+SPEncode.HtmlEncode(e.Message);
					}
				}
			}
			catch (System.Exception e)
			{	retVal = retVal + "Problem : "+e.Message;
			}
			return retVal;
		}
		/// <summary>
		/// Returns the toggle script, the sync script and the sync button markup, concatenated in
		/// that order.
		/// </summary>
		private  string myScript ()
		{	string showHideScript = @"<script language=javascript>" +
							@"function showHide(e,j){ " +
								@"e.cancelBubble=true; " +
								@"if(e.srcElement.children.length > 2) { " +
									@" if(e.srcElement.children(2).style.display=='none') { " +
										@"  for (i=2; i<e.srcElement.children.length; i++) " +
											"    {e.srcElement.children(i).style.display='block';}" +
											"     var re = /\\+/i;" +
											"     var s = e.srcElement.innerHTML ;" +
											"     var l = s.search(re) ;" +
											"     e.srcElement.innerHTML = s.substr(0,l-1) + '-' + s.substr(l+1) ;" +
									"  } else {" +
										"   for (i=2; i<e.srcElement.children.length; i++)" +
											"     {e.srcElement.children(i).style.display='none';}" +
											"     var re = /\\-/i;" +
											"     var s = e.srcElement.innerHTML ;" +
											"     var l = s.search(re) ;" +
											"     e.srcElement.innerHTML = s.substr(0,l-1) + '+' + s.substr(l+1) ;" +
											"     /* e.srcElement.innerHTML = e.srcElement.innerHTML.replace(re,'+') ;} */" +
									"  } " +
								"}" +
							"}</script>";
			// SyncSide goes into the align attribute, placing the button on the left or right.
			string syncTreeButton = "<div id=synctree align='"+AttrEncode(syncSide)+"' style='cursor:hand;margin-top:2;margin-right:" + AttrEncode(Indent) + ";margin-left:" + AttrEncode(Indent) + "' onclick='synctree();' title = 'Sync tree'>" + 
						"  <font color='" + AttrEncode(curColor) + "' face=Wingdings>ÛÜ</font> </div>";
			string syncTreeScript = "<script language=javascript>" +
						@"function synctree(){"+
						"\talert('TBD"+@"\n"+
						"1.\tHow to find out from which doclib I came, so I can open the tree accordingly upon return? In a single site solution');"+
						@"}"+
						"</script>";
			return showHideScript+syncTreeScript+syncTreeButton;
		}	
		/// <summary>
		/// Null becomes empty. Quotes are escaped on top of HTML encoding because values are placed
		/// inside single-quoted attributes.
		/// </summary>
		private static string AttrEncode(string v)
		{	if (v == null) return "";
			return SPEncode.HtmlEncode(v).Replace("'", "&#39;").Replace("\"", "&quot;");
		}
	}
}
