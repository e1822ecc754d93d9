/*
 * Each test renders one web part through Example.Program.Render on site.xml and checks fragments
 * of the HTML it returns. The page URL decides the current web: SPControl.GetContextWeb picks the
 * web whose url is the longest prefix of that URL. The class name is resolved as
 * partClass.partClass in the assembly partClass, and each Property=Value is set on the part by
 * reflection. Every call sets HttpContext.Current again and reloads the file, so the tests share
 * only site.xml, and web IDs are new Guids on each load.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Renders each web part as the example's host does, on example/site.xml.
	/// </summary>
	public class WebPartTests
	{
		/// <summary>
		/// Wraps Example.Program.Render with the content file fixed, so each test passes only the
		/// page URL, the part class and the tool-pane settings.
		/// </summary>
		private static string Render(string pageUrl, string partClass, params string[] properties)
		{
			// The file is looked up beside the test assembly, so site.xml has to be copied to the
			// build output.
			string site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml");
			// Each setting must name a public property of the part, or Render throws
			// ArgumentException; a setting without '=' sets that property to "".
			return Example.Program.Render(site, pageUrl, partClass, properties);
		}

		[Fact]
		public void AreasTreeFromTheEveryoneArea()
		{
			string html = Render("http://portal/projects/apollo/default.aspx", "SPS_areaTree");
			Assert.Contains("<div id=x_0_0 style='cursor:hand;margin-top:2;margin-right:10;margin-left:10' onclick='showHide(window.event,0);' style='display:block'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal'>Portal</A><div id=x_0_1", html);
			Assert.Contains("onclick='showHide(window.event,1);' style='cursor:hand;margin-top:2;margin-right:10;margin-left:10;display:none'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal/projects'>Projects</A><div id=x_0_2", html);
			Assert.Contains("style='margin-top:2;margin-right:10;margin-left:10;display:none'>&nbsp;&nbsp;&nbsp;<font id=open color='Peach' face=Wingdings>1</font> <B><A HREF='http://portal/projects/apollo'>Apollo</A></B></div>", html);
			Assert.Contains("<A HREF='http://portal/sales'>Sales</A><div id=x_0_2", html);
		}

		[Fact]
		public void AreasTreeFromRoot()
		{
			// Root=Sales is expected to start the tree at Sales, which is why neither Portal nor
			// Projects may appear.
			string html = Render("http://portal/sales/europe/default.aspx", "SPS_areaTree", "Root=Sales");
			Assert.DoesNotContain("Portal</A>", html);
			Assert.DoesNotContain("Projects", html);
			Assert.Contains("onclick='showHide(window.event,1);' style='cursor:hand;margin-top:2;margin-right:10;margin-left:10;display:block'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal/sales'>Sales</A><div id=x_0_2 style='margin-top:2;margin-right:10;margin-left:10;display:none'>", html);
			Assert.Contains("<B><A HREF='http://portal/sales/europe'>Europe</A></B></div></div>", html);
			// Here the root and the current area are the same, Europe, and its entry is expected
			// to be displayed (display:block) rather than hidden.
			Assert.Contains("display:block'>&nbsp;&nbsp;&nbsp;<font id=open", Render("http://portal/sales/europe/default.aspx", "SPS_areaTree", "Root=Europe"));
		}

		[Fact]
		public void SitesTree()
		{
			// CurColor is expected only on the marker of the current web, Gemini; the other
			// entries keep Blue.
			string html = Render("http://portal/projects/gemini/default.aspx", "WSS_sitesTree", "CurColor=red");
			Assert.Contains("onclick='showHide(window.event,0);' style='display:block'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal'>Portal</A><div id=x_1_1", html);
			Assert.Contains("<div id=x_1_1 onclick='showHide(window.event,1);' style='cursor:hand;margin-top:2;margin-right:10;margin-left:10;display:none'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal/projects'>Projects</A><div id=x_1_2 style='margin-top:2;margin-right:10;margin-left:10;display:none'>", html);
			Assert.Contains("<font id=open color='red' face=Wingdings>1</font> <B><A HREF='http://portal/projects/gemini'>Gemini</A></B></div></div>", html);
			Assert.Contains("<A HREF='http://portal/sales'>Sales</A><div id=x_1_2", html);
		}

		[Fact]
		public void DocumentLibraryTree()
		{
			// On the root web, each library's link is expected to be the web url plus
			// /name/Forms/AllItems.aspx, and libraries are nested beneath it.
			string html = Render("http://portal/default.aspx", "WSS_1siteTree");
			Assert.Contains("<font color='Peach' face=Wingdings>&</font> <A HREF='http://portal'>Portal</A><div id=x_1_1", html);
			Assert.Contains("<div id=x_1_1 style='cursor:hand;margin-top:2;margin-right:10;margin-left:10;display:none'  onclick='showHide(window.event,1);'> + <font color='Blue' face=Wingdings>0</font> <A HREF='http://portal/Specs/Forms/AllItems.aspx'>Specs</A><div id=x_1_2 style='margin-top:2;margin-right:10;margin-left:10;display:none'>", html);
			Assert.Contains("<A HREF='http://portal/Drafts/Forms/AllItems.aspx'>Drafts</A></div></div><div id=x_2_1", html);
			Assert.Contains("<A HREF='http://portal/Reports/Forms/AllItems.aspx'>Reports</A></div></div>", html);
			// The list "Q&A" is found by its own name, and its entry giving Specs the parent Drafts is left out.
			Assert.EndsWith("<A HREF='http://portal/Specs/Forms/AllItems.aspx'>Specs</A><div id=x_1_2 style='margin-top:2;margin-right:10;margin-left:10;display:none'>&nbsp;&nbsp;&nbsp;<font color='Blue' face=Wingdings>0</font> <A HREF='http://portal/Drafts/Forms/AllItems.aspx'>Drafts</A></div></div></div>", Render("http://portal/default.aspx", "WSS_1siteTree", "DoclibName=Q&A"));
		}

		[Fact]
		public void WhatTheUserMayNotViewIsLeftOutWithItsSubtree()
		{
			// Each tree is rendered from the root page, with no root setting and with
			// Root=Payroll, and every one is expected to lack the entries that the user may not
			// view.
			string areas = Render("http://portal/default.aspx", "SPS_areaTree");
			string areasFromRoot = Render("http://portal/default.aspx", "SPS_areaTree", "Root=Payroll");
			string sites = Render("http://portal/default.aspx", "WSS_sitesTree");
			string libraries = Render("http://portal/default.aspx", "WSS_1siteTree");
			Assert.DoesNotContain("http://portal/hr", areas);
			Assert.DoesNotContain("Payroll", areasFromRoot);
			Assert.DoesNotContain("http://portal/hr", sites);
			Assert.DoesNotContain("Payroll", libraries);
			Assert.DoesNotContain("Payslips", libraries);
		}

		[Fact]
		public void TheTopAreaAndWebCarryIdOpenWhenCurrent()
		{
			Assert.Contains("<font id=open color='Peach' face=Wingdings>1</font> <B><A HREF='http://portal'>Portal</A></B>", Render("http://portal/default.aspx", "SPS_areaTree"));
			Assert.Contains("<font id=open color='Peach' face=Wingdings>1</font> <B><A HREF='http://portal'>Portal</A></B>", Render("http://portal/default.aspx", "WSS_sitesTree"));
		}

		[Fact]
		public void AMissingConfigurationListIsAProblem()
		{
			// The message of the ArgumentException thrown by SPListCollection's indexer is
			// expected to be the whole output after "Problem : ", HTML-encoded so that its quotes
			// come out as &#39;.
			Assert.Equal("Problem : List &#39;nosuchlist&#39; does not exist at site with URL &#39;http://portal&#39;.", Render("http://portal/default.aspx", "WSS_1siteTree", "DoclibName=nosuchlist"));
		}

		[Fact]
		public void PropertyValuesAreAttributeEncoded()
		{
			// Every setting holds a quote that would end an HTML attribute. The asserts expect no
			// raw copy of it in any tree, and the single quotes encoded as &#39;.
			string areas = Render("http://portal/projects/default.aspx", "SPS_areaTree", "CurColor=x' onclick='y", "OthersColor=x' onclick='y", "Indent=1\"2", "SyncSide=x' onclick='y");
			string sites = Render("http://portal/default.aspx", "WSS_sitesTree", "OthersColor=x' onclick='y", "Indent=1\"2");
			string libraries = Render("http://portal/default.aspx", "WSS_1siteTree", "OthersColor=x' onclick='y", "Indent=1\"2");
			Assert.DoesNotContain("x' onclick='y", areas);
			Assert.DoesNotContain("1\"2", areas);
			Assert.Contains("<font id=open color='x&#39; onclick=&#39;y' face=Wingdings>1</font> <B><A HREF='http://portal/projects'>", areas);
			Assert.DoesNotContain("x' onclick='y", sites);
			Assert.DoesNotContain("1\"2", sites);
			Assert.DoesNotContain("x' onclick='y", libraries);
			Assert.DoesNotContain("1\"2", libraries);
			Assert.Contains("<font color='x&#39; onclick=&#39;y' face=Wingdings>0</font> <A HREF='http://portal/Specs", libraries);
		}
	}
}
