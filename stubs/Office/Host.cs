// Stand-in for the host's object model (not the vendor's library): the part a stand-in host
// window and tests drive. Host API (all in-memory, one session per process):
//
//   StandInHost.StartSession(currentUser, addressBook) -> Application
//       Starts (or restarts) the one session: Inbox, Outbox, Sent Items, Drafts; currentUser is
//       "x@y", "Name <x@y>" or an address-book name; addressBook maps display name to SMTP
//       address (those names resolve to Exchange-style addresses). new Application() and
//       ADXAddinModule.HostApplication attach to it.
//   StandInHost.RaiseStartup(module) / CompleteStartup(module)
//       Raise ADXOutlookAppEvents.Startup / the module's AddinStartupComplete.
//   StandInHost.RaiseNewInspector(module, inspector) / RaiseInspectorClose(module, inspector)
//   StandInHost.RaiseItemSend(module, item) -> bool
//       Raise ItemSend; true when the add-in cancelled. If not, the host calls item.Send().
//   StandInHost.RibbonControls(module) -> IList<ADXRibbonControl>
//       The controls built with the module's container, in the order they were built.
//   StandInHost.Click(control)
//       A click on a button or checkbox (a checkbox toggles Pressed first, then OnClick).
//   StandInHost.OpenMenu(menu) -> IList<ADXRibbonControl>
//       Opens a menu: a dynamic one raises OnCreate; gives the menu's controls afterwards.
//   ADXRibbonControl.PropertyChanged (INotifyPropertyChanged)
//       Raised for every change of a control's state, including its Controls, on the thread that
//       made it (the add-in also changes controls from pool threads).
//   StandInHost.NewMail() / Reply(original) -> MailItem
//       A new mail in Drafts; a reply (in Drafts) to the original's sender with "RE: " subject
//       and the original's conversation topic.
//   StandInHost.OpenInspector(item) -> Inspector
//       An inspector whose CurrentItem is the item (then RaiseNewInspector).
//   MailItem.SenderName / SenderEmailAddress (settable), MailItem.Headers (internet headers),
//   UserProperty.Name; received mail is put in a folder with folder.Items.Add().
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public static class StandInHost
    {
        public static Microsoft.Office.Interop.Outlook.Application StartSession(string currentUser, IDictionary<string, string> addressBook)
        {
            NameSpace.Running = new NameSpace(currentUser, addressBook ?? new Dictionary<string, string>());
            return new Microsoft.Office.Interop.Outlook.Application();
        }

        public static void RaiseStartup(ADXAddinModule module)
        {
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>(module))
            {
                events.RaiseStartup();
            }
        }

        public static void CompleteStartup(ADXAddinModule module)
        {
            module.RaiseStartupComplete();
        }

        public static void RaiseNewInspector(ADXAddinModule module, Inspector inspector)
        {
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>(module))
            {
                events.RaiseNewInspector(inspector);
            }
        }

        public static void RaiseInspectorClose(ADXAddinModule module, Inspector inspector)
        {
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>(module))
            {
                events.RaiseInspectorClose(inspector);
            }
        }

        public static bool RaiseItemSend(ADXAddinModule module, object item)
        {
            var e = new ADXOlItemSendEventArgs(item);
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>(module))
            {
                events.RaiseItemSend(e);
            }
            return e.Cancel;
        }

        public static IList<ADXRibbonControl> RibbonControls(ADXAddinModule module)
        {
            return Components<ADXRibbonControl>(module).ToList();
        }

        public static void Click(ADXRibbonControl control)
        {
            control.Click();
        }

        public static IList<ADXRibbonControl> OpenMenu(ADXRibbonMenu menu)
        {
            return menu.Open();
        }

        public static MailItem NewMail()
        {
            return (MailItem)Session().GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Add();
        }

        public static MailItem Reply(MailItem original)
        {
            MailItem reply = NewMail();
            reply.Subject = "RE: " + original.Subject;
            reply.Topic = original.ConversationTopic;
            if (original.SenderEmailAddress.Length > 0)
            {
                reply.Recipients.Add(original.SenderName.Length > 0 ? original.SenderName + " <" + original.SenderEmailAddress + ">" : original.SenderEmailAddress);
            }
            return reply;
        }

        public static Inspector OpenInspector(object item)
        {
            return new Inspector(item);
        }

        private static NameSpace Session()
        {
            return NameSpace.Running ?? throw new InvalidOperationException("The mail client is not running.");
        }

        private static IEnumerable<T> Components<T>(ADXAddinModule module)
        {
            IContainer container = module.GetContainer();
            return container == null ? Enumerable.Empty<T>() : container.Components.OfType<T>();
        }
    }
}
