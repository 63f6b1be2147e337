/*
 * Reads SikkerMail settings for the current Windows user from Active Directory and writes them to
 * a local XML config file. Instance builds the single object and calls Init once. Init sets
 * defaults, finds the user by sAMAccountName, collects the user's groups from tokenGroups and
 * searches for those groups. Each group found goes to HandleADSearchResult, which parses relevant
 * attribute values into setting IDs and updates the inherited properties, the mailbox list and a
 * lazily created EBoksData tree. Afterwards Init logs absent flags, corrects an invalid flag pair
 * and, when IsUsed is true, calls CreateLocalConfigFile. Failures are logged rather than thrown,
 * so defaults stay in place and ConnectedToAD turns false when the lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Policy;
using System.DirectoryServices;

namespace SikkerMail
{
  /// <summary>
  /// Loads AD Settings
  /// </summary>
  public class AdSettings : AppSettings
  {
    /// <summary>
    /// Setting IDs matched against the keys that SpiritFormat.ParseSettings returns. Each ID
    /// selects one branch in HandleADSearchResult, and an ID with no constant here is logged as
    /// ignored. They are compared as strings with ==, so "187" and "0187" do not match each other.
    /// </summary>
    private const string fenririaSikkermail_Mailboxes = "187";
    private const string fenririaSikkermail_EBoks_Kunde = "200";
    private const string fenririaSikkermail_EBoks_AfsenderSystem = "201";
    private const string fenririaSikkermail_EBoks_Materiale = "202";
    private const string fenririaSikkermail_EBoks_AfhentningsSystem = "203";
    private const string fenririaSikkermail_EBoks_Postkasse = "204";
    private const string fenririaSikkermail_EBoks_Emne = "205";
    private const string fenririaSikkermail_EBoks_Register = "206";
    private const string fenririaSikkermail_ProxyServer = "207";
    private const string fenririaSikkermail_AdvancedView = "208";
    private const string fenririaSikkermail_SendTlsAsSecure = "209";
    private const string fenririaSikkermail_EboksEmail = "210";
    private const string fenririaSikkermail_DefaultSendAlwaysAsSecure = "211";
    private const string fenririaSikkermail_AlwaysRemoveUnsecureRecipients = "212";
    private const string fenririaSikkermail_ForcedSendSecure = "213";
    private const string fenririaSikkermail_UseSafePortal = "214";
    private const string fenririaSikkermail_SafePortalAskMe = "215";
    private const string fenririaSikkermail_MultipleEboksAccounts = "216";
    private const string fenririaSikkermail_NoLocalCertificate = "217";
    private const string fenririaSikkermail_ExtraLogging = "218";
    private const string fenririaSikkermail_HideEboksWhenDisabled = "219";
    private const string fenririaSikkermail_TLSColorYellow = "220";

    /// <summary>
    /// Becomes true once the first EBoks setting creates eboks_data, so later EBoks settings add to
    /// the same tree instead of replacing it.
    /// </summary>
    private bool initialized_DKAL;
    /// <summary>
    /// Each flag records whether AD supplied the matching setting at all, whatever its value. Init
    /// logs a 'missing' line for every flag still false. Only these seven settings are checked this
    /// way.
    /// </summary>
    private bool attributeAdvancedView;
    private bool attributeDefaultSendAlwaysAsSecure;
    private bool attributeAlwaysRemoveUnsecureRecipients;
    private bool attributeForcedSendSecure;
    private bool attributeUseSafePortal;
    private bool attributeSafePortalAskMe;
    private bool attributeNoLocalCertificate;

    #region Singleton

    /// <summary>
    /// Set true at the start of Init and set false when the user or group lookup throws. When
    /// false, some or all values come from the defaults Init sets.
    /// </summary>
    public bool ConnectedToAD { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    protected AdSettings()
    {
    }

    /// <summary>
    /// Escapes a value for use inside an LDAP search filter.
    /// </summary>
    /// <param name="value">Raw value</param>
    /// <returns>Escaped value</returns>
    private static string EscapeLdapFilterValue(string value)
    {
      // A null value is passed back unchanged, and an empty string yields an empty string.
      if (value == null)
      {
        return value;
      }
      // Each filter-special character becomes a backslash plus its two-digit hex code, so a user
      // name 'a*b' turns into 'a\2ab' and matches a literal asterisk rather than acting as a
      // wildcard. All other characters are copied as they are.
      StringBuilder sb = new StringBuilder();
      foreach (char c in value)
      {
        switch (c)
        {
          case '\\': sb.Append("\\5c"); break;
          case '*': sb.Append("\\2a"); break;
          case '(': sb.Append("\\28"); break;
          case ')': sb.Append("\\29"); break;
          case '\0': sb.Append("\\00"); break;
          default: sb.Append(c); break;
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Initializes default AD values and searches AD for values.
    /// </summary>
    private void Init()
    {
      // Login name of the process's user, searched for as the sAMAccountName.
      string userName = System.Environment.UserName;

      // Defaults
      this.ConnectedToAD = true;

      // Cleared so the first EBoks setting read from AD builds a fresh EBoksData.
      this.initialized_DKAL = false;

      // Defaults are set before any AD access, so a setting that no group supplies, or a failed
      // lookup, leaves these values in effect. AlwaysRemoveUnsecureRecipients is the one default
      // set to true, matching its parser, which treats anything but '0' or 'false' as true.
      this.ProxyServer = "";
      this.EboksEmail = "";
      this.AdvancedView = false;
      this.DefaultSendAlwaysAsSecure = false;
      this.AlwaysRemoveUnsecureRecipients = true;
      this.ExtraLogging = false;
      this.ForcedSendSecure = false;
      this.UseSafePortal = false;
      this.SafePortalAskMe = false;
      this.NoLocalCertificate = false;
      this.MultipleEboksAccounts = false;
      this.HideEboksWhenDisabled = false;
      this.TLSColorYellow = false;
      // Mailbox list filled from the Mailboxes setting; it starts empty on each Init.
      this.ListValues = new Dictionary<string, string>();

      //Search AD
      try
      {
        // A DirectoryEntry built without a path binds to the current domain, so both searches
        // below run against that domain.
        DirectorySearcher ldapSearcher = new DirectorySearcher(new DirectoryEntry());
        // TimeSpan counts 100-nanosecond ticks, so 5,000,000 ticks is 0.5 seconds on the client.
        // The next two lines give server limits of 50,000,000 ticks (5 seconds) and 10,000,000
        // ticks (1 second).
        ldapSearcher.ClientTimeout = new TimeSpan(5000000);
        ldapSearcher.ServerTimeLimit = new TimeSpan(50000000);
        ldapSearcher.ServerPageTimeLimit = new TimeSpan(10000000);
        try
        {
          #region Search AD Group Settings

          // Finds the user's own account first. The name is escaped so characters such as '(' or
          // '*' in it are matched literally.
          ldapSearcher.Filter = String.Format("(&(objectClass=user)(sAMAccountName={0}))", EscapeLdapFilterValue(userName));
          // FindOne returns null when no account matches. GetDirectoryEntry then throws, and the
          // catch below marks AD as not connected.
          DirectoryEntry ldapEntry = ldapSearcher.FindOne().GetDirectoryEntry();
          // tokenGroups is a constructed attribute that is returned only when requested
          // explicitly, so the cache is refreshed for it before reading. It holds the SIDs of the
          // user's groups, nested memberships included.
          ldapEntry.RefreshCache(new string[] { "tokenGroups" });

          string groups = "";
          // Each value is a binary SID, which SecurityIdentifier reads starting at offset 0.
          for (int i = 0; i < ldapEntry.Properties["tokenGroups"].Count; i++)
          {
            System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(
                (byte[])ldapEntry.Properties["tokenGroups"][i], 0);

            // Translate throws if a SID cannot be mapped, such as a foreign or deleted group. That
            // group is skipped and the others are still read.
            System.Security.Principal.NTAccount nt;
            try { nt = (System.Security.Principal.NTAccount)sid.Translate(typeof(System.Security.Principal.NTAccount)); }
            catch (System.Security.Principal.IdentityNotMappedException) { continue; }
            string grp = nt.Value.ToString();
            // Keeps the text after the first backslash. For 'CORP\Staff', IndexOf gives 4, so the
            // substring starts at 5 with length 10 - 5 = 5 and yields 'Staff'. Without a
            // backslash, IndexOf is -1 and the whole name is kept.
            string grpName = grp.Substring(grp.IndexOf("\\") + 1, grp.Length - (grp.IndexOf("\\") + 1));
            // The account name is the group's pre-Windows 2000 name, so it is matched against
            // sAMAccountName. Each name is escaped before it goes into the filter. The terms are
            // concatenated into one OR list, for example "(sAMAccountName=Staff)(sAMAccountName=Sales)".
            groups = groups + "(sAMAccountName=" + EscapeLdapFilterValue(grpName) + ")";
          }

          // When no group could be translated, the second search is skipped and no group settings
          // are read, so the defaults remain.
          if (groups != "")
          {
            // One search fetches every listed group, for example
            // (&(objectClass=group)(|(sAMAccountName=Staff)(sAMAccountName=Sales))).
            ldapSearcher.Filter = "(&(objectClass=group)(|" + groups + "))";
            Logger.Log("Search.Filer = (&(objectClass=group)(|" + groups + "))");
            // The using block disposes the result collection after the loop. Groups are handled in
            // the order the search returns them, and a scalar setting from a later group
            // overwrites the same setting from an earlier one.
            using (SearchResultCollection found = ldapSearcher.FindAll())
            foreach (SearchResult adGroup in found)
            {
              DirectoryEntry group = null;

              // The entry is used only for its name in the logs and is disposed at once. The
              // settings are read from the SearchResult's own properties.
              group = adGroup.GetDirectoryEntry();
              System.Console.WriteLine(group.Name);
              Logger.Log("Group: " + group.Name);
              group.Dispose();
              HandleADSearchResult(adGroup);
            }
          }

          ldapEntry.Dispose();
          #endregion
        }
        catch
        {
          // Any failure in the user or group search ends up here, including a user that is not
          // found. Settings already applied from earlier groups are kept.
          this.ConnectedToAD = false;
          Logger.Log("AdSettings() - Group. Couldn't find AD Group settings for '" + userName + "'");
        }
        finally
        {
          // SearchRoot is the DirectoryEntry passed to the searcher, so it is disposed together
          // with the searcher, whether or not the search succeeded.
          ldapSearcher.SearchRoot.Dispose();
          ldapSearcher.Dispose();
        }

        // The checks and the config file run only when IsUsed is true. Within this class,
        // HandleADSearchResult sets IsUsed for the mailbox, proxy and e-mail settings and for
        // eight flag settings. It does not set it for MultipleEboksAccounts, ExtraLogging,
        // HideEboksWhenDisabled, TLSColorYellow or the EBoks tree settings.
        if (this.IsUsed == true)
        {
          // Log missing settings values.
          if (attributeAdvancedView == false)
          {
            // The numbers in these messages are the IDs of the constants above, so the log shows
            // which AD values were absent and fell back to defaults.
            Logger.Log("AdSettings - Attribute #208# is missing");
          }
          if (attributeDefaultSendAlwaysAsSecure == false)
          {
            Logger.Log("AdSettings - Attribute #211# is missing");
          }
          if (attributeAlwaysRemoveUnsecureRecipients == false)
          {
            Logger.Log("AdSettings - Attribute #212# is missing");
          }
          if (attributeForcedSendSecure == false)
          {
            Logger.Log("AdSettings - Attribute #213# is missing");
          }
          if (attributeUseSafePortal == false)
          {
            Logger.Log("AdSettings - Attribute #214# is missing");
          }
          if (attributeSafePortalAskMe == false)
          {
            Logger.Log("AdSettings - Attribute #215# is missing");
          }
          if (attributeNoLocalCertificate == false)
          {
            Logger.Log("AdSettings - Attribute #217# is missing");
          }

          // Force valid settings
          if ((this.DefaultSendAlwaysAsSecure == false) && (this.ForcedSendSecure == true))
          {
            // For example, DefaultSendAlwaysAsSecure false with ForcedSendSecure true ends with
            // ForcedSendSecure false. The correction runs before CreateLocalConfigFile, so the
            // written file holds the corrected value.
            this.ForcedSendSecure = false;
            Logger.Log("AdSettings - ForcedSendSecure setting invalid. <ForcedSendSecure> may only be True if <DefaultSendAlwaysAsSecure> = True");
          }

          // Write AD data to local file
          CreateLocalConfigFile();
        }
        // Logged even after a failed lookup, showing whether any setting counted towards IsUsed.
        Logger.Log("AD: " + this.IsUsed);
      }
      catch (Exception ex)
      {
        // Reached for failures outside the inner search block, such as building or disposing the
        // searcher. The defaults set above remain.
        this.ConnectedToAD = false;
        Logger.LogException("AdSettings()", ex);
      }
    }

    /// <summary>
    /// Handles AD searchresult
    /// </summary>
    /// <param name="result">Search result</param>
    private void HandleADSearchResult(SearchResult result)
    {
      // Reads every property of one group result. An exception not handled inside, such as
      // Convert.ToInt32 failing on a non-numeric ID, ends processing of this group's remaining
      // properties. Values already applied stay set.
      try
      {
        if (result.Properties.Count > 0)
        {
          foreach (string propName in result.Properties.PropertyNames)
          {
            string value = "n/a";
            try
            {
              // Only the first value of a multi-valued property is used. An empty property gives
              // an empty string, and a read failure leaves 'n/a'.
              value = (result.Properties[propName].Count > 0) ? result.Properties[propName][0].ToString() : "";
            }
            catch (Exception ex)
            {
              Logger.LogException("Error resolving property [" + propName.ToString() + "]: ", ex);
            }
            // Only values that SpiritFormat.Relevant accepts are parsed as settings; others are
            // skipped without logging.
            if (SpiritFormat.Relevant(value) == true)
            {
              Logger.Log(" " + propName + " = " + value);
              // ParseSettings splits the trimmed value into setting ID and value pairs. The
              // SortedList holds each ID once and is walked in key order.
              SortedList<string, string> settings = SpiritFormat.ParseSettings(value.Trim());
              foreach (string settingId in settings.Keys)
              {
                string settingValue = string.Empty;
                try
                {
                  settingValue = settings[settingId];
                }
                catch (Exception ex)
                {
                  Logger.LogException("Error resolving setting_value for setting_id = " + settingId.ToString(), ex);
                }
                // Each branch compares the ID with one constant. The first match handles it, and
                // an ID with no match falls to the final else.
                if (settingId == fenririaSikkermail_Mailboxes)
                {
                  this.IsUsed = true;
                  // Pairs map a key to a mailbox name. CreateLocalConfigFile later writes the key
                  // as CertAlias and the value as Name.
                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  foreach (string key in values.Keys)
                  {
                    // A key already in ListValues keeps its first name, so when two groups list
                    // the same key, the group processed first wins.
                    if (!ListValues.ContainsKey(key))
                    {
                      string mailboxName = values[key];
                      ListValues.Add(key, mailboxName);
                      // Tracks the longest name seen. A name replaces it only when strictly
                      // longer, so between equal lengths the first stays: 'Sales' replaces 'HR',
                      // but 'Legal' does not replace 'Sales'.
                      if (mailboxName.Length > LongestMailboxText.Length)
                      {
                        this.LongestMailboxText = mailboxName;
                      }
                    }
                  }

                }
                else if (settingId == fenririaSikkermail_ProxyServer)
                {
                  this.IsUsed = true;
                  // SpiritFormat.Single reduces the raw value to one value before use, and every
                  // scalar branch below does the same.
                  settingValue = SpiritFormat.Single(settingValue);
                  this.ProxyServer = settingValue;
                }
                else if (settingId == fenririaSikkermail_AdvancedView)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  // True for '1' or any casing of 'true'. Any other text, an empty value included,
                  // gives false; the other plain flag branches parse the same way.
                  this.AdvancedView = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeAdvancedView = true;
                }
                else if (settingId == fenririaSikkermail_SendTlsAsSecure)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.SendTlsAsSecure = (settingValue == "1" || settingValue.ToLower() == "true");
                }
                else if (settingId == fenririaSikkermail_EboksEmail)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.EboksEmail = settingValue;
                }
                else if (settingId == fenririaSikkermail_DefaultSendAlwaysAsSecure)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.DefaultSendAlwaysAsSecure = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeDefaultSendAlwaysAsSecure = true;
                }
                else if (settingId == fenririaSikkermail_AlwaysRemoveUnsecureRecipients)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  // Inverted test: the result is false only for '0' or any casing of 'false'. An
                  // empty or unexpected value such as 'yes' turns this option on.
                  this.AlwaysRemoveUnsecureRecipients = !(settingValue == "0" || settingValue.ToLower() == "false");
                  attributeAlwaysRemoveUnsecureRecipients = true;
                }
                else if (settingId == fenririaSikkermail_ForcedSendSecure)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.ForcedSendSecure = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeForcedSendSecure = true;
                }
                else if (settingId == fenririaSikkermail_UseSafePortal)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.UseSafePortal = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeUseSafePortal = true;
                }
                else if (settingId == fenririaSikkermail_SafePortalAskMe)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.SafePortalAskMe = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeSafePortalAskMe = true;
                }
                else if (settingId == fenririaSikkermail_NoLocalCertificate)
                {
                  this.IsUsed = true;
                  settingValue = SpiritFormat.Single(settingValue);
                  this.NoLocalCertificate = (settingValue == "1" || settingValue.ToLower() == "true");
                  attributeNoLocalCertificate = true;
                }
                else if (settingId == fenririaSikkermail_MultipleEboksAccounts)
                {
                  settingValue = SpiritFormat.Single(settingValue);
                  // Same inverted test as AlwaysRemoveUnsecureRecipients: anything but '0' or
                  // 'false' turns it on, while its default in Init is false.
                  this.MultipleEboksAccounts = !(settingValue == "0" || settingValue.ToLower() == "false");
                }
                else if (settingId == fenririaSikkermail_ExtraLogging)
                {
                  settingValue = SpiritFormat.Single(settingValue);
                  this.ExtraLogging = (settingValue == "1" || settingValue.ToLower() == "true");
                }
                else if (settingId == fenririaSikkermail_HideEboksWhenDisabled)
                {
                  settingValue = SpiritFormat.Single(settingValue);
                  this.HideEboksWhenDisabled = (settingValue == "1" || settingValue.ToLower() == "true");
                }
                else if (settingId == fenririaSikkermail_TLSColorYellow)
                {
                  settingValue = SpiritFormat.Single(settingValue);
                  this.TLSColorYellow = (settingValue == "1" || settingValue.ToLower() == "true");
                }
                else if (settingId == fenririaSikkermail_EBoks_Kunde)
                {
                  // eboks_data is created on the first EBoks setting of any kind and reused
                  // afterwards. CreateLocalConfigFile skips the tree while eboks_data is null.
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  // Without a KundeNr pair nothing is added and a message is logged. Otherwise the
                  // customer node is created if it is absent.
                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  if (values.ContainsKey("KundeNr"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    this.eboks_data.kunder[values["KundeNr"]].kundeNr = values["KundeNr"];
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_SysID' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_Register)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  // All three keys are required. Missing parent nodes are created on the way, so
                  // this works whether or not the Kunde setting was read first. With KundeNr=1,
                  // RegisterID=7 and Navn=X, kunder['1'].registerSystemer['7'] gets navn X and id
                  // 7.
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("RegisterID") && values.ContainsKey("Navn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].registerSystemer.ContainsKey(values["RegisterID"])) { this.eboks_data.kunder[values["KundeNr"]].registerSystemer[values["RegisterID"]] = new EBoksData.Kunde.RegisterSystem(); }
                    this.eboks_data.kunder[values["KundeNr"]].registerSystemer[values["RegisterID"]].navn = values["Navn"];
                    // Convert.ToInt32 throws on a non-numeric ID. The dictionary keys stay
                    // strings, so '07' and '7' become separate nodes that both get id 7.
                    this.eboks_data.kunder[values["KundeNr"]].registerSystemer[values["RegisterID"]].id = System.Convert.ToInt32(values["RegisterID"]);
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_SysID' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_AfsenderSystem)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("AfsenderSystemID") && values.ContainsKey("Navn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer.ContainsKey(values["AfsenderSystemID"])) { this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]] = new EBoksData.Kunde.AfsenderSystem(); }
                    this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].navn = values["Navn"];
                    this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].id = System.Convert.ToInt32(values["AfsenderSystemID"]);
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_AfsenderSystem' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_Materiale)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  // A Materiale hangs under an AfsenderSystem, so the sender system is created
                  // first when absent. That new sender system gets no navn or id here.
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("AfsenderSystemID") && values.ContainsKey("MaterialeID") && values.ContainsKey("Navn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer.ContainsKey(values["AfsenderSystemID"])) { this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]] = new EBoksData.Kunde.AfsenderSystem(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].materialer.ContainsKey(values["MaterialeID"])) { this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].materialer[values["MaterialeID"]] = new EBoksData.Kunde.AfsenderSystem.Materiale(); }
                    this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].materialer[values["MaterialeID"]].navn = values["Navn"];
                    this.eboks_data.kunder[values["KundeNr"]].afsenderSystemer[values["AfsenderSystemID"]].materialer[values["MaterialeID"]].id = System.Convert.ToInt32(values["MaterialeID"]);
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_Materiale' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_AfhentningsSystem)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  // AfhentningsSystem, Postkasse and Emne form a second branch under the customer,
                  // beside the AfsenderSystem branch.
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("AfhentningsSystemID") && values.ContainsKey("Navn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer.ContainsKey(values["AfhentningsSystemID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]] = new EBoksData.Kunde.AfhentningsSystem(); }
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].navn = values["Navn"];
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].id = System.Convert.ToInt32(values["AfhentningsSystemID"]);
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_AfhentningsSystem' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_Postkasse)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("AfhentningsSystemID") && values.ContainsKey("PostkasseID") && values.ContainsKey("Navn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer.ContainsKey(values["AfhentningsSystemID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]] = new EBoksData.Kunde.AfhentningsSystem(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser.ContainsKey(values["PostkasseID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]] = new EBoksData.Kunde.AfhentningsSystem.Postkasse(); }
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].navn = values["Navn"];
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].id = System.Convert.ToInt32(values["PostkasseID"]);
                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_Postkasse' in AD"); }
                }
                else if (settingId == fenririaSikkermail_EBoks_Emne)
                {
                  if (!initialized_DKAL)
                  {
                    this.eboks_data = new EBoksData();
                    this.initialized_DKAL = true;
                  }

                  SortedList<string, string> values = SpiritFormat.ParseCSVPairs(settingValue);
                  // An Emne needs the full path KundeNr, AfhentningsSystemID and PostkasseID, plus
                  // its own EmneID and EmneNavn. Each missing level is created without setting its
                  // navn, which is filled in only when that level's own setting is read.
                  if (values.ContainsKey("KundeNr") && values.ContainsKey("AfhentningsSystemID") && values.ContainsKey("PostkasseID") && values.ContainsKey("EmneID") && values.ContainsKey("EmneNavn"))
                  {
                    if (!this.eboks_data.kunder.ContainsKey(values["KundeNr"])) { this.eboks_data.kunder[values["KundeNr"]] = new EBoksData.Kunde(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer.ContainsKey(values["AfhentningsSystemID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]] = new EBoksData.Kunde.AfhentningsSystem(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser.ContainsKey(values["PostkasseID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]] = new EBoksData.Kunde.AfhentningsSystem.Postkasse(); }
                    if (!this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].emner.ContainsKey(values["EmneID"])) { this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].emner[values["EmneID"]] = new EBoksData.Kunde.AfhentningsSystem.Postkasse.Emne(); }
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].emner[values["EmneID"]].id = System.Convert.ToInt32(values["EmneID"]);
                    this.eboks_data.kunder[values["KundeNr"]].afhentningsSystemer[values["AfhentningsSystemID"]].postkasser[values["PostkasseID"]].emner[values["EmneID"]].navn = values["EmneNavn"];

                  }
                  else { Logger.Log("Not A valid 'fenririaSikkermail_DKAL_Emne' in AD"); }
                }
                else
                {
                  // IDs with no branch here are logged and skipped.
                  Logger.Log("Setting ignored: [" + settingId + "]");
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Logged rather than rethrown, so Init continues with the next group.
        Logger.LogException("HandleADSearchResult()", ex);
      }
    }

    /// <summary>
    /// Assigned once by Instance after Init completes. It is volatile so that threads taking the
    /// unlocked first check see the fully initialised object.
    /// </summary>
    private static volatile AdSettings instance;
    /// <summary>
    /// Lock object guarding creation in Instance.
    /// </summary>
    private static object syncRoot = new Object();

    /// <summary>
    /// Creates/updates settings data in file SecureMail.config
    /// in 'User/Roaming/SecureMail' folder.
    /// </summary>
    public void CreateLocalConfigFile()
    {
      try
      {
        // The target is SecureMail\SecureMail.config under the user's roaming application data
        // folder.
        string adDataFileName = System.IO.Path.Combine(System.Environment.GetFolderPath(
                            System.Environment.SpecialFolder.ApplicationData),
                            @"SecureMail\SecureMail.config");

        // When the application data folder is absent, the method only logs and writes nothing.
        if (System.IO.Directory.Exists(System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.ApplicationData)) == false)
        {
          Logger.Log("CreateLocalConfigFile(). " + System.Environment.GetFolderPath(
                            System.Environment.SpecialFolder.ApplicationData)
                            + " does not exist");
        }
        else
        {
          // Append is false, so any previous file is replaced and each run writes the complete
          // current settings.
          System.IO.TextWriter tw = new System.IO.StreamWriter(adDataFileName, false);

          tw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
          tw.WriteLine("<SecureMail>");

          // Booleans are written as 'True' or 'False', the same text that bool.ToString gives.
          tw.WriteLine("  <AdvancedView>" + (this.AdvancedView ? "True" : "False") + "</AdvancedView>");
          tw.WriteLine("  <SendTlsAsSecure>" + (this.SendTlsAsSecure ? "True" : "False") + "</SendTlsAsSecure>");
          tw.WriteLine("  <DefaultSendAlwaysAsSecure>" + (this.DefaultSendAlwaysAsSecure ? "True" : "False") + "</DefaultSendAlwaysAsSecure>");
          tw.WriteLine("  <AlwaysRemoveUnsecureRecipients>" + (this.AlwaysRemoveUnsecureRecipients ? "True" : "False") + "</AlwaysRemoveUnsecureRecipients>");
          // SecurityElement.Escape replaces &, <, >, quotes and apostrophes with XML entities, so
          // a proxy or e-mail value containing them stays inside its element.
          tw.WriteLine("  <ProxyServer>" + System.Security.SecurityElement.Escape(this.ProxyServer) + "</ProxyServer>");
          tw.WriteLine("  <EboksEmailAddress>" + System.Security.SecurityElement.Escape(this.EboksEmail) + "</EboksEmailAddress>");
          tw.WriteLine("  <UseSafePortal>" + (this.UseSafePortal ? "True" : "False") + "</UseSafePortal>");
          tw.WriteLine("  <SafePortalAskMe>" + (this.SafePortalAskMe ? "True" : "False") + "</SafePortalAskMe>");
          tw.WriteLine("  <NoLocalCertificate>" + (this.NoLocalCertificate ? "True" : "False") + "</NoLocalCertificate>");
          tw.WriteLine("  <MultipleEboksAccounts>" + (this.MultipleEboksAccounts ? "True" : "False") + "</MultipleEboksAccounts>");
          tw.WriteLine("  <HideEboksWhenDisabled>" + (this.HideEboksWhenDisabled ? "True" : "False") + "</HideEboksWhenDisabled>");
          tw.WriteLine("  <TLSColorYellow>" + (this.TLSColorYellow ? "True" : "False") + "</TLSColorYellow>");
          tw.WriteLine("  <ExtraLogging>" + (this.ExtraLogging ? "True" : "False") + "</ExtraLogging>");
          
          tw.WriteLine("  <CertificateMailBoxes>");
          // Writes one postbox element per ListValues entry, in dictionary enumeration order, with
          // the mailbox name as Name and its key as CertAlias. Both are attribute values, so
          // escaping double quotes matters here.
          foreach (KeyValuePair<string, string> entry in ListValues)
          {
            tw.WriteLine("    <postbox Name=\"" + System.Security.SecurityElement.Escape(entry.Value) + "\" CertAlias=\"" + System.Security.SecurityElement.Escape(entry.Key) + "\" />");
          }
          tw.WriteLine("  </CertificateMailBoxes>");

          //In addition to the general SikkerMail settings, e-Boks AD values and value (if any) are saved in SecureMail.config.
          if (eboks_data != null)
          {
            // Whatever EBoksData.ToString returns is written as-is between the mailbox list and
            // the closing tag.
            tw.Write(this.eboks_data.ToString());
          }

          tw.WriteLine("</SecureMail>");
          // Close flushes the buffered text to the file; until then the file may be incomplete.
          tw.Close();
        }
      }
      catch (Exception ex)
      {
        // Failures such as an unwritable path are logged, not thrown, so Init still finishes.
        Logger.LogException("CreateLocalConfigFile()", ex);
      }
    }    // CreateLocalConfigFile

    public static AdSettings Instance
    {
      get
      {
        // The first check runs without the lock so later reads stay cheap. The second check inside
        // the lock stops two threads that both saw null from creating two instances.
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
            {
              AdSettings created = new AdSettings();
              // Init catches its own exceptions, so the instance is always assigned even when AD
              // is unreachable, with ConnectedToAD set to false. It is published only after Init.
              created.Init();
              instance = created;
            }
          }
        }
        return instance;
      }
    }
    #endregion
  }
}
