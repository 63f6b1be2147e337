/*
 * Writes a UTF-8 text file at tmpRecipient that lists the current email's recipients in To, Cc and
 * Other lines, after deleting any earlier copy. It first counts comma-separated entries in five
 * user properties on the email, and builds the listing only if the recipient count differs from at
 * least one of those counts. Each stage catches and logs its own exceptions, so a failure in one
 * stage does not stop the stages after it.
 */
using AddinExpress.MSO;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace SikkerMail
{
	public partial class AddinModule : ADXAddinModule
	{

		private void CreateRecipientFiles()
		{
			try
			{
				// Deleting first means no earlier file is left behind when this call writes
				// nothing.
				if (File.Exists(tmpRecipient))
				{
					File.Delete(tmpRecipient);
				}
				bool hasTo = false;
				bool hasCc = false;
				bool hasOther = false;
				string toLine = "To: ";
				string ccLine = "Cc: ";
				string bccLine = "Bcc: ";
				string otherLine = "Other: ";
				// The counts start at -1, which never equals a recipient count, so a property that
				// fails to read forces the listing to be built.
				int tunnelCount = -1;
				int encryptedCount = -1;
				int secureRecipientCount = -1;
				int tlsCount = -1;
				int insecureCount = -1;
				try
				{
					// The result is the number of commas: "a,b," splits into "a", "b" and "",
					// giving 3 - 1 = 2.
					tunnelCount = email.UserProperties[emailUserProperty_Tunnel].Value.ToString().Split(',').GetLength(0) - 1;
					encryptedCount = email.UserProperties[emailUserProperty_Encrypted].Value.ToString().Split(',').GetLength(0) - 1;
					secureRecipientCount = email.UserProperties[emailUserProperty_SecureRecipient].Value.ToString().Split(',').GetLength(0) - 1;
					tlsCount = email.UserProperties[emailUserProperty_Tls].Value.ToString().Split(',').GetLength(0) - 1;
					insecureCount = email.UserProperties[emailUserProperty_Insecure].Value.ToString().Split(',').GetLength(0) - 1;
				}
				catch (System.Exception ex)
				{
					Logger.LogException("CreateRecipientFiles() - Count different recipients types:" + Environment.NewLine +
						"Tunnel:" + tunnelCount + Environment.NewLine +
						"Encrypted:" + encryptedCount + Environment.NewLine +
						"SecureRecipient:" + secureRecipientCount + Environment.NewLine +
						"TLS:" + tlsCount + Environment.NewLine +
						"Insecure:" + insecureCount, ex);
				}
				// The listing is skipped only when all five counts equal the recipient count.
				if (email.Recipients.Count != tunnelCount || email.Recipients.Count != encryptedCount || email.Recipients.Count != secureRecipientCount || email.Recipients.Count != tlsCount || email.Recipients.Count != insecureCount)
				{
					try
					{
						foreach (Recipient recipient in email.Recipients)
						{
							string address = string.Empty;
							// An Address without "@" is resolved to an SMTP address through
							// GetSMTPAddressForRecipients.
							if (recipient.Address.Contains("@"))
							{
								address = recipient.Address;
							}
							else
							{
								address = this.GetSMTPAddressForRecipients(recipient);
							}
							string entry = recipient.Name + (recipient.Name.Contains("@") ? "" : (" <" + address + ">"));
							switch ((OlMailRecipientType)recipient.Type)
							{
								case OlMailRecipientType.olTo:
									toLine = toLine + entry + "; ";
									break;
								case OlMailRecipientType.olCC:
									ccLine = ccLine + entry + "; ";
									break;
								case OlMailRecipientType.olBCC:
									bccLine = bccLine + entry + "; ";
									break;
								default:
									otherLine = otherLine + entry + "; ";
									break;
							}
						}
					}
					catch (System.Exception ex)
					{
						Logger.LogException("CreateRecipientFiles() - Create recipients", ex);
					}
					try
					{
						// Every entry is followed by "; ", so a ";" means at least one entry was
						// added. Cutting at the last ";" and trimming turns "To: A; B; " into "To:
						// A; B".
						if (toLine.Contains(";"))
						{
							hasTo = true;
							toLine = toLine.Substring(0, toLine.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex)
					{
						Logger.LogException("CreateRecipientFiles() - TO", ex);
					}
					try
					{
						if (ccLine.Contains(";"))
						{
							hasCc = true;
							ccLine = ccLine.Substring(0, ccLine.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex)
					{
						Logger.LogException("CreateRecipientFiles() - CC", ex);
					}
					try
					{
						if (otherLine.Contains(";"))
						{
							hasOther = true;
							otherLine = otherLine.Substring(0, otherLine.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex)
					{
						Logger.LogException("CreateRecipientFiles() - Other", ex);
					}
					if (hasTo || hasCc || hasOther)
					{
						try
						{
							using (StreamWriter streamWriter = new StreamWriter(this.tmpRecipient, false, Encoding.UTF8))
							{
								// The Cc and Other lines are each prefixed with a newline, so when
								// To is absent the text starts with an empty line.
								streamWriter.WriteLine((hasTo ? toLine : "") + (hasCc ? (Environment.NewLine + ccLine) : "") + (hasOther ? (Environment.NewLine + otherLine) : ""));
								streamWriter.Close();
							}
						}
						catch (System.Exception ex)
						{
							Logger.LogException("CreateRecipientFiles() - Error creating Recipients.txt", ex);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("CreateRecipientFiles()", ex);
			}
		}
	}
}
