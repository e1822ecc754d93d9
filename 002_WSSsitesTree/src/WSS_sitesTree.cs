/*
 * Writes the SharePoint sites the current user can see as nested HTML div elements, with inline
 * script that expands and collapses them. RenderWebPart emits the root site's div and calls
 * listMySubWebs, which recurses through each web's subwebs and nests their divs inside their
 * parent's. The site whose URL matches the current web is bolded and given id=open, which the sync
 * button's script looks up. Four personalizable string properties supply colors, margins and
 * button alignment, each attribute-encoded through Attr before output.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace WSS_sitesTree
{
	#region WebPart Class
	/// <summary>
	/// Renders the sites visible to the current user as a collapsible tree.
	/// </summary>
	[ToolboxData("<{0}:WSS_sitesTree runat=server></{0}:WSS_sitesTree>")]
	[XmlRoot(Namespace="WSS_sitesTree")]
    [DefaultProperty("curColor")]
	public class WSS_sitesTree : WebPart
	{
		/// <summary>
		/// These constants feed both the field initializers and the DefaultValue attributes, so
		/// they must stay compile-time constants.
		/// </summary>
		private const string defaultCurColor = "Peach";
		private const string defaultOthersColor = "Blue";
		private const string defaultIndent = "10";
		private const string defaultSyncSide = "left";

		private string curColor = defaultCurColor;
		private string othersColor = defaultOthersColor;
		private string indentAmount = defaultIndent;
		private string syncSide = defaultSyncSide;

        #region publics
        /// <summary>
        /// Personal storage keeps a separate value for each user; any string is accepted and is
        /// only attribute-encoded when rendered.
        /// </summary>
        [Category("Custom"), DefaultValue(defaultCurColor), WebPartStorage(Storage.Personal), FriendlyName("CurColor"), Description("Color of current folder"), Browsable(true)]
        public string CurColor
        {
            get
            {
                return curColor;
            }
            set
            {
                curColor = value;
            }
        }
        [Category("Custom"), DefaultValue(defaultOthersColor), WebPartStorage(Storage.Personal), FriendlyName("OthersColor"), Description("Color of other (non current) folders"), Browsable(true)]
        public string OthersColor
        {
            get
            {
                return othersColor;
            }
            set
            {
                othersColor = value;
            }
        }
        [Category("Custom"), DefaultValue(defaultIndent), WebPartStorage(Storage.Personal), FriendlyName("Indent"), Description("Indentation in pixels"), Browsable(true)]
        public string Indent
        {
            get
            {
                return indentAmount;
            }
            set
            {
                indentAmount = value;
            }
        }
        [Category("Custom"), DefaultValue(defaultSyncSide), WebPartStorage(Storage.Personal), FriendlyName("SyncSide"), Description("Sync side (right / left)"), Browsable(true)]
        public string SyncSide
        {
            get
            {
                return syncSide;
            }
            set
            {
                syncSide = value;
            }
        }
        #endregion
        protected override void RenderWebPart(HtmlTextWriter output)
		{
			SPSite mySite = SPControl.GetContextSite(Context);
			SPWebCollection mySubWebs = mySite.RootWeb.GetSubwebsForCurrentUser();
            SPWeb curWeb = SPControl.GetContextWeb(Context);
			string myWebs = "";
			string endTag = "";
			SPWeb rootWeb = mySite.RootWeb;
            string rootName = "<A HREF='"+
                SPEncode.HtmlEncode(rootWeb.Url)+
                "'>" +
                SPEncode.HtmlEncode(rootWeb.Title) +
                "</A>";
			// The root div starts visible and passes depth 0 to showHide; the subweb markup is
			// appended inside it before endTag closes it.
			myWebs = "<div id=x_0_0 style='cursor:hand;margin-top:2;margin-right:"+Attr(Indent)+";margin-left:"+Attr(Indent)+"' onclick='showHide(window.event,0);' style='display:block'> + ";
            // Sites are matched by comparing full URL strings.
            if (curWeb.Url == rootWeb.Url)
			{
                myWebs = myWebs + "<font id=open color='" + Attr(curColor) + "' face=Wingdings>1</font> <B>" + rootName + "</B>";
			}
			else
			{
				myWebs = myWebs + "<font color='" + Attr(othersColor) +"' face=Wingdings>0</font> " + rootName;
			}
			endTag = "</div>";
			output.Write(myScript() + myWebs + listMySubWebs(mySubWebs ,1, curWeb.Url) + endTag);
		}


		/// <summary>
		/// Returns markup for every web in sites, each div holding its own subwebs' divs, so the
		/// HTML nesting mirrors the site hierarchy. j is the depth passed to showHide and i counts
		/// siblings from 1, forming ids such as x_2_1 for the second web at depth 1. A null
		/// collection yields an empty string.
		/// </summary>
		private string listMySubWebs(SPWebCollection sites, int j,  string curSiteUrl)
		{
			string myWebs = "";
            if (sites == null) return myWebs;
            int i=1;
            foreach(SPWeb myWeb in sites)
			{
				// A web that throws while rendering is skipped with its subtree and does not
				// advance i; finally disposes each enumerated web either way.
				try
				{
                    string webName="<A HREF='"+
                        SPEncode.HtmlEncode(myWeb.Url)+
                        "'>" +
                        SPEncode.HtmlEncode(myWeb.Title) +
                        "</A>";
                    SPWebCollection mySubWebs = myWeb.GetSubwebsForCurrentUser();
                    // Only webs that have subwebs get the click handler and a + marker; leaves get
                    // non-breaking spaces instead. All start hidden until their parent is
                    // expanded.
                    if (mySubWebs.Count > 0)
					{
						myWebs += "<div id=x_"+i+"_"+j+" onclick='showHide(window.event,"+j+");' style='cursor:hand;margin-top:2;margin-right:"+Attr(Indent)+";margin-left:"+Attr(Indent)+";";
                        myWebs += "display:none'> + ";
					}
					else
					{
                        myWebs += "<div id=x_" + i + "_" + j + " style='margin-top:2;margin-right:" + Attr(Indent) + ";margin-left:" + Attr(Indent) + ";";
                        myWebs += "display:none'>&nbsp;&nbsp;&nbsp;";
					}
                    if (myWeb.Url == curSiteUrl)
					{
                        myWebs = myWebs + "<font id=open color='" + Attr(curColor) +"' face=Wingdings>1</font> <B>" + webName + "</B>";
					}
					else
					{
                        myWebs = myWebs + "<font color='" + Attr(othersColor) + "' face=Wingdings>0</font> " + webName;
					}
                    // Recursing before the closing tag places child divs inside this one, where
                    // showHide finds them as children from index 2.
                    myWebs = myWebs + listMySubWebs(mySubWebs, j + 1, curSiteUrl ) + "</div>";
                    i++;
				}
				catch {}
				finally { myWeb.Dispose(); }
			}
			return myWebs;
		}

		private static string Attr(string value)
		{
			return HttpUtility.HtmlAttributeEncode(value);
		}

		private string myScript()
		{
			// showHide cancels bubbling so only the clicked div toggles. A div's first two element
			// children are the font marker and the link, so children from index 2 are subweb divs;
			// child 2's display decides whether all are shown or hidden, and the first + or - in
			// the div's HTML is swapped to match.
			string showHideScript = "<script language=javascript>" +
				"function showHide(e,j){ " +
				"e.cancelBubble=true; " +
				"if(e.srcElement.children.length > 2) { "+
				" if(e.srcElement.children(2).style.display=='none') { "+

				"  for (i=2; i<e.srcElement.children.length; i++) "+
				"    {e.srcElement.children(i).style.display='block';}   "+

				"  var re = /\\+/i;  "+
				"   var s = e.srcElement.innerHTML ;  "+
				"   var l = s.search(re) ;  "+
				"   e.srcElement.innerHTML = s.substr(0,l-1) + '-' + s.substr(l+1) ;"+

				"  } else { "+
				"  for (i=2; i<e.srcElement.children.length; i++) "+
				"    {e.srcElement.children(i).style.display='none';}   "+

				"  var re = /\\-/i;  "+
				"   var s = e.srcElement.innerHTML ;  "+
				"   var l = s.search(re) ;  "+
				"   e.srcElement.innerHTML = s.substr(0,l-1) + '+' + s.substr(l+1) ;"+
				"     /* e.srcElement.innerHTML = e.srcElement.innerHTML.replace(re,'+') ;} */"+
				"  } "+
				"}"+
				"}</script>";
            string syncTreeButton = "<div id=synctree align='" + 
                Attr(SyncSide) + 
                "' style='cursor:hand;margin-top:2;margin-right:" +
                Attr(Indent) + ";margin-left:" + Attr(Indent) +
                "' onclick='synctree();' title = 'Sync tree'>  <font color='" +
                Attr(curColor) + "' face=Wingdings>ÛÜ</font> </div>";

            // synctree starts at the element with id open and walks up its ancestors, clicking
            // each DIV, until it reaches an element with id HTML or one with no parent.
            string syncTreeScript = "<script language=javascript>" +
                "function synctree(){\tvar el = document.all['open'];\tfor (el ; el.id != 'HTML'; el = el.parentElement){" +
                "\t\tif (el.tagName == 'DIV') { el.click(); } \t\tif (el.parentElement == null) { break; } \t} }" +
                "</script>";
            return showHideScript+syncTreeScript+syncTreeButton;
        }
        }
	}
	#endregion
