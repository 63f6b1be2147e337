/*
 * Runs the Outlook add-in: InitializeComponent builds one ribbon group with status controls,
 * colour-coded recipient menus and an e-Boks button, and hooks the Outlook events. Startup loads
 * the localized texts, then takes settings from the directory or the config file, and asks the web
 * service whether SafePortal may be used. AddinStartupComplete then hides the status controls,
 * sets the one-second timer and registers two hotkeys. NewInspector adopts each opened mail as the
 * shared email field, adds the user properties that hold recipient buckets and starts the timer.
 * InspectorClose undoes this for that same item. NewInspector reads Config, so it relies on
 * Startup having assigned it.
 */
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Exception = System.Exception;
using Marshal = System.Runtime.InteropServices.Marshal;
using Process = System.Diagnostics.Process;

namespace SikkerMail
{
    [Guid("16CE4116-B73A-4B21-8F36-AAB1A3E74E8D")]
    [ProgId("Fenriria.SecureMail")]
    public partial class AddinModule : ADXAddinModule
    {
        #region Fields

        #region Controls

        /// <summary>
        /// Owns every ribbon control and the image list created in InitializeComponent;
        /// GetContainer hands it to Add-in Express.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTabSikkerMail;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupSikkerMail;
        private AddinExpress.MSO.ADXRibbonButton btnOkToSend;
        /// <summary>
        /// Controls pick images by index into this list, e.g. mnuGreen uses 10, which
        /// InitializeComponent keys as "green.png".
        /// </summary>
        private System.Windows.Forms.ImageList imageListSikkerMail;
        private AddinExpress.MSO.ADXRibbonCheckBox chkSendSikkert;
        private AddinExpress.MSO.ADXRibbonLabel lblSmilyText;
        private AddinExpress.MSO.ADXRibbonBox adxRibbonBox2;
        private AddinExpress.MSO.ADXRibbonBox adxRibbonBox1;
        private AddinExpress.MSO.ADXRibbonLabel lblBlank;
        private AddinExpress.MSO.ADXRibbonButton btnNotConnected;
        private AddinExpress.MSO.ADXRibbonButton btnNoWS;
        private AddinExpress.MSO.ADXRibbonLabel lblWorking;
        private AddinExpress.MSO.ADXRibbonLabel lblSending;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator1;
        /// <summary>
        /// Created hidden, with no OnCreate handler attached, unlike the five coloured menus below.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonMenu mnuSendSikkert;
        /// <summary>
        /// The coloured menus are Dynamic, so their OnCreate handlers rebuild the items through
        /// updateMenu each time, using the bucket's label and its user property name.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonMenu mnuGreen;
        private AddinExpress.MSO.ADXRibbonMenu mnuTunnel;
        private AddinExpress.MSO.ADXRibbonMenu mnuSecureRecipient;
        private AddinExpress.MSO.ADXRibbonMenu mnuYellow;
        private AddinExpress.MSO.ADXRibbonMenu mnuRed;
        private AddinExpress.MSO.ADXRibbonCheckBox chkAvanceret;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator2;
        private AddinExpress.MSO.ADXRibbonButton btnEboks;
        /// <summary>
        /// Source of the ItemSend, Startup, NewInspector and InspectorClose events wired at the end
        /// of InitializeComponent.
        /// </summary>
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;

        #endregion Controls

        #region Encryption

        /// <summary>
        /// Format pattern whose placeholders are filled with two values and enclosed in '#'
        /// characters.
        /// </summary>
        private string encryption_String = "#{0}-{1}#";
        private string encryption_Key = "K";

        #endregion Encryption

        #region Config file (values for mail properties)

        /// <summary>
        /// Used only in the SafePortal request in Startup, both as the address argument and as the
        /// domain that goes into the hash.
        /// </summary>
        private const string DUMMY_EMAIL = "dummy@dummydomain.dk";

        /// <summary>
        /// Names of mail user properties; each one holds a bucket of recipients as a
        /// comma-separated list, and NewInspector adds any that are missing as text properties.
        /// </summary>
        private string emailUserProperty_Tunnel = "Tunnel";
        private string emailUserProperty_SecureRecipient = "SecureRecipient";
        private string emailUserProperty_Encrypted = "Encrypted";
        private string emailUserProperty_Tls = "TLS";
        private string emailUserProperty_Insecure = "Insecure";
        private string emailUserProperty_CustomSubject = "CustomSubject";
        private string emailUserProperty_SendSecure = "SendSecure";

        /// <summary>
        /// This is the well-known PS_INTERNET_HEADERS property set GUID, under which MAPI stores
        /// custom internet header values.
        /// </summary>
        private const string HEADER_GUID = "{00020386-0000-0000-C000-000000000046}";
        private const string TLS_EMAIL_HEADER = "X-Fenriria-ForcedTLS";
        private const string SAFEPORTAL_EMAIL_HEADER = "X-Fenriria-NP";

        /// <summary>
        /// LocalizeText replaces this with the lower-cased localized text and appends it to each
        /// delivery label.
        /// </summary>
        private string stringOk = "ok";

        /// <summary>
        /// Defaults shown before LocalizeText overwrites them; Startup may then swap
        /// defaultText_Insecure for the SafePortal text.
        /// </summary>
        private string defaultText_Tunnel = "Tunnelmail ok";
        private string defaultText_SecureRecipient = "Secure Recipient ok";
        private string defaultText_Encrypted = "Kryptering ok";
        private string defaultText_Tls = "TLS ok";
        private string defaultText_Insecure = "Usikre modtagere";

        /// <summary>
        /// Kept apart from defaultText_Insecure so that chkSendSikkert_OnClick can restore the
        /// plain label after the SafePortal label was shown.
        /// </summary>
        private string text_Insecure = "Usikre modtagere";
        private string supertip_Insecure = "";
        private string text_SafePortal = "SafePortal";
        private string caption_SafePortal = "SikkerMail med SafePortal";
        private string supertip_Safeportal = "Modtagere der vil blive sendt til via SafePortal";

        /// <summary>
        /// Assigned once in Startup, from AdSettings when the directory is used and from
        /// AppSettings otherwise; NewInspector reads the e-Boks settings from it.
        /// </summary>
        public AppSettings Config;

        /// <summary>
        /// Filled by the e-Boks dialog or, for a reply, from the attached metadata file;
        /// InspectorClose clears it.
        /// </summary>
        public DKAL dkal;
        /// <summary>
        /// Mirrors the chkSendSikkert state; together with safeportalOkToUse it decides whether the
        /// insecure menu shows the SafePortal text.
        /// </summary>
        public bool personalData = false;

        #endregion Config file (values for mail properties)

        #region Control variables

        public string registryPath = @"Software\Fenriria Security\Outlook Secure Mail";
        /// <summary>
        /// The per-recipient temporary file path. The {0} placeholder is filled by string.Format.
        /// </summary>
        public string tmpRecipient = Path.GetTempPath() + "{0}.txt";

        /// <summary>
        /// Cache keyed by string. The int values are set where the cache is filled.
        /// </summary>
        public Dictionary<String, int> cachedCategories = new Dictionary<String, int>();

        public bool lastWSSucess = true;
        /// <summary>
        /// True when the subject equals the conversation topic; InspectorClose resets it to true.
        /// </summary>
        public bool isNewEmail = true;
        /// <summary>
        /// Cleared when neither the directory nor the config file supplies settings; NewInspector
        /// and the e-Boks command bar button then do nothing.
        /// </summary>
        public bool useAddin = true;
        /// <summary>
        /// The mail currently tracked; the property and menu helpers act on this field instead of
        /// taking a parameter, and each NewInspector replaces it.
        /// </summary>
        public MailItem email;

        /// <summary>
        /// Lower-cased primary SMTP address, or empty when GetPrimarySmtpAddress fails.
        /// </summary>
        public string emailSender = "";
        public string selectedFpkKey = string.Empty;

        /// <summary>
        /// Still empty when Startup builds the SafePortal hash; AddinStartupComplete replaces it
        /// later.
        /// </summary>
        private string secretKey = "";

        private bool showHideAdvanced;
        /// <summary>
        /// Set in Startup and passed to the AboutSikkerMail dialog.
        /// </summary>
        private int outlookVersion;

        public bool menuCreated = false;
        /// <summary>
        /// Becomes true only when the SafePortal request in Startup answers 1.
        /// </summary>
        public bool safeportalOkToUse;
        public bool safeportalAskMe;

        /// <summary>
        /// Lock object used to serialize update work between threads or timer callbacks.
        /// </summary>
        private object updateLock = new object();

        /// <summary>
        /// Restarted on each change to the To field; its Tick handler is attached in
        /// AddinStartupComplete and it is stopped on InspectorClose.
        /// </summary>
        private System.Windows.Forms.Timer propTime = new System.Windows.Forms.Timer();

        /// <summary>
        /// Set by ReplyEboksEmail after it reads the metadata attachment, and cleared by
        /// InspectorClose.
        /// </summary>
        public bool eboksReply;

        /// <summary>
        /// Registered in AddinStartupComplete for Ctrl+Shift+L and Ctrl+Shift+D respectively.
        /// </summary>
        private KeyboardHook hook_log = new KeyboardHook();
        private KeyboardHook hook_deleteConfig = new KeyboardHook();
        private int hook_log_mode = 1;

        /// <summary>
        /// ReplyEboksEmail compares attachment names with this one, ignoring case.
        /// </summary>
        private string attachedFileDkalMetadata = "dkalmetadata.xml";
        private string attachedFileAttention = "attention.xml";

        public bool updateRunning = false;

        #endregion Control variables

        #region Language/local Text

        /// <summary>
        /// Keys are text numbers with the language code removed, e.g. "1000"; LoadLocalText clears
        /// and refills it, and GetLocalText reads it.
        /// </summary>
        public Dictionary<String, String> Local_Language = new Dictionary<String, String>();
        /// <summary>
        /// Captured once when the module is created; its three-letter language name selects the
        /// config keys to load.
        /// </summary>
        private CultureInfo currentCulture = CultureInfo.CurrentUICulture;
        #endregion Language/local Text

        /// <summary>
        /// LocalizeText replaces it with text 1000; until then message boxes, including the
        /// missing-texts warning in Startup, use this default caption.
        /// </summary>
        public string application_name = "SecureMail";

        #endregion Fields

        #region Inizializer

        public AddinModule()
        {
            // Visual styles are enabled before any control is made, so the add-in's WinForms
            // dialogs use themed rendering.
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTabSikkerMail = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroupSikkerMail = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.btnOkToSend = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageListSikkerMail = new System.Windows.Forms.ImageList(this.components);
            this.chkSendSikkert = new AddinExpress.MSO.ADXRibbonCheckBox(this.components);
            this.lblSmilyText = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.adxRibbonBox2 = new AddinExpress.MSO.ADXRibbonBox(this.components);
            this.adxRibbonBox1 = new AddinExpress.MSO.ADXRibbonBox(this.components);
            this.lblBlank = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.btnNotConnected = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnNoWS = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.lblWorking = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.lblSending = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.adxRibbonSeparator1 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.mnuSendSikkert = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.mnuGreen = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.mnuTunnel = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.mnuSecureRecipient = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.mnuYellow = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.mnuRed = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.chkAvanceret = new AddinExpress.MSO.ADXRibbonCheckBox(this.components);
            this.adxRibbonSeparator2 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.btnEboks = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // 
            // adxRibbonTabSikkerMail
            // 
            this.adxRibbonTabSikkerMail.Caption = "SikkerMail";
            this.adxRibbonTabSikkerMail.Controls.Add(this.adxRibbonGroupSikkerMail);
            this.adxRibbonTabSikkerMail.Id = "adxRibbonTab_67379fea2d0b4432b8c903d793afef2f";
            this.adxRibbonTabSikkerMail.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // adxRibbonGroupSikkerMail
            // 
            this.adxRibbonGroupSikkerMail.Caption = "SikkerMail";
            this.adxRibbonGroupSikkerMail.Controls.Add(this.btnOkToSend);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.chkSendSikkert);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.lblSmilyText);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.adxRibbonBox2);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.adxRibbonSeparator1);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuSendSikkert);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuGreen);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuTunnel);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuSecureRecipient);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuYellow);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.mnuRed);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.chkAvanceret);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.adxRibbonSeparator2);
            this.adxRibbonGroupSikkerMail.Controls.Add(this.btnEboks);
            this.adxRibbonGroupSikkerMail.Id = "adxRibbonGroup_4a4cb448083f4639a41995ca941fbd8c";
            this.adxRibbonGroupSikkerMail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupSikkerMail.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // btnOkToSend
            // 
            this.btnOkToSend.Caption = " ";
            this.btnOkToSend.Id = "adxRibbonButton_966fa48f5f084194951553c769fc4170";
            this.btnOkToSend.Image = 0;
            this.btnOkToSend.ImageList = this.imageListSikkerMail;
            this.btnOkToSend.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnOkToSend.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.btnOkToSend.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.btnOkToSend.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnOkToSend_OnClick);
            // 
            // imageListSikkerMail
            // 
            this.imageListSikkerMail.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSikkerMail.ImageStream")));
            this.imageListSikkerMail.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListSikkerMail.Images.SetKeyName(0, "transparent.png");
            this.imageListSikkerMail.Images.SetKeyName(1, "happy.png");
            this.imageListSikkerMail.Images.SetKeyName(2, "sad.png");
            this.imageListSikkerMail.Images.SetKeyName(3, "happy_tls.png");
            this.imageListSikkerMail.Images.SetKeyName(4, "yellow-happy.png");
            this.imageListSikkerMail.Images.SetKeyName(5, "mailbox-noaccess.png");
            this.imageListSikkerMail.Images.SetKeyName(6, "server-noaccess.png");
            this.imageListSikkerMail.Images.SetKeyName(7, "eboks.png");
            this.imageListSikkerMail.Images.SetKeyName(8, "blue.png");
            this.imageListSikkerMail.Images.SetKeyName(9, "cyan.png");
            this.imageListSikkerMail.Images.SetKeyName(10, "green.png");
            this.imageListSikkerMail.Images.SetKeyName(11, "red.png");
            this.imageListSikkerMail.Images.SetKeyName(12, "yellow.png");
            this.imageListSikkerMail.Images.SetKeyName(13, "ad-noaccess.png");
            this.imageListSikkerMail.Images.SetKeyName(14, "checkblack.png");
            this.imageListSikkerMail.Images.SetKeyName(15, "check.png");
            this.imageListSikkerMail.Images.SetKeyName(16, "check2.png");
            // 
            // chkSendSikkert
            // 
            this.chkSendSikkert.Caption = "Send sikkert";
            this.chkSendSikkert.Id = "adxRibbonCheckBox_a47081babaed4d51a2f700b5911856a1";
            this.chkSendSikkert.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.chkSendSikkert.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.chkSendSikkert_OnClick);
            // 
            // lblSmilyText
            // 
            this.lblSmilyText.Caption = " ";
            this.lblSmilyText.Id = "adxRibbonLabel_24d8d6e03d544850bb8f2ac3c58b9eb4";
            this.lblSmilyText.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // adxRibbonBox2
            // 
            this.adxRibbonBox2.Controls.Add(this.adxRibbonBox1);
            this.adxRibbonBox2.Controls.Add(this.btnNotConnected);
            this.adxRibbonBox2.Controls.Add(this.btnNoWS);
            this.adxRibbonBox2.Controls.Add(this.lblWorking);
            this.adxRibbonBox2.Controls.Add(this.lblSending);
            this.adxRibbonBox2.Id = "adxRibbonBox_8bd2acf5ebb042ffabf43dec47ed0b9c";
            this.adxRibbonBox2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // adxRibbonBox1
            // 
            this.adxRibbonBox1.Controls.Add(this.lblBlank);
            this.adxRibbonBox1.Id = "adxRibbonBox_ac37f35399034b8e89aa28dd2289dbcf";
            this.adxRibbonBox1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // lblBlank
            // 
            this.lblBlank.Caption = "    ";
            this.lblBlank.Id = "adxRibbonLabel_2d8777e5abb5417080ab78b8cc8b410f";
            this.lblBlank.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // btnNotConnected
            // 
            this.btnNotConnected.Caption = "Funktionspostkasse";
            this.btnNotConnected.Id = "adxRibbonButton_b46c288950914b90bba2ea79ff805c65";
            this.btnNotConnected.Image = 5;
            this.btnNotConnected.ImageList = this.imageListSikkerMail;
            this.btnNotConnected.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnNotConnected.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.btnNotConnected.ShowCaption = false;
            // 
            // btnNoWS
            // 
            this.btnNoWS.Caption = "Webservice";
            this.btnNoWS.Id = "adxRibbonButton_8382535273914effabc598d2b43a2487";
            this.btnNoWS.Image = 6;
            this.btnNoWS.ImageList = this.imageListSikkerMail;
            this.btnNoWS.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnNoWS.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.btnNoWS.ShowCaption = false;
            // 
            // lblWorking
            // 
            this.lblWorking.Caption = "Kontrollerer ...";
            this.lblWorking.Id = "adxRibbonLabel_9b566443938c495291c2930e8ae85397";
            this.lblWorking.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // lblSending
            // 
            this.lblSending.Caption = "Sending ...";
            this.lblSending.Id = "adxRibbonLabel_66c0bac2733941a6a2f606b8e27bcac8";
            this.lblSending.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // adxRibbonSeparator1
            // 
            this.adxRibbonSeparator1.Id = "adxRibbonSeparator_9e67b0a987ed4c4387b33ce1a6caef36";
            this.adxRibbonSeparator1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // mnuSendSikkert
            // 
            this.mnuSendSikkert.Caption = "Sendes sikkert";
            this.mnuSendSikkert.Id = "adxRibbonMenu_d33da41f5211481fa64d6001cf171c37";
            this.mnuSendSikkert.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuSendSikkert.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuSendSikkert.Visible = false;
            // 
            // mnuGreen
            // 
            this.mnuGreen.Caption = "Kryptering";
            this.mnuGreen.Dynamic = true;
            this.mnuGreen.Id = "adxRibbonMenu_763aff76213243d4a57006dcb6c83937";
            this.mnuGreen.Image = 10;
            this.mnuGreen.ImageList = this.imageListSikkerMail;
            this.mnuGreen.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuGreen.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuGreen.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.mnuGreen_OnCreate);
            // 
            // mnuTunnel
            // 
            this.mnuTunnel.Caption = "Tunnelmail";
            this.mnuTunnel.Dynamic = true;
            this.mnuTunnel.Id = "adxRibbonMenu_019dfb6946a04589adef9353063c08d2";
            this.mnuTunnel.Image = 8;
            this.mnuTunnel.ImageList = this.imageListSikkerMail;
            this.mnuTunnel.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuTunnel.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuTunnel.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.mnuTunnel_OnCreate);
            // 
            // mnuSecureRecipient
            // 
            this.mnuSecureRecipient.Caption = "Secure Recipient";
            this.mnuSecureRecipient.Dynamic = true;
            this.mnuSecureRecipient.Id = "adxRibbonMenu_bb89edd6f1584247a603141953c089d5";
            this.mnuSecureRecipient.Image = 9;
            this.mnuSecureRecipient.ImageList = this.imageListSikkerMail;
            this.mnuSecureRecipient.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuSecureRecipient.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuSecureRecipient.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.mnuSecureRecipient_OnCreate);
            // 
            // mnuYellow
            // 
            this.mnuYellow.Caption = "TLS";
            this.mnuYellow.Dynamic = true;
            this.mnuYellow.Id = "adxRibbonMenu_f215dba45acb490db9bfceebe2bb226b";
            this.mnuYellow.Image = 12;
            this.mnuYellow.ImageList = this.imageListSikkerMail;
            this.mnuYellow.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuYellow.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuYellow.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.mnuYellow_OnCreate);
            // 
            // mnuRed
            // 
            this.mnuRed.Caption = "Usikre modtagere";
            this.mnuRed.Dynamic = true;
            this.mnuRed.Id = "adxRibbonMenu_39e99af8bc294a7097f18c86f4f36e9e";
            this.mnuRed.Image = 11;
            this.mnuRed.ImageList = this.imageListSikkerMail;
            this.mnuRed.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuRed.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.mnuRed.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.mnuRed_OnCreate);
            // 
            // chkAvanceret
            // 
            this.chkAvanceret.Caption = "Avanceret visning";
            this.chkAvanceret.Id = "adxRibbonCheckBox_79d0bb85b0254fa4872ff7a34f248601";
            this.chkAvanceret.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.chkAvanceret.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.chkAvanceret_OnClick);
            // 
            // adxRibbonSeparator2
            // 
            this.adxRibbonSeparator2.Id = "adxRibbonSeparator_7a61e11f8bbf4d9b9ade0fc4e7001d5e";
            this.adxRibbonSeparator2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            // 
            // btnEboks
            // 
            this.btnEboks.Caption = "e-Boks";
            this.btnEboks.Id = "adxRibbonButton_da76e06d09ea4542ad75c2c260294bae";
            this.btnEboks.Image = 7;
            this.btnEboks.ImageList = this.imageListSikkerMail;
            this.btnEboks.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnEboks.Ribbons = ((AddinExpress.MSO.ADXRibbons)(2L));
            this.btnEboks.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.btnEboks.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnEboks_OnClick);
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
            this.adxOutlookEvents.Startup += new System.EventHandler(this.adxOutlookEvents_Startup);
            this.adxOutlookEvents.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_NewInspector);
            this.adxOutlookEvents.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorClose);
            // 
            // AddinModule
            // 
            this.AddinName = "SecureMail";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

        }

        /// <summary>
        /// Add-in Express asks for this container. It is created lazily in case InitializeComponent
        /// has not run yet.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();

            return components;
        }

        /// <summary>
        /// The COM registration hooks only pass the type on to Add-in Express's own register and
        /// unregister routines.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        #endregion Inizializer

        #region Helper

        /// <summary>
        /// Returns null if the framework's current module is not an AddinModule.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        /// <summary>
        /// Returns null when the host is not Outlook, because the cast uses 'as'.
        /// </summary>
        public _Application OutlookApp
        {
            get { return HostApplication as _Application; }
        }

        #endregion Helper

        #region Events
        // Takes care of setting up necessary configurations.
        private void adxOutlookEvents_Startup(object sender, EventArgs e)
        {
            // Used only for the log line at the end of the SafePortal check.
            bool safeportalUseable = false;

            try
            {
                Logger.Log("Current Culture: " + currentCulture.Name);
                // Texts are loaded before anything else, because the later log lines and message
                // boxes take their words from GetLocalText.
                LoadLocalText();
                // Without local texts, every later GetLocalText lookup would have nothing to
                // return. Startup stops here before the version log, settings load and SafePortal
                // check.
                if (Local_Language == null || Local_Language.Count == 0)
                {
                    Logger.Log("adxOutlookEvents_Startup - App.config file missing or containing incorrect data.");
                    System.Windows.Forms.MessageBox.Show(
                        "Secure Mail could not load any local text references. Language information missing." + Environment.NewLine +
                        "Please contact your system administrator.",
                        application_name, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                else
                {
                    // Runs only when texts were loaded, because LocalizeText needs Local_Language
                    // to be filled in.
                    LocalizeText();
                }

            }
            catch (Exception exc)
            {
                // The frame-0 line number is available only when the PDB was deployed, and it
                // reads as 0 otherwise.
                StackTrace stackTrace = new StackTrace(exc, true);
                Logger.Log(string.Format("adxOutlookEvents_Startup() - Language() - ({0}) : {1}", stackTrace.GetFrame(0).GetFileLineNumber(), exc.ToString()));
            }

            // This runs after the first try block, even when loading the language failed with an
            // exception. In that case GetLocalText is called below on whatever Local_Language
            // holds.
            outlookVersion = OutlookVersion();
            // OutlookVersion is read here for the About dialog; the log label is text 1001.
            Logger.Log("Outlook " + GetLocalText("1001").ToLower() + ": " + OutlookApp.Version);

            try
            {
                Logger.Log(this.application_name + " add-in version:" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // A Config that is already assigned is kept, so the directory and the file are
                // read only once.
                if (Config == null)
                {
                    Logger.Log("Current AD user: " + Environment.UserName);
                    AdSettings AD_auth = AdSettings.Instance;
                    // AD settings take precedence. The config file is consulted only when the
                    // directory settings are not in use.
                    Config = (AD_auth.IsUsed) ? AD_auth : AppSettings.Instance;


                    // Config is AD_auth exactly when AD is used, so this checks that neither
                    // source supplied settings. In that case the add-in stays disabled for the
                    // session and the rest of Startup is skipped.
                    if (AD_auth.IsUsed == false && Config.IsUsed == false)
                    {
                        useAddin = false;

                        Logger.Log("OutlookEvents_Startup - AD and Config file missing.");
                        System.Windows.Forms.MessageBox.Show(GetLocalText("1006") + Environment.NewLine + GetLocalText("1009"),
                            application_name, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return;
                    }
                }

                // Read before the SafePortal check, because the domain sent to the web service is
                // taken from this address.
                emailSender = GetPrimarySmtpAddress();

                // Begin: Check SafePortal
                // If the SafePortal option is used, check that the sender's domain can use it.
                if (Config.UseSafePortal)
                {
                    try
                    {
                        // Only a CmiRequest that answers 1 enables SafePortal. An answer of 0 (not
                        // allowed) or -1 (failed), or any exception, leaves safeportalOkToUse false
                        // and the settings below unchanged, and only a log line records it.
                        WebService ws = new WebService(Config.WebServiceUrl);
                        // The sender's domain is the one the service is asked about.
                        String domain = ExtractDomain(emailSender);
                        // Unlike the domain argument, the hash input is built from the dummy
                        // address's domain, not the sender's domain. It uses secretKey as it
                        // stands at Startup, before AddinStartupComplete replaces it with
                        // GenerateSecretKey's result.
                        if (ws.CmiRequest(DUMMY_EMAIL, domain, GenerateMD5Hash(secretKey + ExtractDomain(DUMMY_EMAIL)).ToLower(), "safeportal", Config.ExtraLogging) == 1)
                        {
                            safeportalOkToUse = true;
                            // The ask-me setting is copied only when SafePortal is enabled;
                            // otherwise safeportalAskMe keeps its default false.
                            safeportalAskMe = Config.SafePortalAskMe;

                            // With SafePortal available, every message defaults to secure sending and
                            // insecure recipients are not removed. The insecure bucket is relabelled
                            // as SafePortal instead.
                            Config.DefaultSendAlwaysAsSecure = true;
                            // These assignments change the shared Config object for the rest of
                            // the session.
                            Config.AlwaysRemoveUnsecureRecipients = false;
                            defaultText_Insecure = text_SafePortal;

                            mnuRed.ScreenTip = text_SafePortal;
                            mnuRed.SuperTip = supertip_Safeportal;
                            // The group caption is changed here, after LocalizeText set it to text
                            // 1000, so the SafePortal caption wins.
                            adxRibbonGroupSikkerMail.Caption = caption_SafePortal;

                            safeportalUseable = true;
                        }
                    }
                    catch (Exception exc)
                    {
                        StackTrace stackTrace = new StackTrace(exc, true);
                        Logger.Log(string.Format("AddinModule_AddinStartupComplete() - Resolve senders domain failed: - ({0}) : {1}", stackTrace.GetFrame(0).GetFileLineNumber(), exc.ToString()));
                    }
                }
                // End: Check SafePortal

                Logger.Log("SafePortal: " + safeportalUseable);
                // Reached only when settings were found, so this line logs true unless useAddin
                // was cleared elsewhere.
                Logger.Log("UseAddin: " + useAddin);
            }
            catch (Exception exc)
            {
                StackTrace stackTrace = new StackTrace(exc, true);
                Logger.Log(string.Format("OutlookEvents_Startup() - ({0}) : {1}", stackTrace.GetFrame(0).GetFileLineNumber(), exc.ToString()));
                // Any other startup failure is shown to the user as the full exception text,
                // including the stack trace.
                System.Windows.Forms.MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// AddinStartupComplete runs after the ribbon controls exist. It hides the status
        /// indicators so that only the buttons relevant to the current state are shown later.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // GenerateSecretKey receives the previous secretKey, which is the empty initial value
            // on first start.
            secretKey = GenerateSecretKey(secretKey);

            lblWorking.Visible = false;
            lblSending.Visible = false;
            btnNotConnected.Visible = false;
            btnNoWS.Visible = false;

            // Recipients are classified once typing in the To field has paused for the interval.
            propTime.Interval = 1000;
            propTime.Tick += propTime_Tick;

            // Each hook raises KeyPressed when its combination is pressed; the handlers are
            // hookLog_KeyPressed and hookDeleteConfig_KeyPressed.
            hook_log.KeyPressed += hookLog_KeyPressed;
            hook_log.RegisterHotKey(Keys.Control | Keys.Shift, Keys.L);
            hook_deleteConfig.KeyPressed += hookDeleteConfig_KeyPressed;
            hook_deleteConfig.RegisterHotKey(Keys.Control | Keys.Shift, Keys.D);
        }

        /// <summary>
        /// Prepares an opened mail: the user properties the recipient classification writes to,
        /// the PropertyChange handler that starts the timer, and the ribbon state from the settings.
        /// </summary>
        private void adxOutlookEvents_NewInspector(object sender, object inspector)
        {
            // The 'as' cast gives null for items that are not mail, such as meetings, and those
            // inspectors are ignored.
            MailItem mail = ((Inspector)inspector).CurrentItem as MailItem;
            if (!useAddin || mail == null)
                return;

            try
            {
                email = mail;
                // Only missing properties are added, so one that already exists keeps its value;
                // the text type lets later code read Value and call ToString.
                foreach (string property in new[] { emailUserProperty_SendSecure, emailUserProperty_CustomSubject, emailUserProperty_Tunnel,
                    emailUserProperty_SecureRecipient, emailUserProperty_Encrypted, emailUserProperty_Tls, emailUserProperty_Insecure })
                {
                    if (email.UserProperties[property] == null)
                        email.UserProperties.Add(property, OlUserPropertyType.olText);
                }
                // The handler restarts the timer whenever the To field changes.
                email.PropertyChange += email_PropertyChange;

                // A reply or forward carries a prefix, so its subject is not its conversation topic.
                isNewEmail = (email.Subject ?? "") == (email.ConversationTopic ?? "");
                // A reply counts as an e-Boks reply only when it is not new, has exactly one
                // recipient and that address equals Config.EboksEmail, ignoring case; Recipients
                // is 1-based, so [1] is the only one.
                if (!isNewEmail && email.Recipients.Count == 1 && string.Equals(email.Recipients[1].Address, Config.EboksEmail, StringComparison.OrdinalIgnoreCase))
                {
                    ReplyEboksEmail();
                }

                // The ribbon is set up from the settings and the advanced checkbox, and the e-Boks
                // selection starts cleared.
                ShowHideSendAlwaysAsSecure();
                ShowHideAdvanced();
                EboksSelected(false);

                // e.g. EboksEmail set and eboks_data present gives an enabled, visible button;
                // EboksEmail empty with HideEboksWhenDisabled false gives a visible but disabled
                // button.
                bool eboksConfigured = Config.EboksEmail != string.Empty && Config.eboks_data != null;
                btnEboks.Enabled = eboksConfigured;
                btnEboks.Visible = eboksConfigured || !Config.HideEboksWhenDisabled;

                // Started at once so that the recipients are classified one interval after
                // opening, even when nobody types.
                propTime.Start();
            }
            catch (Exception exc)
            {
                Logger.LogException("adxOutlookEvents_NewInspector()", exc);
            }
        }

        private void adxOutlookEvents_InspectorClose(object sender, object inspector)
        {
            // Closing an inspector for any other item leaves the tracked mail and its state as
            // they are.
            if (email == null || ((Inspector)inspector).CurrentItem != email)
                return;

            // The timer is stopped first so no tick runs against the mail being released, and the
            // handler is detached before the reference is dropped.
            propTime.Stop();
            email.PropertyChange -= email_PropertyChange;
            email = null;
            // The e-Boks state is reset so the next mail starts without selection, metadata or
            // reply flag.
            dkal = null;
            eboksReply = false;
            isNewEmail = true;
            EboksSelected(false);
        }

        #endregion Events
    }
}
