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

		/// <summary>
		/// Writes the recipient list file only when the stored per-class recipient counts disagree
		/// with the message's recipient count. Every failure is logged and swallowed, so the caller
		/// never sees an exception.
		/// </summary>
		private void CreateRecipientFiles()
		{
			try
			{
				// The old file is removed first, so a stale list never survives when this call
				// writes nothing.
				if (File.Exists(tmpRecipient))
				{
					File.Delete(tmpRecipient);
				}
				bool flag = false;
				bool flag2 = false;
				bool flag3 = false;
				string text = "To: ";
				string text2 = "Cc: ";
				string text3 = "Bcc: ";
				string text4 = "Other: ";
				// -1 marks a count that could not be read. If any property read throws, its count
				// stays -1, the mismatch test fires, and the file is written.
				int num = -1;
				int num2 = -1;
				int num3 = -1;
				int num4 = -1;
				int num5 = -1;
				try
				{
					// Each count is the number of commas. A stored "a,b," gives 3 parts, minus 1 =
					// 2, so the count is only right when every entry ends with a comma.
					num = email.UserProperties[emailUserProperty_Tunnel].Value.ToString().Split(',').GetLength(0) - 1;
					num2 = email.UserProperties[emailUserProperty_Encrypted].Value.ToString().Split(',').GetLength(0) - 1;
					num3 = email.UserProperties[emailUserProperty_SecureRecipient].Value.ToString().Split(',').GetLength(0) - 1;
					num4 = email.UserProperties[emailUserProperty_Tls].Value.ToString().Split(',').GetLength(0) - 1;
					num5 = email.UserProperties[emailUserProperty_Insecure].Value.ToString().Split(',').GetLength(0) - 1;
				}
				catch (System.Exception ex)
				{
					Logger.LogException(string.Concat(new string[]
					{
						"CreateRecipientFiles() - Count different recipients types:",
						Environment.NewLine,
						"Tunnel:",
						num.ToString(),
						Environment.NewLine,
						"Encrypted:",
						num2.ToString(),
						Environment.NewLine,
						"SecureRecipient:",
						num3.ToString(),
						Environment.NewLine,
						"TLS:",
						num4.ToString(),
						Environment.NewLine,
						"Insecure:",
						num5.ToString()
					}), ex);
				}
				// One mismatching count is enough to rebuild the file.
				if (email.Recipients.Count != num || email.Recipients.Count != num2 || email.Recipients.Count != num3 || email.Recipients.Count != num4 || email.Recipients.Count != num5)
				{
					try
					{
						foreach (Recipient obj in email.Recipients)
						{
							string arg = string.Empty;
							// Addresses without "@" are resolved to SMTP form through
							// GetSMTPAddressForRecipients.
							if (obj.Address.ToString().Contains("@"))
							{
								arg = obj.Address.ToString();
							}
							else
							{
								arg = this.GetSMTPAddressForRecipients(obj);
							}
							// A display name that already contains "@" is written bare. Otherwise
							// the address is added in angle brackets.
							string arg2 = obj.Name + (obj.Name.Contains("@") ? "" : (" <" + arg + ">"));
							switch ((OlMailRecipientType)obj.Type)
							{
								case OlMailRecipientType.olTo:
									text = text + arg2 + "; ";
									break;
								case OlMailRecipientType.olCC:
									text2 = text2 + arg2 + "; ";
									break;
								case OlMailRecipientType.olBCC:
									text3 = text3 + arg2 + "; ";
									break;
								default:
									text4 = text4 + arg2 + "; ";
									break;
							}
						}
					}
					catch (System.Exception ex2)
					{
						Logger.LogException("CreateRecipientFiles() - Create recipients", ex2);
					}
					try
					{
						// Finding ";" means at least one recipient was added. The trailing "; " is
						// cut off, so "To: A; B; " becomes "To: A; B".
						if (text.Contains(";"))
						{
							flag = true;
							text = text.Substring(0, text.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex3)
					{
						Logger.LogException("CreateRecipientFiles() - TO", ex3);
					}
					try
					{
						if (text2.Contains(";"))
						{
							flag2 = true;
							text2 = text2.Substring(0, text2.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex4)
					{
						Logger.LogException("CreateRecipientFiles() - CC", ex4);
					}
					try
					{
						if (text4.Contains(";"))
						{
							flag3 = true;
							text4 = text4.Substring(0, text4.LastIndexOf(";")).Trim();
						}
					}
					catch (System.Exception ex5)
					{
						Logger.LogException("CreateRecipientFiles() - Other", ex5);
					}
					// Bcc recipients are collected but never written. A file with only Bcc
					// recipients is not created.
					if (flag || flag2 || flag3)
					{
						try
						{
							using (StreamWriter streamWriter = new StreamWriter(this.tmpRecipient, false, Encoding.UTF8))
							{
								streamWriter.WriteLine((flag ? text : "") + (flag2 ? (Environment.NewLine + text2) : "") + (flag3 ? (Environment.NewLine + text4) : ""));
								streamWriter.Close();
							}
						}
						catch (System.Exception ex6)
						{
							Logger.LogException("CreateRecipientFiles() - Error creating Recipients.txt", ex6);
						}
					}
				}
			}
			catch (System.Exception ex7)
			{
				Logger.LogException("CreateRecipientFiles()", ex7);
			}
		}
	}
}
