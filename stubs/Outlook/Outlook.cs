// Stand-in for Microsoft Outlook and its interop assembly Microsoft.Office.Interop.Outlook,
// which these machines lack and no registry serves: only the types and members that USB Suite
// uses. A store (the profile's mailbox, or a .pst) is an XML file of this stand-in's own:
//   <store name="Personal Folders">
//     <folder name="Inbox" kind="Inbox"><item kind="Mail" subject="..." received="2026-12-01T09:00:00"/></folder>
//     <folder name="Contacts" kind="Contacts"><item kind="Contact" subject="..."/></folder>
//   </store>
// The mailbox lies where the environment variable OUTLOOK_STANDIN_MAILBOX says (a new default
// mailbox is made there when it is missing). Copies of items and folders are real copies into
// the target store's file. What Outlook is asked to show (Display) is recorded, one line each, in
// the file beside the mailbox named as it with ".log" added.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders { olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10 }

	public interface Application
	{
		NameSpace GetNamespace(string type);
	}

	public interface Search
	{
	}

	public class ApplicationClass : Application
	{
		private NameSpace session;

		internal static string MailboxPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("OUTLOOK_STANDIN_MAILBOX");
				if (path == null || path == "")
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookStandIn/mailbox.xml");
				return path;
			}
		}

		public NameSpace GetNamespace(string type)
		{
			if (session == null)
			{
				if (!File.Exists(MailboxPath))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(MailboxPath)));
					File.WriteAllText(MailboxPath, "<store name=\"Personal Folders\"><folder name=\"Inbox\" kind=\"Inbox\"/>"
						+ "<folder name=\"Calendar\" kind=\"Calendar\"/><folder name=\"Contacts\" kind=\"Contacts\"/></store>");
				}
				session = new NameSpace(MailboxPath);
			}
			return session;
		}
	}

	public class NameSpace
	{
		private readonly FoldersClass stores = new FoldersClass(new ArrayList());

		internal NameSpace(string mailbox)
		{
			stores.list.Add(Store.Open(mailbox));
		}

		public Folders Folders { get { return stores; } }

		public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
		{
			string kind = folderType.ToString().Substring("olFolder".Length);
			MAPIFolder mailbox = (MAPIFolder)stores.list[0];
			XmlNode node = mailbox.element.SelectSingleNode(".//folder[@kind='" + kind + "']");
			if (node == null)
				throw new InvalidOperationException("The mailbox has no " + kind + " folder.");
			return new MAPIFolder((XmlElement)node, mailbox.file);
		}

		/// <summary>Opens the .pst at the path, making a new empty one there when it is missing.</summary>
		public void AddStore(object store)
		{
			string path = (string)store;
			if (!File.Exists(path))
				File.WriteAllText(path, "<store name=\"Personal Folders\"/>");
			stores.list.Add(Store.Open(path));
		}

		public void RemoveStore(MAPIFolder folder)
		{
			foreach (MAPIFolder root in stores.list)
			{
				if (root.file == folder.file)
				{
					stores.list.Remove(root);
					return;
				}
			}
		}
	}

	internal static class Store
	{
		public static MAPIFolder Open(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return new MAPIFolder(doc.DocumentElement, path);
		}

		public static void Save(XmlElement element, string file)
		{
			element.OwnerDocument.Save(file);
		}
	}

	public class MAPIFolder
	{
		internal readonly XmlElement element;
		internal readonly string file;

		internal MAPIFolder(XmlElement element, string file)
		{
			this.element = element;
			this.file = file;
		}

		public string Name { get { return element.GetAttribute("name"); } }

		public Folders Folders
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (XmlElement child in element.SelectNodes("folder"))
					list.Add(new MAPIFolder(child, file));
				return new FoldersClass(list, this);
			}
		}

		public Items Items { get { return new Items(this); } }

		/// <summary>Copies this folder, its items and its subfolders into the destination folder.</summary>
		public MAPIFolder CopyTo(MAPIFolder destinationFolder)
		{
			XmlElement copy = (XmlElement)destinationFolder.element.OwnerDocument.ImportNode(element, true);
			copy.RemoveAttribute("kind");
			destinationFolder.element.AppendChild(copy);
			Store.Save(destinationFolder.element, destinationFolder.file);
			return new MAPIFolder(copy, destinationFolder.file);
		}

		public void Display()
		{
			File.AppendAllText(ApplicationClass.MailboxPath + ".log", "Display " + Path.GetFullPath(file) + " " + Name + "\n");
		}
	}

	public interface Folders : IEnumerable
	{
		MAPIFolder GetFirst();
		MAPIFolder GetLast();
		MAPIFolder Add(string name, object type);
	}

	public class FoldersClass : Folders
	{
		internal readonly ArrayList list;
		private readonly MAPIFolder parent;

		internal FoldersClass(ArrayList list, MAPIFolder parent = null)
		{
			this.list = list;
			this.parent = parent;
		}

		public MAPIFolder GetFirst() { return list.Count > 0 ? (MAPIFolder)list[0] : null; }
		public MAPIFolder GetLast() { return list.Count > 0 ? (MAPIFolder)list[list.Count - 1] : null; }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

		public MAPIFolder Add(string name, object type)
		{
			XmlElement folder = parent.element.OwnerDocument.CreateElement("folder");
			folder.SetAttribute("name", name);
			parent.element.AppendChild(folder);
			Store.Save(parent.element, parent.file);
			MAPIFolder added = new MAPIFolder(folder, parent.file);
			list.Add(added);
			return added;
		}
	}

	public class Items : IEnumerable
	{
		private readonly MAPIFolder folder;

		internal Items(MAPIFolder folder)
		{
			this.folder = folder;
		}

		/// <summary>Mail comes as MailItem; the other items (contacts, appointments) as plain objects.</summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList items = new ArrayList();
			foreach (XmlElement item in folder.element.SelectNodes("item"))
				items.Add(item.GetAttribute("kind") == "Mail" ? new MailItemClass(item, folder) : (object)item);
			return items.GetEnumerator();
		}
	}

	public interface MailItem
	{
		DateTime ReceivedTime { get; }
		object Copy();
		object Move(MAPIFolder destFldr);
	}

	public class MailItemClass : MailItem
	{
		private readonly XmlElement element;
		private readonly MAPIFolder folder;

		internal MailItemClass(XmlElement element, MAPIFolder folder)
		{
			this.element = element;
			this.folder = folder;
		}

		public DateTime ReceivedTime
		{
			get { return XmlConvert.ToDateTime(element.GetAttribute("received"), XmlDateTimeSerializationMode.Local); }
		}

		/// <summary>A copy of the mail in the same folder.</summary>
		public object Copy()
		{
			XmlElement copy = (XmlElement)element.CloneNode(true);
			folder.element.AppendChild(copy);
			Store.Save(folder.element, folder.file);
			return new MailItemClass(copy, folder);
		}

		public object Move(MAPIFolder destFldr)
		{
			XmlElement moved = (XmlElement)destFldr.element.OwnerDocument.ImportNode(element, true);
			destFldr.element.AppendChild(moved);
			element.ParentNode.RemoveChild(element);
			Store.Save(folder.element, folder.file);
			Store.Save(destFldr.element, destFldr.file);
			return new MailItemClass(moved, destFldr);
		}
	}
}
