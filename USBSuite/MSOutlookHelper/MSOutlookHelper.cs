using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace MSOutlookHelper
{
	/// <summary>
	/// Backs the Outlook mailbox up into a .pst on the USB drive through Outlook's object model.
	/// </summary>
	public class MSOutlookHelper
	{
		private string pstPath = "";
		private decimal noOfDays = 0;
		private NameSpace outlookNameSpace = null;
		private MAPIFolder pstRoot = null;

		public MSOutlookHelper()
		{
		}

		public MSOutlookHelper(string pstPath, decimal noOfDays)
		{
			this.pstPath = pstPath;
			this.noOfDays = noOfDays;
		}

		public decimal NoOfDays
		{
			get { return noOfDays; }
			set { noOfDays = value; }
		}

		/// <summary>
		/// Outlook is installed when its application class is registered with the system.
		/// </summary>
		public bool IsOutlookInstalled()
		{
			RegistryKey key = Registry.ClassesRoot.OpenSubKey("Outlook.Application");
			if (key == null)
				return false;
			key.Close();
			return true;
		}

		private NameSpace Session
		{
			get
			{
				if (outlookNameSpace == null)
					outlookNameSpace = new ApplicationClass().GetNamespace("MAPI");
				return outlookNameSpace;
			}
		}

		/// <summary>
		/// The root folder of the backup .pst, opened in Outlook (and made) on first use.
		/// </summary>
		private MAPIFolder PstRoot
		{
			get
			{
				if (pstRoot == null)
				{
					Session.AddStore(pstPath);
					pstRoot = Session.Folders.GetLast();
				}
				return pstRoot;
			}
		}

		public void LaunchOutlook()
		{
			PstRoot.Display();
		}

		public TreeNode GetFolders(MAPIFolder folder)
		{
			TreeNode node = new TreeNode(folder.Name);
			foreach (MAPIFolder child in folder.Folders)
			{
				node.Nodes.Add(GetFolders(child));
			}
			return node;
		}

		/// <summary>
		/// Closes the old backup in Outlook and deletes its file.
		/// </summary>
		public void RemoveTrace()
		{
			if (pstRoot != null)
			{
				Session.RemoveStore(pstRoot);
				pstRoot = null;
			}
			if (File.Exists(pstPath))
				File.Delete(pstPath);
		}

		/// <summary>
		/// Copies the Inbox's mail into the .pst's Inbox: with lastDays, only the mail received in the
		/// last NoOfDays days.
		/// </summary>
		public void GetInboxItemsEx(bool lastDays)
		{
			MAPIFolder inbox = Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
			MAPIFolder target = FolderIn(PstRoot, inbox.Name);
			DateTime from = DateTime.Now.AddDays(-(double)noOfDays);
			ArrayList mails = new ArrayList();
			foreach (object item in inbox.Items)
			{
				MailItem mail = item as MailItem;
				if (mail != null && (!lastDays || mail.ReceivedTime >= from))
					mails.Add(mail);
			}
			foreach (MailItem mail in mails)
			{
				MailItem copy = (MailItem)mail.Copy();
				copy.Move(target);
			}
		}

		/// <summary>
		/// Copies each checked folder of the tree (built by GetFolders from the mailbox) into the .pst
		/// at the same place; the Inbox itself is left out when chkInbox has already sent its mail.
		/// </summary>
		public void TransferPersonalFolders(TreeView tree, CheckBox chkInbox)
		{
			MAPIFolder mailbox = Session.Folders.GetFirst();
			string inboxName = Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Name;
			foreach (TreeNode root in tree.Nodes)
			{
				foreach (TreeNode node in root.Nodes)
				{
					TransferFolder(node, mailbox, new ArrayList(), chkInbox.Checked ? inboxName : null);
				}
			}
		}

		private void TransferFolder(TreeNode node, MAPIFolder parent, ArrayList path, string skip)
		{
			MAPIFolder source = FindFolder(parent, node.Text);
			if (source == null)
				return;
			bool inboxSent = path.Count == 0 && node.Text == skip;
			if (node.Checked && !inboxSent)
			{
				MAPIFolder target = PstRoot;
				foreach (string name in path)
					target = FolderIn(target, name);
				source.CopyTo(target);
				return;
			}
			path.Add(node.Text);
			foreach (TreeNode child in node.Nodes)
			{
				TransferFolder(child, source, path, skip);
			}
			path.RemoveAt(path.Count - 1);
		}

		public void TransferCalendar()
		{
			Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).CopyTo(PstRoot);
		}

		public void TransferContacts()
		{
			Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts).CopyTo(PstRoot);
		}

		/// <summary>
		/// The subfolder of that name, or null when there is none.
		/// </summary>
		private MAPIFolder FindFolder(MAPIFolder parent, string name)
		{
			foreach (MAPIFolder folder in parent.Folders)
			{
				if (folder.Name == name)
					return folder;
			}
			return null;
		}

		/// <summary>
		/// The subfolder of that name, added when it is missing.
		/// </summary>
		private MAPIFolder FolderIn(MAPIFolder parent, string name)
		{
			return FindFolder(parent, name) ?? parent.Folders.Add(name, null);
		}
	}
}
