// Stand-in for Windows SharePoint Services (namespace Microsoft.SharePoint), which can't be had
// here: only what the web parts call. Its content is one site collection read from one XML file.
// The root element is the root web; webs nest; a web has a title and a url and holds lists; a
// list has a title and holds items, whose attributes are the item's fields. A web or list with
// denied="true" is one that the current user may not view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
	public class SPSite
	{
		internal readonly List<SPWeb> Webs = new List<SPWeb>();

		public SPWeb RootWeb { get; private set; }

		/// <summary>
		/// Reads the site collection from a content file.
		/// </summary>
		public static SPSite Load(string contentFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(contentFile);
			SPSite site = new SPSite();
			site.RootWeb = new SPWeb(site, doc.DocumentElement);
			return site;
		}
	}

	public class SPWeb : IDisposable
	{
		internal readonly List<SPWeb> Subwebs = new List<SPWeb>();
		internal readonly bool Denied;

		internal SPWeb(SPSite site, XmlElement element)
		{
			ID = Guid.NewGuid();
			Title = element.GetAttribute("title");
			Url = element.GetAttribute("url");
			Denied = element.GetAttribute("denied") == "true";
			Lists = new SPListCollection(Url, element.SelectNodes("list"));
			site.Webs.Add(this);
			foreach (XmlElement child in element.SelectNodes("web"))
				Subwebs.Add(new SPWeb(site, child));
		}

		public Guid ID { get; private set; }
		public string Title { get; private set; }
		public string Url { get; private set; }
		public SPListCollection Lists { get; private set; }

		/// <summary>
		/// The child webs that the current user may view.
		/// </summary>
		public SPWebCollection GetSubwebsForCurrentUser()
		{
			return new SPWebCollection(Subwebs.FindAll(w => !w.Denied));
		}

		/// <summary>
		/// The stand-in's webs live in memory and hold nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class SPWebCollection : IEnumerable
	{
		private readonly List<SPWeb> webs;

		internal SPWebCollection(List<SPWeb> webs)
		{
			this.webs = webs;
		}

		public int Count { get { return webs.Count; } }

		public IEnumerator GetEnumerator()
		{
			return webs.GetEnumerator();
		}
	}

	public class SPListCollection
	{
		private readonly string webUrl;
		private readonly List<SPList> lists = new List<SPList>();

		internal SPListCollection(string webUrl, XmlNodeList elements)
		{
			this.webUrl = webUrl;
			foreach (XmlElement element in elements)
				lists.Add(new SPList(element));
		}

		public SPList this[string title]
		{
			get
			{
				SPList list = lists.Find(l => l.Title == title);
				if (list == null)
					throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + webUrl + "'.");
				return list;
			}
		}
	}

	public class SPList
	{
		internal readonly string Title;
		private readonly List<SPListItem> items = new List<SPListItem>();

		internal SPList(XmlElement element)
		{
			Title = element.GetAttribute("title");
			List<string> fieldNames = new List<string>();
			foreach (XmlElement itemElement in element.SelectNodes("item"))
			{
				items.Add(new SPListItem(itemElement));
				foreach (XmlAttribute field in itemElement.Attributes)
					if (!fieldNames.Contains(field.Name)) fieldNames.Add(field.Name);
			}
			Fields = new SPFieldCollection(fieldNames);
			Permissions = new SPPermissionCollection(element.GetAttribute("denied") != "true");
		}

		public SPFieldCollection Fields { get; private set; }
		public SPPermissionCollection Permissions { get; private set; }

		/// <summary>
		/// The items that the query's CAML, a Where with one Eq of a field and a value, selects.
		/// </summary>
		public SPListItemCollection GetItems(SPQuery query)
		{
			XmlDocument caml = new XmlDocument();
			caml.LoadXml(query.Query);
			XmlNode eq = caml.SelectSingleNode("/Where/Eq");
			if (eq == null)
				throw new NotSupportedException("Only <Where><Eq> queries are supported: " + query.Query);
			string field = ((XmlElement)eq.SelectSingleNode("FieldRef")).GetAttribute("Name");
			string value = eq.SelectSingleNode("Value").InnerText;
			return new SPListItemCollection(items.FindAll(item => (string)item[field] == value));
		}
	}

	public class SPListItemCollection : IEnumerable
	{
		private readonly List<SPListItem> items;

		internal SPListItemCollection(List<SPListItem> items)
		{
			this.items = items;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class SPListItem
	{
		private readonly XmlElement element;

		internal SPListItem(XmlElement element)
		{
			this.element = element;
		}

		/// <summary>
		/// The field's value, or null where the item has none.
		/// </summary>
		public object this[string fieldName]
		{
			get { return element.HasAttribute(fieldName) ? element.GetAttribute(fieldName) : null; }
		}
	}

	public class SPFieldCollection
	{
		private readonly List<string> names;

		internal SPFieldCollection(List<string> names)
		{
			this.names = names;
		}

		public SPField this[string name]
		{
			get
			{
				if (!names.Contains(name))
					throw new ArgumentException("Field '" + name + "' does not exist in the list.");
				return new SPField(name);
			}
		}
	}

	public class SPField
	{
		internal SPField(string name)
		{
			Title = name;
		}

		public string Title { get; private set; }
	}

	public class SPQuery
	{
		public string Query { get; set; }
	}

	public class SPPermissionCollection
	{
		private readonly bool mayView;

		internal SPPermissionCollection(bool mayView)
		{
			this.mayView = mayView;
		}

		public bool DoesUserHavePermissions(SPRights rights)
		{
			return mayView;
		}
	}

	public enum SPRights
	{
		ViewPages = 1
	}
}
