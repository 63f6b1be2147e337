/*
 * Shows a dialog where the user picks e-Boks sending data and writes the choices into a DKAL
 * object. The data covers sender system, material, CVR/CPR recipients, P-numbers, pickup system,
 * reply type, mailbox, subject, deadline, case id and attachment numbers. A constructor turns the
 * configured proxy URL into a guid and an MD5 token. Eboks_Load flattens the settings tree into
 * DataTables, binds the combo boxes and restores earlier choices from DKAL and the registry.
 * Selection handlers refill the filtered "current" tables that the dependent combos show, and
 * Leave handlers check numbers against patterns, modulus 11 and the proxy through HTTP GET
 * requests. CheckCvrCpr leaves error details in shared xmlError* fields, and ValiderCvrCpr reads
 * them to group failures into one message. The save button runs IsRequiredDataEntered, fills
 * mydkal, stores the choices in the registry and then resolves the function mailbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net;
using System.Threading;
using System.Data;
using System.Drawing;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using System.Data.SqlClient;

namespace SikkerMail {
    public partial class Eboks : Form {
        #region Local constants and variables
        /// <summary>
        /// AddinModule.CurrentInstance is read once, when the form is created. All registry reads
        /// and writes in the form go through it, and so does the isNewEmail test in Eboks_Load.
        /// </summary>
        private AddinModule globals = AddinModule.CurrentInstance;
        /// <summary>
        /// Interprets the XML bodies the proxy returns: error codes, whether a recipient is
        /// enrolled, and the recipient's name. CheckCvrCpr and GetSlutbrugerData use it.
        /// </summary>
        private EboksResponse eboksResponse = new EboksResponse();

        /// <summary>
        /// Full flat tables built from the settings tree in Eboks_Load. dtModtager and dtSvartype
        /// instead hold fixed lists that are added in the same method.
        /// </summary>
        private DataTable dtModtager = new DataTable();
        private DataTable dtKunder = new DataTable();
        private DataTable dtRegister = new DataTable();
        private DataTable dtAfsender = new DataTable();
        private DataTable dtMateriale = new DataTable();
        private DataTable dtAfhentning = new DataTable();
        private DataTable dtPostkasse = new DataTable();
        private DataTable dtEmne = new DataTable();
        private DataTable dtSvartype = new DataTable();

        /// <summary>
        /// Filtered tables that are actually bound to the dependent combos. The Update* methods
        /// clear and refill them in place, so each binding keeps the same table object and only its
        /// rows change.
        /// </summary>
        private DataTable dtAktuelleMaterialer = new DataTable();
        private DataTable dtAktuellePostkasser = new DataTable();
        private DataTable dtAktuelleEmner = new DataTable();
        private DataTable dtEboksValidering = new DataTable();

        /// <summary>
        /// Upper widths in pixels passed to ResizeCombobox. A combo never grows past its limit,
        /// however long its longest entry is.
        /// </summary>
        private int maxwidthAfsenderSystem = 302;
        private int maxwidthMateriale = 256;
        private int maxwidthAfhentningssystem = 302;
        private int maxwidthPostkasse = 302;
        private int maxwidthEmne = 302;

        /// <summary>
        /// Index of the id column in dtRegister. Eboks_Load reads registerId from row 0 with it.
        /// </summary>
        private const int constRegisterId = 0;

        /// <summary>
        /// Indexes into dtMateriale: column 0 is the owning sender system id, which is also column
        /// 0 of dtAfsender, column 1 the material id and column 2 its name.
        /// </summary>
        private const int constAfsenderId = 0;
        private const int constMaterialeId = 1;
        private const int constMaterialeNavn = 2;

        /// <summary>
        /// Indexes into dtPostkasse: column 0 holds the owning pickup system id, column 1 the
        /// mailbox id and column 2 its name. UpdateCmbPostbox filters on column 0, and Eboks_Load
        /// uses column 1 to find a stored mailbox's pickup system.
        /// </summary>
        private const int constPostkasseId = 1;
        private const int constPostkasseNavn = 2;
        private const int constAfhentningsId = 0;

        /// <summary>
        /// userProxyGuid is the host text before the first dot of the proxy URL. eboksToken is the
        /// lowercase MD5 hex of that guid followed by md5HashConst, and it is sent as the
        /// requestHeader value on every request.
        /// </summary>
        private string userProxyGuid = "";
        private string eboksToken = "";
        /// <summary>
        /// requestParameters is rebuilt for each number in ValiderCvrCpr. requestUrl holds the
        /// configured proxy address, and the path templates below are appended to it by plain
        /// concatenation.
        /// </summary>
        private string requestParameters = "";
        private string requestUrl = "";
        /// <summary>
        /// Filled in this order: sender system id, material id, recipient type in lower case, then
        /// the number. For example, ids 12 and 7 with CVR 12345678 give
        /// /V1.svc/afsendersystem/12/tilmeldinger/7?cvr=12345678.
        /// </summary>
        private string requestAfsenderSystem = "/V1.svc/afsendersystem/{0}/tilmeldinger/{1}?{2}={3}";
        /// <summary>
        /// Filled with registerId and the recipient text by GetSlutbrugerData.
        /// </summary>
        private string requestRegister = "/V1.svc/register/{0}/slutbruger/{1}";
        private string requestHeader = "X-Fenriria-Token";
        private string md5HashConst = "<proxy-token-salt>";
        /// <summary>
        /// Error details from the last call to CheckCvrCpr. ValiderCvrCpr clears them before each
        /// number and reads them afterwards to decide which error group the number belongs to.
        /// CheckProxyServerResponse and eboksResponse write them through ref parameters.
        /// </summary>
        private string xmlErrorText = "";
        private string xmlErrorCode = "";
        private string xmlErrorIndikator = "";

        /// <summary>
        /// afsenderSystemId is reset from the selected sender system row each time
        /// cmbAfsenderSystem changes, and it forms the first path part in ValiderCvrCpr. registerId
        /// is set once in Eboks_Load and goes both into the DKAL and into the name lookup.
        /// </summary>
        private string afsenderSystemId = "0";
        private string registerId = "0";
        /// <summary>
        /// Carries stored values into the dialog when passed to the third constructor, and carries
        /// the user's choices out after btnDanOgAfslut_Click. After btnFortryd_Click it is null.
        /// </summary>
        public DKAL mydkal;
        /// <summary>
        /// The field is static, so every instance of this form shares the AppSettings.Instance
        /// assigned last.
        /// </summary>
        private static AppSettings _config;
        /// <summary>
        /// Language table keyed by number strings such as "2004". The parameterless constructor
        /// leaves it null, and GetLocalText then logs and returns "".
        /// </summary>
        private Dictionary<string, string> Local_Language;
        /// <summary>
        /// Customer number of the first entry in the configured customer collection, set by each
        /// constructor.
        /// </summary>
        private string eboksCustomerId = "";

        // Sektion Collapsing
        private bool cvrcprChanged = false;
        /// <summary>
        /// Set by the TextChanged handlers and cleared by the matching Leave handlers. Validation
        /// and its message boxes run only when the text was edited after the last check.
        /// </summary>
        private bool pChanged = false;
        private bool dateChanged = false;

        /// <summary>
        /// Both are overwritten from the registry at the start of ExpandSchrinkForm, so these start
        /// values only count until its first call.
        /// </summary>
        bool section2Expanded = true;
        bool section3Expanded = true;
        #endregion

        #region "Events"
        /// <summary>
        /// Parameterless variant: Local_Language stays null, so the proxy error below uses fixed
        /// Danish texts instead of GetLocalText.
        /// </summary>
        public Eboks() {
            // Creates the designer controls, which the rest of the constructor and LocalizeText
            // depend on.
            InitializeComponent();
            try {
                // A proxy address that is empty or has no dot skips token setup and closes the
                // form. Any exception in this block, such as a missing ProxyServer value, is only
                // logged.
                _config = AppSettings.Instance;

                requestUrl = _config.ProxyServer.ToString();
                if (requestUrl.Length > 0 && requestUrl.Contains(".")) {
                    // Getting Proxy server Guid, which is used as validation token and to get contents from the server.
                    try {
                        userProxyGuid = requestUrl.Substring(0, requestUrl.IndexOf('.', 0)).Replace("http://", "").Replace("https://", "");
                    } catch (Exception ex) {
                        Logger.LogException("Eboks() - Error resolving Proxy server", ex);
                    }
                    if (_config.ExtraLogging) {
                        Logger.Log("ProxyGUID: " + userProxyGuid);
                    }

                    // If Proxy server Guid is valid, then go ahead and generate the authentication token used for validation.
                    eboksToken = (GenerateMD5Hash(userProxyGuid + md5HashConst)).ToLower();
                    if (_config.ExtraLogging) {
                        Logger.Log("EBoksToken generated.");
                    }
                    // The first customer's number is used. If there are no customers, ElementAt
                    // throws and the outer catch only logs the error.
                    eboksCustomerId = _config.eboks_data.kunder.ElementAt(0).Value.kundeNr.ToString();
                } else {
                    MessageBox.Show(@"ProxyServer opsætningen indeholder ikke en valid streng." + "\n\nKontakt venligst din systemadministrator.", "SikkerMail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Log("EBoks() - _config.ProxyServer value is invalid:\nProxyServer:" + requestUrl);
                    // Close here runs before the form has been shown, which differs from closing a
                    // form that is already on screen.
                    this.Close();
                }
            } catch (Exception ex) {
                // GetFileLineNumber on frame 0 gives a real line only when debug symbols are
                // available, and otherwise 0. The same logging pattern recurs in the catch blocks
                // below.
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("Eboks() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            }
        }

        /// <summary>
        /// Localized variant: the labels are translated first, and the invalid-proxy message is
        /// built from texts 1023, 1009 and 1000.
        /// </summary>
        public Eboks(Dictionary<string, string> local_Language) {
            InitializeComponent();

            Local_Language = local_Language;
            // Runs before the settings are read, so the controls carry translated texts even if
            // the proxy setup below fails.
            LocalizeText();

            try {
                _config = AppSettings.Instance;

                requestUrl = _config.ProxyServer.ToString();
                if (requestUrl.Length > 0 && requestUrl.Contains(".")) {
                    // Getting Proxy server Guid, which is used as validation token and to get contents from the server.
                    try {
                        userProxyGuid = requestUrl.Substring(0, requestUrl.IndexOf('.', 0)).Replace("http://", "").Replace("https://", "");
                    } catch (Exception ex) {
                        Logger.LogException("Eboks() - Error resolving Proxy server", ex);
                    }
                    if (_config.ExtraLogging) {
                        Logger.Log("ProxyGUID: " + userProxyGuid);
                    }

                    // If Proxy server Guid is valid, then go ahead and generate the authentication token used for validation.
                    eboksToken = (GenerateMD5Hash(userProxyGuid + md5HashConst)).ToLower();
                    if (_config.ExtraLogging) {
                        Logger.Log("EBoksToken generated.");
                    }
                    eboksCustomerId = _config.eboks_data.kunder.ElementAt(0).Value.kundeNr.ToString();
                } else {
                    MessageBox.Show(GetLocalText("1023") + Environment.NewLine + GetLocalText("1009"), GetLocalText("1000"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Log("EBoks() - _config.ProxyServer value is invalid:\nProxyServer:" + requestUrl);
                    this.Close();
                }
            } catch (Exception ex) {
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("Eboks() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            }
        }

        /// <summary>
        /// Same as the localized constructor, but it also keeps the DKAL whose stored values
        /// Eboks_Load puts back into the controls.
        /// </summary>
        public Eboks(Dictionary<string, string> local_Language, DKAL dkal) {
            InitializeComponent();

            Local_Language = local_Language;
            LocalizeText();

            try {
                _config = AppSettings.Instance;
                // Assigned inside the try, before the proxy checks, so the DKAL is kept even if
                // token setup fails afterwards.
                mydkal = dkal;

                requestUrl = _config.ProxyServer.ToString();
                if (requestUrl.Length > 0 && requestUrl.Contains(".")) {
                    // Getting Proxy server Guid, which is used as validation token and to get contents from the server.
                    try {
                        userProxyGuid = requestUrl.Substring(0, requestUrl.IndexOf('.', 0)).Replace("http://", "").Replace("https://", "");
                    } catch (Exception ex) {
                        Logger.LogException("Eboks( DKAL dkal ) - Error resolving Proxy server", ex);
                    }
                    if (_config.ExtraLogging) {
                        Logger.Log("ProxyGUID: " + userProxyGuid);
                    }

                    // If Proxy server Guid is valid, then go ahead and generate the authentication token used for validation.
                    eboksToken = (GenerateMD5Hash(userProxyGuid + md5HashConst)).ToLower();
                    if (_config.ExtraLogging) {
                        Logger.Log("EboksToken generated.");
                    }
                    eboksCustomerId = _config.eboks_data.kunder.ElementAt(0).Value.kundeNr.ToString();
                } else {
                    MessageBox.Show(@"ProxyServer opsætningen indeholder ikke en valid streng." + "\n\nKontakt venligst din systemadministrator.", "SikkerMail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Log("EBoks() - _config.ProxyServer value is invalid:\nProxyServer:" + requestUrl);
                    this.Close();
                }
            } catch (Exception ex) {
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("Eboks( DKAL dkal ) - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            }
        }

        /// <summary>
        /// Builds flat tables from the settings tree. Child tables keep the parent id in column 0
        /// so the Update* methods can filter on it. After that, saved choices from DKAL and the
        /// registry are applied on top.
        /// </summary>
        private void Eboks_Load(object sender, EventArgs e) {
            // Columns are added here rather than in the constructors, so this handler is the point
            // where the tables get their shape. Adding the same column name a second time would
            // throw.
            try {
                // kundenr is the only typed column. The other tables store ids as strings, so
                // later comparisons are string equality after ToString().
                dtKunder.Columns.Add("kundenr", typeof(System.Int32));
                dtRegister.Columns.Add("registerid", typeof(string));
                dtRegister.Columns.Add("navn", typeof(string));
                dtAfsender.Columns.Add("afsenderid", typeof(string));
                dtAfsender.Columns.Add("navn", typeof(string));
                dtMateriale.Columns.Add("afsenderid", typeof(string));
                dtMateriale.Columns.Add("materialeid", typeof(string));
                dtMateriale.Columns.Add("navn", typeof(string));
                dtAfhentning.Columns.Add("afhentningsid", typeof(string));
                dtAfhentning.Columns.Add("navn", typeof(string));
                dtModtager.Columns.Add("modtager", typeof(System.String));
                dtSvartype.Columns.Add("svartype", typeof(string));
                dtPostkasse.Columns.Add("afhentningsid", typeof(string));
                dtPostkasse.Columns.Add("postkasseid", typeof(string));
                dtPostkasse.Columns.Add("navn", typeof(string));
                dtEmne.Columns.Add("postkasseid", typeof(string));
                dtEmne.Columns.Add("emneid", typeof(string));
                dtEmne.Columns.Add("emnenavn", typeof(string));

                dtAktuelleMaterialer.Columns.Add("materialeid", typeof(string));
                dtAktuelleMaterialer.Columns.Add("navn", typeof(string));
                dtAktuellePostkasser.Columns.Add("postkasseid", typeof(string));
                dtAktuellePostkasser.Columns.Add("navn", typeof(string));
                dtAktuelleEmner.Columns.Add("emneid", typeof(string));
                dtAktuelleEmner.Columns.Add("emnenavn", typeof(string));

                /* Populate datatables with values from settings */
                Logger.Log("eboks_data: \n" + _config.eboks_data.ToString());

                /* Kunder */
                for (int i = 0; i < _config.eboks_data.kunder.Count; i++) {
                    #region Kunder
                    // A kundeNr that cannot be stored as Int32 makes Rows.Add throw. That is
                    // logged here and loading continues with the register, sender and pickup data
                    // of the same customer.
                    try {
                        dtKunder.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.kundeNr });
                    } catch (Exception ex) {
                        Logger.LogException("Eboks_Load() - Kundenr.", ex);
                        Logger.Log("Eboks_Load() - Kundenr. <" + _config.eboks_data.kunder.ElementAt(i).Value.kundeNr.ToString() + "> - Incorrect setting, not saved.");
                    }
                    #endregion

                    #region Register
                    // Each customer contributes only its first register system. If that collection
                    // is empty, ElementAt throws and the rest of loading is abandoned.
                    dtRegister.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.registerSystemer.ElementAt(0).Value.id,
                                                       _config.eboks_data.kunder.ElementAt(i).Value.registerSystemer.ElementAt(0).Value.navn });
                    #endregion

                    #region Afsender
                    // Each sender system row is followed by its materials. A material row repeats
                    // the sender system id in column 0, so UpdateCmbMateriale can filter on it.
                    for (int x = 0; x < _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.Count; x++) {
                        dtAfsender.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.id,
                                                           _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.navn });
                        #region Materiale
                        for (int j = 0; j < _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.materialer.Count; j++) {
                            dtMateriale.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.materialer.ElementAt(j).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afsenderSystemer.ElementAt(x).Value.materialer.ElementAt(j).Value.navn});
                        }
                        #endregion
                    }
                    #endregion

                    #region Afhentning
                    // Pickup systems are flattened in the same way as sender systems: mailbox rows
                    // carry the pickup system id, and subject rows carry the mailbox id.
                    for (int x = 0; x < _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.Count; x++) {
                        dtAfhentning.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.id,
                                                             _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.navn});
                        #region Postkasse
                        // Every pickup system gets a "0"/blank mailbox row and every mailbox gets
                        // a "0"/blank subject row. IsRequiredDataEntered treats "0" as no
                        // selection.
                        dtPostkasse.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.id,
                                                            "0",
                                                            ""});
                        // Each configured mailbox row is added after the blank "0" row, so the
                        // blank entry comes first in every filtered mailbox list.
                        for (int y = 0; y < _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.Count; y++) {
                            dtPostkasse.Rows.Add(new object[] { _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.navn});
                            #region Emne
                            // Subject rows are keyed by the configured mailbox id only. The blank
                            // "0" mailbox therefore never gets any subjects.
                            dtEmne.Rows.Add(new object[]{ _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.id,
                                                            "0",
                                                            ""});
                            for (int k = 0; k < _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.emner.Count; k++) {
                                dtEmne.Rows.Add(new object[] {  _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.emner.ElementAt(k).Value.id,
                                                                _config.eboks_data.kunder.ElementAt(i).Value.afhentningsSystemer.ElementAt(x).Value.postkasser.ElementAt(y).Value.emner.ElementAt(k).Value.navn});
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                }

                // Fixed lists. Code elsewhere compares against these exact strings: "CVR" and
                // "CPR" choose patterns and modulus checks, while "standard" and "angivet" choose
                // how the reply fields behave.
                dtModtager.Rows.Add(new object[] { "CVR" });
                dtModtager.Rows.Add(new object[] { "CPR" });

                dtSvartype.Rows.Add(new object[] { "standard" });
                dtSvartype.Rows.Add(new object[] { "angivet" });
                dtSvartype.Rows.Add(new object[] { "ikkeMuligt" });

                // DataSource is set before the members here, unlike the sender, pickup, mailbox
                // and subject combos.
                cmbModtagerType.DataSource = dtModtager;
                cmbModtagerType.DisplayMember = "modtager";
                cmbModtagerType.ValueMember = "modtager";

                cmbSvartype.DataSource = dtSvartype;
                cmbSvartype.DisplayMember = "svartype";
                cmbSvartype.ValueMember = "svartype";

                cmbAfsenderSystem.DisplayMember = "navn";
                cmbAfsenderSystem.ValueMember = "afsenderid";
                // DataSource is set after Display/ValueMember so the first SelectedValueChanged
                // already returns ids rather than row objects.
                cmbAfsenderSystem.DataSource = dtAfsender;
                ResizeCombobox(cmbAfsenderSystem, dtAfsender, 1, maxwidthAfsenderSystem);
                // With a single sender system the combo is locked and row 0 is selected
                // explicitly, which fills the material list through the change handler.
                if (dtAfsender.Rows.Count == 1) {
                    cmbAfsenderSystem.Enabled = false;
                    cmbAfsenderSystem.Text = dtAfsender.Rows[0].ItemArray[1].ToString();
                    cmbAfsenderSystem.SelectedIndex = 0;
                }

                // Bound to the filtered material table that cmbAfsenderSystem_SelectedValueChanged
                // refills and binds again.
                cmbMateriale.DataSource = dtAktuelleMaterialer;
                cmbMateriale.DisplayMember = "navn";
                cmbMateriale.ValueMember = "materialeid";

                cmbAfsenderSystem.Refresh();

                cmbAfhentningSystem.DisplayMember = "navn";
                cmbAfhentningSystem.ValueMember = "afhentningsid";
                // When the table has rows, binding selects the first pickup system, which fills
                // the mailbox list through cmbAfhentningsSystem_SelectedValueChanged.
                cmbAfhentningSystem.DataSource = dtAfhentning;
                ResizeCombobox(cmbAfhentningSystem, dtAfhentning, 1, maxwidthAfhentningssystem);
                cmbAfhentningSystem.Refresh();

                cmbPostbox.DisplayMember = "navn";
                cmbPostbox.ValueMember = "postkasseid";
                cmbPostbox.DataSource = dtAktuellePostkasser;
                cmbPostbox.Refresh();

                cmbSubject.DisplayMember = "emnenavn";
                cmbSubject.ValueMember = "emneid";
                cmbSubject.DataSource = dtAktuelleEmner;

                // The register id comes from the first customer only. The send step and the name
                // lookup both use it.
                registerId = dtRegister.Rows[0].ItemArray[constRegisterId].ToString();

                if (mydkal != null) {
                    string systemIdentifikator = removeLeadingZeroes(mydkal.AfsenderSystemIdentifikator);
                    // The sender system is restored first because its handler rebuilds the
                    // material list. Only after that can cmbMateriale.SelectedValue find the
                    // stored material.
                    cmbAfsenderSystem.SelectedValue = mydkal.SystemIdentifikator;

                    // A stored CPR takes priority over a stored CVR. With neither stored, the type
                    // falls back to CVR with an empty number box.
                    if (mydkal.AfsendelseModtagerCPR != string.Empty) {
                        cmbModtagerType.Text = "CPR";
                        txtCvrCpr.Text = mydkal.AfsendelseModtagerCPR;
                    } else if (mydkal.AfsendelseModtagerCVR != string.Empty) {
                        cmbModtagerType.Text = "CVR";
                        txtCvrCpr.Text = mydkal.AfsendelseModtagerCVR;
                    } else {
                        cmbModtagerType.Text = "CVR";
                        txtCvrCpr.Text = "";
                    }
                    cmbMateriale.SelectedValue = mydkal.MeddelelseIndholdstypeIdentifikator;
                    txtPnummer.Text = mydkal.PNumre;

                    // If no pickup system was stored, it is worked out from the stored reply
                    // mailbox, using the first pickup system that contains that mailbox id.
                    if (mydkal.AfhentningsSystem == string.Empty && mydkal.MeddelelseSvarPostkasseIdentifikator != string.Empty) {
                        foreach (DataRow dr in dtPostkasse.Rows) {
                            if (dr[constPostkasseId].ToString() == mydkal.MeddelelseSvarPostkasseIdentifikator) {
                                cmbAfhentningSystem.SelectedValue = dr[constAfhentningsId].ToString();
                                break;
                            }
                        }
                    } else {
                        // Restoring the pickup system refills the mailbox list, and only then can
                        // the stored mailbox be selected below.
                        cmbAfhentningSystem.SelectedValue = mydkal.AfhentningsSystem;
                    }

                    // The mailbox is set before the subject because the mailbox handler refills
                    // the subject list.
                    cmbPostbox.SelectedValue = mydkal.MeddelelseSvarPostkasseIdentifikator;
                    cmbSubject.SelectedValue = mydkal.MeddelelseSvarEmneIdentifikator;

                    if (mydkal.MeddelelseSvarPostkasseIdentifikator != string.Empty) {
                        // Row 1 of dtSvartype is "angivet". A stored reply mailbox forces that
                        // reply type.
                        cmbSvartype.Text = dtSvartype.Rows[1].ItemArray[0].ToString();
                    } else {
                        cmbSvartype.Text = mydkal.MeddelelseSvarTypeNavn;
                    }

                    txtTidsfristDato.Text = mydkal.MeddelelseTidsfristDato;
                    txtTidfristText.Text = mydkal.MeddelelseTidsfristTekst;
                    // The deadline text box is usable only while a deadline date is present.
                    if (txtTidsfristDato.Text != string.Empty) {
                        txtTidfristText.Enabled = true;
                    } else {
                        txtTidfristText.Enabled = false;
                    }
                    txtSagsid.Text = mydkal.MeddelelseFESDmetadata;
                    txtBilagsnr.Text = mydkal.BilagSamling;
                }

                // Registry values are applied after the DKAL values. A remembered sender system,
                // material or recipient type that passes its match check therefore replaces what
                // the DKAL supplied.
                string tmpafsendersystem = globals.ReadFromRegistry("AfsenderSystem");
                if (tmpafsendersystem != string.Empty) {
                    // A remembered value is applied only if exactly one row matches it, so stale
                    // or ambiguous registry entries are ignored. Single quotes are doubled for the
                    // filter syntax.
                    if (dtAfsender.Select("afsenderid = '" + tmpafsendersystem.Replace("'", "''") + "'").Count() == 1) {
                        cmbAfsenderSystem.SelectedValue = tmpafsendersystem;
                    }
                }

                string tmpmateriale = globals.ReadFromRegistry("Materiale");
                if (tmpmateriale != string.Empty) {
                    if (dtMateriale.Select("materialeid = '" + tmpmateriale.Replace("'", "''") + "'").Count() == 1) {
                        cmbMateriale.SelectedValue = tmpmateriale;
                    }
                }

                string tmpmodtagertype = globals.ReadFromRegistry("ModtagerType");
                if (tmpmodtagertype != string.Empty) {
                    if (dtModtager.Select("modtager = '" + tmpmodtagertype.Replace("'", "''") + "'").Count() == 1) {
                        cmbModtagerType.Text = tmpmodtagertype;
                    }
                }

                // Pickup system, reply type, mailbox and subject are only restored for a new
                // email, so a reply keeps the values loaded from DKAL.
                if (globals.isNewEmail) {
                    string tmpafhentningssystem = globals.ReadFromRegistry("AfhentningsSystem");
                    if (tmpafhentningssystem != string.Empty) {
                        if (dtAfhentning.Select("afhentningsid = '" + tmpafhentningssystem.Replace("'", "''") + "'").Count() == 1) {
                            cmbAfhentningSystem.SelectedValue = tmpafhentningssystem;
                        }
                    }

                    string tmpsvartype = globals.ReadFromRegistry("Svartype");
                    if (tmpsvartype != string.Empty) {
                        if (dtSvartype.Select("svartype = '" + tmpsvartype.Replace("'", "''") + "'").Count() == 1) {
                            cmbSvartype.Text = tmpsvartype;
                        }
                    }

                    string tmppostkasse = globals.ReadFromRegistry("Postkasse");
                    if (tmppostkasse != string.Empty) {
                        // The match count is taken over every mailbox in dtPostkasse, not only
                        // those of the selected pickup system.
                        if (dtPostkasse.Select("postkasseid = '" + tmppostkasse.Replace("'", "''") + "'").Count() == 1) {
                            cmbPostbox.SelectedValue = tmppostkasse;
                        }
                    }

                    string tmpemne = globals.ReadFromRegistry("Emne");
                    if (tmpemne != string.Empty) {
                        if (dtEmne.Select("emneid = '" + tmpemne.Replace("'", "''") + "'").Count() == 1) {
                            cmbSubject.SelectedValue = tmpemne;
                        }
                    }
                }

                // Called last, so the sections take their stored collapsed or expanded state after
                // every control is filled.
                ExpandSchrinkForm();
                // The hint shows a deadline seven days after today in yyyy-MM-dd form, after text
                // 2003.
                lblTidsfristEks.Text = GetLocalText("2003") + " " + DateTime.Now.AddDays(7.0).ToString("yyyy-MM-dd");
            } catch (Exception ex) {
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("Eboks_Load() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            }
        }

        private void pbSection2_Click(object sender, EventArgs e) {
            // The new state is written to the registry before ExpandSchrinkForm runs, because that
            // method reads the state back from the registry and not from this field.
            section2Expanded = !section2Expanded;
            globals.SaveToRegistry("Section2Expanded", section2Expanded.ToString());

            ExpandSchrinkForm();
        }

        private void pbSection3_Click(object sender, EventArgs e) {
            // Same toggle-and-store sequence as section 2, under its own registry key.
            section3Expanded = !section3Expanded;
            globals.SaveToRegistry("Section3Expanded", section3Expanded.ToString());

            ExpandSchrinkForm();
        }

        private void cmbAfsenderSystem_SelectedValueChanged(object sender, EventArgs e) {
            if (cmbAfsenderSystem.SelectedIndex >= 0) {
                // The row is found by SelectedIndex. That works because the combo is bound to
                // dtAfsender with no sorting, so the index matches the row order.
                afsenderSystemId = dtAfsender.Rows[cmbAfsenderSystem.SelectedIndex].ItemArray[constAfsenderId].ToString();

                // Refills dtAktuelleMaterialer with the materials whose column 0 equals the new
                // sender system id.
                UpdateCmbMateriale(afsenderSystemId);

                // The same table object is bound again after the refill, and the combo is then
                // sized to the longest material name.
                cmbMateriale.DataSource = dtAktuelleMaterialer;
                cmbMateriale.DisplayMember = "navn";
                cmbMateriale.ValueMember = "materialeid";
                ResizeCombobox(cmbMateriale, dtAktuelleMaterialer, 1, maxwidthMateriale);

                // Changing the sender system changes which numbers are allowed, so an entered
                // number is flagged for another online check.
                if (txtCvrCpr.Text != string.Empty) {
                    cvrcprChanged = true;
                }

                // Row 0 is selected, so a material is chosen whenever the sender system has any.
                // An empty list leaves the combo's enabled state as it was.
                if (dtAktuelleMaterialer.Rows.Count >= 1) {
                    cmbMateriale.Text = dtAktuelleMaterialer.Rows[0].ItemArray[1].ToString();
                    cmbMateriale.SelectedIndex = 0;
                    // With only one material there is nothing to choose, so the list is locked.
                    cmbMateriale.Enabled = ((dtAktuelleMaterialer.Rows.Count == 1 ? false : true));
                }
            }
        }

        private void cmbMateriale_SelectedIndexChanged(object sender, EventArgs e) {
            // A material change also changes the online check, so an entered number must be
            // checked again.
            if (cmbMateriale.SelectedIndex >= 0 && txtCvrCpr.Text != string.Empty) {
                cvrcprChanged = true;
            }
        }

        private void cmbPostbox_SelectedValueChanged(object sender, EventArgs e) {
            // The mailbox id decides which subjects are listed. Choosing the blank "0" mailbox
            // empties the subject list, because no subject rows carry that key.
            if (cmbPostbox.SelectedIndex >= 0) {
                UpdateCmbSubject(cmbPostbox.SelectedValue.ToString());
                cmbSubject.Refresh();
            }
        }

        private void cmbAfhentningsSystem_SelectedValueChanged(object sender, EventArgs e) {
            if (cmbAfhentningSystem.SelectedIndex >= 0) {
                // Refills the mailbox list for the chosen pickup system. The combo is locked when
                // only one pickup system exists across all customers.
                UpdateCmbPostbox(cmbAfhentningSystem.SelectedValue.ToString());
                cmbAfhentningSystem.Enabled = ((dtAfhentning.Rows.Count == 1 ? false : true));
                cmbPostbox.Refresh();

                // Subjects are cleared until a mailbox is picked. The empty id matches no row.
                UpdateCmbSubject("");
                cmbSubject.Refresh();
            }
        }

        /// <summary>
        /// Clear keeps the columns, so the bound combo sees only its rows change. Matching is exact
        /// string equality on column 0.
        /// </summary>
        public void UpdateCmbMateriale(string afsenderid) {
            dtAktuelleMaterialer.Clear();
            foreach (DataRow dr in dtMateriale.Rows) {
                if (dr[constAfsenderId].ToString() == afsenderid) {
                    dtAktuelleMaterialer.Rows.Add(new object[] { dr[constMaterialeId], dr[constMaterialeNavn] });
                }
            }
        }

        public void UpdateCmbPostbox(string afhentningsSystem) {
            // The blank "0" row for the pickup system matches as well, so the list always starts
            // with an empty entry when the id is known.
            dtAktuellePostkasser.Clear();
            foreach (DataRow dr in dtPostkasse.Rows) {
                if (dr[constAfhentningsId].ToString() == afhentningsSystem) {
                    dtAktuellePostkasser.Rows.Add(new object[] { dr[constPostkasseId], dr[constPostkasseNavn] });
                }
            }
            ResizeCombobox(cmbPostbox, dtAktuellePostkasser, 1, maxwidthPostkasse);
        }

        public void UpdateCmbSubject(string postkasseid) {
            // For a mailbox with 3 subjects, 4 rows match (the blank one included), count ends at
            // 5 and the drop-down is 5 items high. With 10 subjects, 11 rows match and the height
            // is capped at 8.
            int count = 1;
            dtAktuelleEmner.Clear();
            foreach (DataRow dr in dtEmne.Rows) {
                if (dr[0].ToString() == postkasseid) {
                    count++;
                    dtAktuelleEmner.Rows.Add(new object[] { dr[1], dr[2] });
                }
            }

            // The drop-down is capped at 8 items. count starts at 1, so it shows one more than the
            // number of matching rows.
            cmbSubject.MaxDropDownItems = count > 8 ? 8 : count;
            // The drop-down height is set in pixels to match the item cap, since MaxDropDownItems
            // alone does not size the list when DropDownHeight is used.
            cmbSubject.DropDownHeight = cmbSubject.MaxDropDownItems * cmbSubject.ItemHeight;
            ResizeCombobox(cmbSubject, dtAktuelleEmner, 1, maxwidthEmne);
        }

        private void txtCvrCpr_Leave(object sender, EventArgs e) {

            // The online check runs only when the text has changed since the last check. The flag
            // is cleared before the check starts so that a Leave raised again during it does not
            // check twice.
            if (cvrcprChanged && requestUrl != string.Empty && (txtCvrCpr.Text.Trim() != string.Empty)) {
                cvrcprChanged = false;
                // The pattern allows one or more 8-digit (CVR) or 10-digit (CPR) numbers separated
                // by ';', with no trailing ';'.
                string regex = cmbModtagerType.Text == "CVR" ? @"^(([0-9]{8});)*([0-9]{8})$" : @"^(([0-9]{10});)*([0-9]{10})$";

                lblTjekker.Visible = true;
                // A short pause on the UI thread before the wait cursor is set while the
                // "checking" label is shown.
                Thread.Sleep(10);
                this.Cursor = Cursors.WaitCursor;
                // Dashes are removed for the pattern test, but ValiderCvrCpr receives the box
                // text, which is split and then stripped of dashes number by number.
                string cvrOrCpr = txtCvrCpr.Text.Trim().Replace("-", "");
                // For example "12345678;" becomes "12345678" in both the box and the working copy,
                // so the pattern, which forbids a trailing ';', can still match.
                if (cvrOrCpr.EndsWith(";")) {
                    txtCvrCpr.Text = txtCvrCpr.Text.Substring(0, txtCvrCpr.Text.Trim().Length - 1);
                    cvrOrCpr = cvrOrCpr.Substring(0, cvrOrCpr.Length - 1);
                }

                if (Regex.Match(cvrOrCpr, regex).Success) {
                    // ValiderCvrCpr shows its own message on failure, so this branch only clears
                    // and locks the P-number and returns focus. The flag stays cleared, so leaving
                    // again without an edit does not repeat the check.
                    if (!ValiderCvrCpr(txtCvrCpr.Text)) {
                        txtPnummer.Text = "";
                        txtPnummer.Enabled = false;
                        lblTjekker.Visible = false;
                        txtCvrCpr.Focus();
                        return;
                    } else {
                        this.Cursor = Cursors.Default;
                        lblTjekker.Visible = false;
                        cvrcprChanged = false;
                    }
                } else {
                    this.Cursor = Cursors.Default;
                    lblTjekker.Visible = false;
                    Thread.Sleep(10);
                    // Display error message because cvr/cpr does not contain 8 or 10 digits...
                    if (cvrOrCpr.Length > (cmbModtagerType.Text == "CVR" ? 8 : 10) && (!cvrOrCpr.Contains(';'))) {
                        MessageBox.Show(string.Format(GetLocalText("2016"), cmbModtagerType.Text, (cmbModtagerType.Text == "CVR" ? "8" : "10")) + Environment.NewLine + Environment.NewLine + string.Format(GetLocalText("2017"), (cmbModtagerType.Text == "CVR" ? "8" : "10")),
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    } else {
                        MessageBox.Show(string.Format(GetLocalText("2016"), cmbModtagerType.Text, (cmbModtagerType.Text == "CVR" ? "8" : "10")),
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    txtPnummer.Text = "";
                    txtPnummer.Enabled = false;
                    txtCvrCpr.Focus();
                }
            }
        }

        private void txtCvrCpr_TextChanged(object sender, EventArgs e) {
            // Only CVR recipients have P-numbers, so for CPR the P-number box is left as it is.
            if (cmbModtagerType.Text == "CVR") {
                txtPnummer.Text = "";
                // P-numbers apply to a single CVR only, so the field is locked once ';' shows
                // several recipients. Any edit also clears it.
                txtPnummer.Enabled = !txtCvrCpr.Text.Contains(";");
            }
            cvrcprChanged = true;
        }

        private void btnGetCvrCprInfo_Click(object sender, EventArgs e) {
            // Looks up the recipient name for the raw box text. The name is returned, and an error
            // response fills the xmlError fields.
            GetSlutbrugerData(txtCvrCpr.Text);
        }

        private void btnFortryd_Click(object sender, EventArgs e) {
            // After cancelling, mydkal is null and the stored sender system name is blank.
            mydkal = null;
            globals.SaveToRegistry("AfsenderSystemNavn", "");
            this.Close();
        }

        private void btnDanOgAfslut_Click(object sender, EventArgs e) {
            // Nothing is written to mydkal unless IsRequiredDataEntered passes, and that includes
            // a fresh online check of every number.
            if (IsRequiredDataEntered()) {
                ComboBox cmb = null;

                if (mydkal == null) {
                    mydkal = new DKAL();
                }

                cmb = cmbAfsenderSystem;
                if (cmb.SelectedValue != null) {
                    mydkal.SystemIdentifikator = cmb.SelectedValue.ToString();
                    // A new message id is generated each time the dialog is confirmed with a
                    // sender system selected.
                    mydkal.GenerateNewMeddelelseIdentifikator(mydkal);
                } else {
                    mydkal.SystemIdentifikator = "";
                    mydkal.MeddelelseIdentifikator = "";
                }
                // Only the field for the chosen type is written. The other keeps whatever value
                // mydkal already had.
                switch (cmbModtagerType.Text) {
                    case "CVR":
                        mydkal.AfsendelseModtagerCVR = txtCvrCpr.Text.Replace("-", "");
                        break;
                    case "CPR":
                        mydkal.AfsendelseModtagerCPR = txtCvrCpr.Text.Replace("-", "");
                        break;
                    default:
                        mydkal.AfsendelseModtagerCVR = "";
                        mydkal.AfsendelseModtagerCPR = "";
                        break;
                }
                cmb = cmbMateriale;
                if (cmb.SelectedValue != null) {
                    mydkal.MeddelelseIndholdstypeIdentifikator = cmb.SelectedValue.ToString();
                } else {
                    mydkal.MeddelelseIndholdstypeIdentifikator = "";
                }

                cmb = cmbSvartype;
                if (cmb.SelectedValue != null) {
                    // The reply type is stored by its display text, which equals its value because
                    // both members use the "svartype" column.
                    mydkal.MeddelelseSvarTypeNavn = cmb.Text;
                } else {
                    mydkal.MeddelelseSvarTypeNavn = "";
                }

                cmb = cmbPostbox;
                if (cmb.SelectedValue != null) {
                    mydkal.MeddelelseSvarPostkasseIdentifikator = cmb.SelectedValue.ToString();
                } else {
                    mydkal.MeddelelseSvarPostkasseIdentifikator = "";
                }
                cmb = cmbSubject;
                if (cmb.SelectedValue != null) {
                    mydkal.MeddelelseSvarEmneIdentifikator = cmb.SelectedValue.ToString();
                } else {
                    mydkal.MeddelelseSvarEmneIdentifikator = "";
                }
                cmb = cmbAfhentningSystem;
                if (cmb.SelectedValue != null) {
                    mydkal.AfhentningsSystem = cmb.SelectedValue.ToString();
                } else {
                    mydkal.AfhentningsSystem = "";
                }
                mydkal.MeddelelseTidsfristDato = txtTidsfristDato.Text;
                mydkal.MeddelelseTidsfristTekst = txtTidfristText.Text;
                mydkal.MeddelelseFESDmetadata = txtSagsid.Text;
                mydkal.BilagSamling = txtBilagsnr.Text;
                mydkal.PNumre = txtPnummer.Text;
                // The register id comes from Eboks_Load, taken from the first customer.
                mydkal.RegisterIdentifikator = registerId;

                // mydkal was set just above and is never null here, so the thread id is always
                // kept.
                mydkal.MeddelelseTraadIdentifikator = mydkal == null ? "" : mydkal.MeddelelseTraadIdentifikator;

                // These values are saved so the next dialog starts with the same choices.
                globals.SaveToRegistry("AfsenderSystem", mydkal.SystemIdentifikator);
                // The display name is stored too. CheckEboksFunktionsPostkasse and
                // SelectFunktionspostkasseViaSelectedAfsenderSystem compare this name with the
                // function mailbox keys.
                globals.SaveToRegistry("AfsenderSystemNavn", cmbAfsenderSystem.Text);
                globals.SaveToRegistry("Materiale", mydkal.MeddelelseIndholdstypeIdentifikator);
                globals.SaveToRegistry("ModtagerType", cmbModtagerType.Text);
                globals.SaveToRegistry("AfhentningsSystem", mydkal.AfhentningsSystem);
                globals.SaveToRegistry("Svartype", mydkal.MeddelelseSvarTypeNavn);
                globals.SaveToRegistry("Postkasse", mydkal.MeddelelseSvarPostkasseIdentifikator);
                globals.SaveToRegistry("Emne", mydkal.MeddelelseSvarEmneIdentifikator);

                // Looked up after the registry save above, because it compares against the sender
                // name that was just stored.
                CheckEboksFunktionsPostkasse();

                this.Close();
            }
        }

        private void cmdSvartype_SelectedValueChanged(object sender, EventArgs e) {
            // SelectedValue is null while the list is being bound or when nothing is selected, and
            // is then handled as an unknown reply type.
            switch (cmbSvartype.SelectedValue?.ToString()) {
                case "standard":
                    // Reply types other than "angivet" cannot have a mailbox or subject, so these
                    // are cleared and locked. IsRequiredDataEntered only asks for them under
                    // "angivet".
                    cmbPostbox.SelectedItem = null;
                    cmbSubject.SelectedItem = null;
                    cmbPostbox.Enabled = false;
                    cmbSubject.Enabled = false;
                    txtTidsfristDato.Enabled = true;
                    if (txtTidsfristDato.Text != string.Empty) {
                        txtTidfristText.Enabled = true;
                    } else {
                        txtTidfristText.Enabled = false;
                    }
                    break;
                case "angivet":
                    // Under "angivet" the mailbox and subject stay as selected and become
                    // editable, and IsRequiredDataEntered then requires both.
                    cmbPostbox.Enabled = true;
                    cmbSubject.Enabled = true;
                    txtTidsfristDato.Enabled = true;
                    if (txtTidsfristDato.Text != string.Empty) {
                        txtTidfristText.Enabled = true;
                    } else {
                        txtTidfristText.Enabled = false;
                    }
                    break;
                default:
                    cmbPostbox.SelectedItem = null;
                    cmbSubject.SelectedItem = null;
                    cmbPostbox.Enabled = false;
                    cmbSubject.Enabled = false;
                    txtTidsfristDato.Enabled = false;
                    txtTidfristText.Enabled = false;
                    break;
            }
        }

        private void txtTidsfristDato_Leave(object sender, EventArgs e) {
            // The date is validated only after an edit. On failure focus returns to the date box,
            // and because dateChanged is already cleared, leaving again without editing shows no
            // second message.
            if (dateChanged) {
                dateChanged = false;
                if (!ValidateTidsFristDato()) {
                    txtTidsfristDato.Focus();
                }
            }
        }

        private void cmbModtagerType_SelectedValueChanged(object sender, EventArgs e) {
            // Any type change marks the number as unchecked, because the same digits now face a
            // different pattern, modulus check and online recipient type.
            cvrcprChanged = true;
            switch (cmbModtagerType.Text) {
                case "CVR":
                    btnImportCvrCpr.Image = Properties.Resources.factory;
                    txtPnummer.Enabled = true;
                    btnImportPnumre.Enabled = true;
                    break;
                case "CPR":
                    btnImportCvrCpr.Image = Properties.Resources.person;
                    txtPnummer.Enabled = false;
                    btnImportPnumre.Enabled = false;
                    break;
                default:
                    txtPnummer.Enabled = false;
                    // Unknown types disable the save button and the number box, but the lines
                    // after the switch turn both on again.
                    btnDanOgAfslut.Enabled = false;
                    txtCvrCpr.Enabled = false;
                    txtPnummer.Enabled = false;
                    break;
            }
            toolTipEboks.SetToolTip(btnImportCvrCpr, string.Format(GetLocalText("2018"), cmbModtagerType.Text));
            btnDanOgAfslut.Enabled = true;
            txtCvrCpr.Enabled = true;
            // After every type change the enabled states are restored and focus moves to the
            // number box.
            txtCvrCpr.Focus();
        }

        private void txtPnummer_Leave(object sender, EventArgs e) {
            // Empty text skips all checks, so an empty P-number field is accepted.
            if (pChanged && txtPnummer.Text != null && txtPnummer.Text != string.Empty) {
                pChanged = false;
                // The field must hold one or more 10-digit numbers separated by ';', and the loop
                // below checks each of them.
                if (!Regex.Match(txtPnummer.Text.Trim(), @"^(([0-9]{10});)*([0-9]{10})$").Success) {
                    MessageBox.Show(GetLocalText("2019"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtPnummer.Focus();
                } else {
                    // The pattern has matched, so each piece is exactly ten digits, which
                    // Modulus11PCheck requires.
                    string[] p_numbers = txtPnummer.Text.Trim().Split(';');
                    string errorstr = "";
                    int errorcount = 0;

                    foreach (string s in p_numbers) {
                        if (!Modulus11PCheck(s)) {
                            if (errorstr == string.Empty) {
                                // The newline is added only before the first bad number, so
                                // several failures run together on one line.
                                errorstr += Environment.NewLine;
                            }
                            errorstr += s;
                            errorcount++;
                        }
                    }

                    if (errorstr != string.Empty) {
                        // One failure uses text 2020 and several use text 2021. Both are followed
                        // by the failing numbers.
                        if (errorcount == 1) {
                            MessageBox.Show(GetLocalText("2020") + " " + Environment.NewLine + errorstr, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        } else {
                            MessageBox.Show(GetLocalText("2021") + " " + Environment.NewLine + errorstr, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        txtPnummer.Focus();
                    }
                }
            }
        }

        private void btnImportCvrCpr_Click(object sender, EventArgs e) {
            // Separate folders are remembered for CPR and CVR files. Any type other than "CPR"
            // uses the CVR key.
            string cprCvrFileFolder = globals.ReadFromRegistry(cmbModtagerType.Text == "CPR" ? "CprFileFolder" : "CvrFileFolder");

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text Files (.csv)|*.csv|All Files (*.*)|*.*";
            ofd.Title = string.Format(GetLocalText("2022"), cmbModtagerType.Text.ToLower());
            ofd.FilterIndex = 1;
            ofd.Multiselect = false;

            if (cprCvrFileFolder != string.Empty) {
                ofd.InitialDirectory = cprCvrFileFolder;
            }
            if (ofd.ShowDialog() == DialogResult.OK) {
                // The box is emptied before the file is read, so a rejected or failing file leaves
                // it empty.
                txtCvrCpr.Text = "";
                try {
                    using (StreamReader sr = new StreamReader(ofd.FileName, Encoding.UTF8)) {
                        // Line breaks, spaces and dashes are removed so that "1234-5678;\r\n8765
                        // 4321" becomes "12345678;87654321". A file with only one number is
                        // rejected because it has no ';'.
                        string filevalue = sr.ReadToEnd().Replace(Environment.NewLine, "").Replace(" ", "").Replace("-", "");
                        if (!filevalue.Contains(";")) {
                            MessageBox.Show(string.Format(GetLocalText("2023"), cmbModtagerType.Text) + Environment.NewLine + string.Format(GetLocalText("2017"), cmbModtagerType.Text) + Environment.NewLine + Environment.NewLine + GetLocalText("2024"),
                                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        } else {
                            string regex = cmbModtagerType.Text == "CVR" ? @"^(([0-9]{8});)*([0-9]{8})$" : @"^(([0-9]{10});)*([0-9]{10})$";
                            if (Regex.Match(filevalue, regex).Success) {
                                lblTjekker.Visible = true;
                                lblTjekker.Refresh();
                                // The numbers go into the box only if every one passes
                                // ValiderCvrCpr. Otherwise the box stays empty and ValiderCvrCpr
                                // has shown the reason.
                                if (ValiderCvrCpr(filevalue)) {
                                    txtCvrCpr.Text = filevalue;
                                    txtCvrCpr.Refresh();
                                }
                                // The folder is remembered even if online validation failed, so
                                // the next dialog opens in the same folder.
                                cprCvrFileFolder = ofd.FileName.Replace(ofd.SafeFileName, "");
                                globals.SaveToRegistry(cmbModtagerType.Text == "CPR" ? "CprFileFolder" : "CvrFileFolder", cprCvrFileFolder);
                                this.Cursor = Cursors.Default;
                                lblTjekker.Visible = false;
                            } else {
                                MessageBox.Show(string.Format(GetLocalText("2016"), cmbModtagerType.Text, (cmbModtagerType.Text == "CVR" ? "8" : "10")) + Environment.NewLine + Environment.NewLine + string.Format(GetLocalText("2017"), cmbModtagerType.Text) + Environment.NewLine + Environment.NewLine + GetLocalText("2025"),
                                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                } catch (Exception ex) {
                    System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                    Logger.Log(String.Format("btnImportCvrCpr_Click() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                }
            }
        }

        private void dataGridViewCvrCpr_Leave(object sender, EventArgs e) {
            // Leaving the grid shrinks it to its minimum size and removes the Esc tooltip.
            dataGridViewCvrCpr.Size = dataGridViewCvrCpr.MinimumSize;
            toolTipEboks.SetToolTip(dataGridViewCvrCpr, "");
        }

        private void btnResizeCvrCprNavn_Click(object sender, EventArgs e) {
            // Enlarges the grid to its maximum size, and the tooltip tells the user that Esc
            // shrinks it again.
            dataGridViewCvrCpr.Size = dataGridViewCvrCpr.MaximumSize;
            toolTipEboks.SetToolTip(dataGridViewCvrCpr, "[Esc] - " + GetLocalText("2026"));
        }

        /// <summary>
        /// Unlike the CVR/CPR import, the file content goes into the P-number box unmodified.
        /// Setting the text raises pChanged, so the pattern and modulus checks run when the box is
        /// left.
        /// </summary>
        private void btnImportPnumre_Click(object sender, EventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text Files (.csv)|*.csv|All Files (*.*)|*.*";
            ofd.Title = GetLocalText("2027");
            ofd.FilterIndex = 1;
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == DialogResult.OK) {
                try {
                    using (StreamReader sr = new StreamReader(ofd.FileName, Encoding.UTF8)) {
                        string filevalue = sr.ReadToEnd();
                        if (!filevalue.Contains(";")) {
                            MessageBox.Show(GetLocalText("2028") + Environment.NewLine + GetLocalText("2029") + Environment.NewLine + GetLocalText("2024"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        } else {
                            txtPnummer.Text = filevalue;
                            txtPnummer.Refresh();
                        }
                    }
                } catch (Exception ex) {
                    System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                    Logger.Log(String.Format("btnImportPnumre_Click() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                }
            }
        }

        private void dataGridViewCvrCpr_KeyDown(object sender, KeyEventArgs e) {
            // Esc shrinks the grid back to its minimum size, as leaving it does.
            if (e.KeyCode == Keys.Escape) {
                dataGridViewCvrCpr.Size = dataGridViewCvrCpr.MinimumSize;
            }
        }

        private void txtPnummer_TextChanged(object sender, EventArgs e) {
            pChanged = true;
        }

        private void txtTidsfristDato_TextChanged(object sender, EventArgs e) {
            dateChanged = true;
        }
        #endregion
        #region Local methods
        /// <summary>
        /// Strips leading '0' characters, so "00120" becomes "120". A string of only zeros is
        /// returned unchanged.
        /// </summary>
        private static string removeLeadingZeroes(string systemIdentifikator) {
            // i tracks the index of the last leading '0'. The first other character cuts the
            // string just after i. For "00120", j=0 and j=1 set i=1, j=2 is '1', and Substring(2,
            // 3) gives "120".
            int i = -1;
            systemIdentifikator = systemIdentifikator.Trim();
            for (int j = 0; j < systemIdentifikator.Length; j++) {
                if (systemIdentifikator.Substring(j, 1) == "0") {
                    i = j;
                } else {
                    systemIdentifikator = systemIdentifikator.Substring(i + 1, systemIdentifikator.Length - (i + 1));
                    break;
                }
            }
            return systemIdentifikator;
        }

        /// <summary>
        /// Collapsed sections are 15 px high and expanded ones 115 px. Section 3 is placed directly
        /// under section 2, and the form height is the panels plus 80 px for the buttons. Hidden
        /// fields are removed from the tab order.
        /// </summary>
        private void ExpandSchrinkForm() {
            // The variable holds section 2's top, and section 3 is placed at that top plus section
            // 2's height. Example: top 200 with section 2 collapsed puts section 3 at 215, and the
            // form height is 200+15+115+80 = 410.
            int startSection3 = panelSection2.Top;
            // Any stored value except "false" counts as expanded, so a missing key leaves the
            // section open.
            section2Expanded = (globals.ReadFromRegistry("Section2Expanded").ToLower() == "false" ? false : true);
            section3Expanded = (globals.ReadFromRegistry("Section3Expanded").ToLower() == "false" ? false : true);

            if (!section2Expanded) {
                panelSection2.Height = 15;
                pbSection2.Image = Properties.Resources.arrow_down_16;
                toolTipEboks.SetToolTip(pbSection2, string.Format(GetLocalText("2030"), GetLocalText("2008")));
                cmbAfhentningSystem.TabStop = false;
                cmbSvartype.TabStop = false;
                cmbPostbox.TabStop = false;
                cmbSubject.TabStop = false;
            } else {
                panelSection2.Height = 115;
                pbSection2.Image = Properties.Resources.arrow_up_16;
                toolTipEboks.SetToolTip(pbSection2, string.Format(GetLocalText("2031"), GetLocalText("2008")));
                cmbAfhentningSystem.TabStop = true;
                cmbSvartype.TabStop = true;
                cmbPostbox.TabStop = true;
                cmbSubject.TabStop = true;
            }
            if (!section3Expanded) {
                panelSection3.Height = 15;
                pbSection3.Image = Properties.Resources.arrow_down_16;
                toolTipEboks.SetToolTip(pbSection3, string.Format(GetLocalText("2030"), GetLocalText("2032")));
                txtTidsfristDato.TabStop = false;
                txtTidfristText.TabStop = false;
                txtSagsid.TabStop = false;
                txtBilagsnr.TabStop = false;
            } else {
                panelSection3.Height = 115;
                pbSection3.Image = Properties.Resources.arrow_up_16;
                toolTipEboks.SetToolTip(pbSection3, string.Format(GetLocalText("2031"), GetLocalText("2032")));
                txtTidsfristDato.TabStop = true;
                txtTidfristText.TabStop = true;
                txtSagsid.TabStop = true;
                txtBilagsnr.TabStop = true;
            }

            // Section 3 moves with section 2's height, so collapsing section 2 pulls section 3 up
            // by 100 pixels.
            panelSection3.Top = startSection3 + panelSection2.Height;
            this.Height = startSection3 + panelSection2.Height + panelSection3.Height + 80;
            this.Refresh();
        }

        private void CheckEboksFunktionsPostkasse() {
            string eBoksAfsenderSystem = globals.ReadFromRegistry("AfsenderSystemEBoks");
            string afsenderSystemNavn = globals.ReadFromRegistry("AfsenderSystemNavn");
            // The lookup is skipped only when the stored mailbox matches the current sender name.
            // With one configured mailbox it is taken automatically, and with several the user
            // chooses unless the name matches a key.
            if (eBoksAfsenderSystem == string.Empty || afsenderSystemNavn != eBoksAfsenderSystem) {
                // With several function mailboxes, the stored sender system name is first looked
                // up among the keys. The SelectFpk dialog appears only when that fails, and
                // cancelling it leaves the registry unchanged.
                if (_config.ListValues.Count > 1) {
                    if (!SelectFunktionspostkasseViaSelectedAfsenderSystem(mydkal.AfsenderSystemIdentifikator, _config.ListValues, ref eBoksAfsenderSystem)) {
                        SelectFpk selectFpk = new SelectFpk(Local_Language, _config.ListValues, globals.ReadFromRegistry("AfsenderSystemNavn"));
                        if (selectFpk.ShowDialog() == DialogResult.OK) {
                            eBoksAfsenderSystem = selectFpk.fpkKey;
                            globals.SaveToRegistry("AfsenderSystemEBoks", eBoksAfsenderSystem);
                        }
                    } else {
                        globals.SaveToRegistry("AfsenderSystemEBoks", eBoksAfsenderSystem);
                    }
                } else if (_config.ListValues.Count == 1) {
                    foreach (var fpk in _config.ListValues) {
                        eBoksAfsenderSystem = fpk.Key.ToString();
                        globals.SaveToRegistry("AfsenderSystemEBoks", eBoksAfsenderSystem);
                    }
                } else {
                    eBoksAfsenderSystem = string.Empty;
                }
            }
        }

        private bool SelectFunktionspostkasseViaSelectedAfsenderSystem(string selectedafsendersystemname, Dictionary<string, string> funktionspostkasser, ref string selectedFpkKey) {
            // Uses the AfsenderSystemNavn registry value that btnDanOgAfslut_Click wrote just
            // before. Keys are compared by exact, case-sensitive string equality, and the first
            // equal key wins.
            string selectedafsendersystemfpk = globals.ReadFromRegistry("AfsenderSystemNavn");
            if (selectedafsendersystemfpk == string.Empty) {
                selectedFpkKey = string.Empty;
                return false;
            }

            foreach (var fpk in funktionspostkasser) {
                if (fpk.Key.ToString() == selectedafsendersystemfpk) {
                    selectedFpkKey = fpk.Key.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks each ';'-separated number locally with modulus 11 and then online, and gathers
        /// the failures into one message. It returns false after showing that message. If an
        /// exception is thrown it is logged and the method still returns true.
        /// </summary>
        private bool ValiderCvrCpr(string cvrCprData) {
            // Localized message formats. The first three group per-number failures, and the last
            // two head the access error and the proxy error.
            string s_ERROR167 = GetLocalText("2033");
            string s_ERROR168 = GetLocalText("2034");
            string s_ERROR169 = GetLocalText("2035");
            string s_ERROR170 = GetLocalText("2036");
            string s_ERROR160 = GetLocalText("2037");

            string errorMessage = "";
            string errorMessage1 = "";
            string errorMessage1b = "";
            string errorMessage2 = "";
            string errorMessage2b = "";
            string errorMessage3 = "";

            // errLengthCount counts modulus failures, errOk160Count unenrolled numbers,
            // errOk169Count numbers rejected with an error, errOk170Count access errors and
            // errOk167Count proxy or local errors.
            int errLengthCount = 0;
            int errOk160Count = 0;
            int errOk169Count = 0;
            int errOk170Count = 0;
            int errOk167Count = 0;

            bool modulusOk = true;

            // split string of cvr/cpr up into single cvr/cpr's...
            string[] cvrCprNumbers = cvrCprData.Split(';');

            try {
                foreach (string s in cvrCprNumbers) {
                    string checkNumber = s.Replace("-", "");
                    // The shared error fields are cleared before each number, so each result is
                    // read from that number's own request.
                    xmlErrorText = "";
                    xmlErrorCode = "";
                    xmlErrorIndikator = "";
                    modulusOk = true;

                    // Check if cvr number is valid modulus 11
                    if (cmbModtagerType.Text == "CPR") {
                        if (!Modulus11Check(checkNumber)) {
                            errLengthCount++;
                            if (errorMessage1b != "") {
                                errorMessage1b += "\n";
                            }
                            errorMessage1b += s;
                            modulusOk = false;
                        }
                    } else {
                        if (!Modulus11CvrCheck(checkNumber)) {
                            errLengthCount++;
                            if (errorMessage1b != "") {
                                errorMessage1b += "\n";
                            }
                            errorMessage1b += s;
                            modulusOk = false;
                        }
                    }

                    // Only numbers that pass modulus 11 are sent to the service, which saves a
                    // request for numbers that are already known to be bad.
                    if (modulusOk) {
                        // Check if cvr number is among allowed recipients
                        requestParameters = String.Format(requestAfsenderSystem, afsenderSystemId, cmbMateriale.SelectedValue.ToString(), cmbModtagerType.Text.ToLower(), checkNumber);

                        int eboksResult = CheckCvrCpr(requestUrl, requestParameters);

                        // Order of classification: result 1 means not enrolled. Error text about
                        // missing access or no link is an access error. Result -2 or a negative
                        // code is a proxy error. Anything else is a rejected number. A non-XML
                        // body gets code "-1" and lands in the proxy group, and an HTTP error
                        // without XML gets code 1000 and lands in the rejected group.
                        if (eboksResult != 0) {
                            if (eboksResult == 1) {
                                errOk160Count++;
                                if (errorMessage2b != "") {
                                    errorMessage2b += "\n";
                                }
                                errorMessage2b += s;
                            } else if (xmlErrorText.ToLower().Contains("ingen adgang") || xmlErrorText.ToLower().Contains("ikke tilknyttet")) {
                                errOk170Count++;
                                if (errorMessage2 == "") {
                                    errorMessage2 = GetLocalText("2042") + ": " + xmlErrorCode + " - " + xmlErrorText + Environment.NewLine + xmlErrorIndikator;
                                    Logger.Log("E-boks access error. " + errorMessage2);
                                }
                            } else if (eboksResult == -2 || Convert.ToInt32(xmlErrorCode) < 0) {
                                errOk167Count++;
                                if (errorMessage3 == "") {
                                    errorMessage3 = GetLocalText("2042") + ": " + GetLocalText("2043") + ": " + xmlErrorIndikator + " - " + xmlErrorText;
                                    Logger.Log("Proxyserver access error. " + errorMessage3);
                                }
                            } else {
                                errOk169Count++;
                                if (errorMessage1 != "") {
                                    errorMessage1 += "\n";
                                }
                                // Each rejected number is listed as typed, followed by the service
                                // text when there is one, for example "12345678 - text".
                                errorMessage1 += s + (xmlErrorText != "" ? " - " + xmlErrorText : "");

                                if (_config.ExtraLogging) {
                                    // Only the first 5 digits of a CVR or 6 of a CPR are logged,
                                    // with the rest shown as x's.
                                    Logger.Log("E-boks check. " + (xmlErrorText != "" ? " - " + xmlErrorText : "") + ": " + (s.Length == 8 ? s.ToString().Substring(0, 5) + "xxx" : s.ToString().Substring(0, 6) + "xxxx"));
                                }
                            }
                        }
                    }

                    // An access error or a proxy error stops the loop and clears the other
                    // counters, so later numbers are not checked and only that one error is shown.
                    if (errorMessage2 != "") {
                        errLengthCount = 0;
                        errOk160Count = 0;
                        errOk169Count = 0;
                        errOk167Count = 0;
                        break;
                    } else if (errorMessage3 != "") {
                        errLengthCount = 0;
                        errOk160Count = 0;
                        errOk169Count = 0;
                        errOk170Count = 0;
                        break;
                    }
                }

                // The message lists modulus failures, then unenrolled numbers, then rejected
                // numbers, each group with its header and its numbers, and the groups are
                // separated by a blank line.
                if (errLengthCount > 0) {
                    // The second and third arguments pick singular or plural wording from the
                    // count, so one failure reads differently from several.
                    string _length = string.Format(s_ERROR168, cmbModtagerType.Text.ToLower(), (errLengthCount == 1) ? GetLocalText("2038") : GetLocalText("2039"), (errLengthCount == 1) ? GetLocalText("2040") : GetLocalText("2041"));
                    if (errorMessage != string.Empty) {
                        errorMessage += "\n\n" + _length + "\n" + errorMessage1b;
                    } else {
                        errorMessage += _length + "\n" + errorMessage1b;
                    }
                }

                if (errOk160Count > 0) {
                    string _errOk160 = string.Format(s_ERROR167, cmbModtagerType.Text.ToLower(), (errOk160Count == 1) ? GetLocalText("2038") : GetLocalText("2039"));
                    if (errorMessage != string.Empty) {
                        errorMessage += "\n\n" + _errOk160 + "\n" + errorMessage2b;
                    } else {
                        errorMessage += _errOk160 + "\n" + errorMessage2b;
                    }
                }

                if (errOk169Count > 0) {
                    string _errOk169 = string.Format(s_ERROR169, cmbModtagerType.Text.ToLower(), (errOk169Count == 1) ? GetLocalText("2038") : GetLocalText("2039"));
                    if (errorMessage != string.Empty) {
                        errorMessage += "\n\n" + _errOk169 + "\n" + errorMessage1;
                    } else {
                        errorMessage += _errOk169 + "\n" + errorMessage1;
                    }
                }

                // Per-number failures are shown before the access error, and the access error
                // before the proxy error, so at most one dialog appears.
                if (errLengthCount > 0 || errOk160Count > 0 || errOk169Count > 0) {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(errorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                } else if (errOk170Count > 0) {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(s_ERROR170 + "\n\n" + errorMessage2, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                } else if (errOk167Count > 0) {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(s_ERROR160 + "\n\n" + errorMessage3, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            } catch (Exception ex) {
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("ValiderCvrCpr() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            } finally {
                this.Cursor = Cursors.Default;
                lblTjekker.Visible = false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the recipient is enrolled, 1 when it is not, -1 for a reported error, and
        /// -2 for local failures. On -1 the error details are left in xmlErrorText, xmlErrorCode
        /// and xmlErrorIndikator, and ValiderCvrCpr reads them from there.
        /// </summary>
        private int CheckCvrCpr(string url, string urlparameters) {
            HttpWebResponse response = null;
            XmlDocument xdoc = new XmlDocument();
            XmlTextReader reader = null;

            // With several e-Boks accounts, the first "//" in the proxy URL becomes "//" followed
            // by the selected sender system id and a dash, so that id and a dash come before the
            // host name.
            if (_config.MultipleEboksAccounts) {
                url = url.Replace("//", "//" + cmbAfsenderSystem.SelectedValue.ToString() + "-");
            }

            try {
                // This sets the process-wide default cache policy, so it affects every later
                // request made through HttpWebRequest, not just this one.
                System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.BypassCache);
                if (_config.ExtraLogging) {
                    Logger.Log("e-Boks - CheckCvrCpr() - " + url + urlparameters);
                }
                // The path template begins with '/', so it is joined straight onto the proxy
                // address.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url + urlparameters);
                try {
                    httpWebRequest.Method = "GET";
                    httpWebRequest.ContentType = "application/xml; charset=utf-8";
                    // Ten-second timeout. A timeout surfaces as a WebException and is handled in
                    // the catch below.
                    httpWebRequest.Timeout = 10000;
                    httpWebRequest.ContentLength = 0;
                    httpWebRequest.AllowAutoRedirect = true;
                    httpWebRequest.KeepAlive = false;
                    // this is used for Proxy server validation of requests. (Without the Proxy server cannot be guarantied to handle the responses!)
                    httpWebRequest.Headers[requestHeader] = eboksToken;
                } catch (Exception ex) {
                    System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                    Logger.Log(String.Format("e-Boks - HttpWebRequest - ({0}) :{1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                    return -2;
                }
                if (_config.ExtraLogging) {
                    Logger.Log("e-Boks - RequestHeader - " + requestHeader);
                }

                using (response = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    string s = "";
                    try {
                        using (Stream streamResponse = response.GetResponseStream()) {
                            s = new StreamReader(streamResponse, Encoding.UTF8).ReadToEnd();
                            // Only "\n" is removed before the "<" test and parsing, so any "\r" in
                            // the body stays.
                            s = s.Replace("\n", "");
                            if (_config.ExtraLogging) {
                                Logger.Log("e-Boks - HttpResponse - " + s);
                            }
                        }
                    } catch (Exception ex) {
                        System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                        Logger.Log(String.Format("e-Boks - httpresponse - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                        return -2;
                    }

                    try {
                        // Only bodies that start with "<" are parsed as XML. Any other body is
                        // passed on as the error text with code "-1", which ValiderCvrCpr counts
                        // as a proxy error.
                        if (s.StartsWith("<")) {
                            if (_config.ExtraLogging) {
                                Logger.Log("e-Boks - HttpResponse is an xml string.");
                            }

                            xdoc = new XmlDocument();
                            // LoadXml throws on a body that starts with "<" but is not well-formed
                            // XML. The catch below then returns -2.
                            xdoc.LoadXml(s);

                            // Proxy errors are checked before service error codes.
                            // CheckProxyServerResponse also sets xmlErrorCode to "-1", and that
                            // value sends the result down the proxy-error branch in ValiderCvrCpr.
                            if (CheckProxyServerResponse(xdoc, ref xmlErrorText, ref xmlErrorIndikator)) {
                                return -1;
                            } else if (eboksResponse.CheckHttpResponseFejlKode(xdoc, ref xmlErrorText, ref xmlErrorCode, ref xmlErrorIndikator)) {
                                return -1;
                            } else {
                                return eboksResponse.CheckHttpResponseTilmelding(xdoc) ? 0 : 1;
                            }
                        } else {
                            if (_config.ExtraLogging) {
                                Logger.Log("e-Boks - HttpResponse is NOT an xml string.\n\n" + s);
                            }
                            xmlErrorText = s;
                            xmlErrorCode = "-1";
                            return -1;
                        }
                    } catch (Exception ex) {
                        System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                        Logger.Log(String.Format("e-Boks - XMLDocument - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                        return -2;
                    }
                }
            } catch (WebException ex) {
                try {
                    // Timeouts are detected from the wording of the exception message. They get
                    // code "-1", so they are reported the same way as proxy errors.
                    if (ex.Message.ToLower().Contains("timed out")) {
                        xmlErrorText = ex.Message;
                        xmlErrorCode = "-1";
                        Logger.Log("e-Boks request timed out.");
                        return -1;
                    } else if (ex.Message.StartsWith("<")) {
                        reader = new XmlTextReader(ex.Response.GetResponseStream());
                        xdoc.Load(reader);
                        if (_config.ExtraLogging) {
                            Logger.Log("CheckCvrCpr() - WebException - XMLReader: " + xdoc.InnerXml.ToString());
                        }
                        if (eboksResponse.CheckHttpResponseFejlKode(xdoc, ref xmlErrorText, ref xmlErrorCode, ref xmlErrorIndikator)) {
                            return -1;
                        } else {
                            return eboksResponse.CheckHttpResponseTilmelding(xdoc) ? 0 : 1;
                        }
                    } else {
                        try {
                            // The cast fails when the exception carries no response, and the inner
                            // catch then falls back to the exception message with code "-1".
                            HttpWebResponse webResponse = (HttpWebResponse)ex.Response;
                            xmlErrorText = webResponse.StatusDescription;
                            // An HTTP error status with no XML body is marked with code 1000.
                            // Because that is positive, ValiderCvrCpr lists the number as rejected
                            // rather than as a proxy problem.
                            xmlErrorCode = "1000";
                            return -1;
                        } catch (Exception) {
                            xmlErrorText = ex.Message;
                            xmlErrorCode = "-1";
                            return -1;
                        }
                    }
                } catch (Exception er) {
                    if (_config.ExtraLogging) {
                        System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(er, true);
                        Logger.Log(String.Format("CheckCvrCpr() - WebException error - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), er.ToString()));
                    }
                    return -2;
                } finally {
                    // The error response is closed on every path out of this handler, including
                    // the returns above.
                    ex.Response?.Close();
                }
            } catch (Exception ex) {
                System.Diagnostics.StackTrace oST = new System.Diagnostics.StackTrace(ex, true);
                Logger.Log(String.Format("CheckCvrCpr() - ({0}) : {1}", oST.GetFrame(0).GetFileLineNumber(), ex.ToString()));
                return -2;
            }
        }

        /// <summary>
        /// Returns the recipient name, or "" on any failure. When an error response is received,
        /// the error fields are set and the response is logged.
        /// </summary>
        private string GetSlutbrugerData(string cvrcpr) {
            string modtagernavn = "";
            HttpWebResponse response = null;
            XmlDocument xdoc = new XmlDocument();
            XmlTextReader reader = null;

            try {
                // The recipient text is used exactly as passed, dashes included.
                string urlparameters = String.Format(requestRegister, registerId, cvrcpr);

                // Sets the same process-wide bypass-cache policy as CheckCvrCpr.
                System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.BypassCache);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUrl + urlparameters);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/xml; charset=utf-8";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentLength = 0;
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Headers[requestHeader] = eboksToken;

                using (response = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    //Get Response
                    reader = new XmlTextReader(response.GetResponseStream());
                    xdoc.Load(reader);
                    // The name is read from the XML body only when the request succeeded. Every
                    // failure path leaves it as "".
                    modtagernavn = eboksResponse.HentHttpResponseSlutbrugerNavn(xdoc);
                }
            } catch (WebException ex) when (ex.Response != null) {
                // A timeout or a failed connection has no response and is logged below.
                reader = new XmlTextReader(ex.Response.GetResponseStream());
                xdoc.Load(reader);
                if (eboksResponse.CheckHttpResponseFejlKode(xdoc, ref xmlErrorText, ref xmlErrorCode, ref xmlErrorIndikator)) {
                    Logger.Log("GetSlutbrugerData() - Response Error code:\n" + xdoc.InnerXml.ToString());
                }
                // Closed only after a successful parse. If Load throws here, the exception leaves
                // this method without passing the general catch below.
                ex.Response.Close();
            } catch (Exception ex) {
                Logger.LogException("GetSlutbrugerData()", ex);
            }

            return modtagernavn;
        }

        private bool ValidateDato(string dato) {
            try {
                System.Globalization.CultureInfo dkk = new System.Globalization.CultureInfo("da-DK");
                // This parses the textbox, not the parameter, using Danish culture. So
                // "31-12-2025" and "2025-12-31" are both accepted.
                DateTime.Parse(txtTidsfristDato.Text, dkk);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns character repeated stringlength times. For example ("-", 3) gives "---", and
        /// zero or a negative length gives "".
        /// </summary>
        private string Replicate(string character, int stringlength) {
            string returnstr = string.Empty;
            for (int i = 0; i < stringlength; i++) {
                returnstr += character;
            }
            return returnstr;
        }

        /// <summary>
        /// Checks run in this order: sender system, material, pickup system, recipient type, number
        /// present, number format and online check, reply mailbox and subject, and finally the
        /// deadline. The first failure shows one message, focuses that control and returns false.
        /// </summary>
        private bool IsRequiredDataEntered() {
            if (cmbAfsenderSystem.SelectedValue == null || cmbAfsenderSystem.SelectedValue.ToString() == string.Empty) {
                // Label texts end in ':', which is cut off before " " and the required-field
                // suffix are added.
                MessageBox.Show(GetLocalText("2004").Substring(0, GetLocalText("2004").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbAfsenderSystem.Focus();
                return false;
            }

            if (cmbMateriale.SelectedValue == null || cmbMateriale.SelectedValue.ToString() == string.Empty) {
                MessageBox.Show(GetLocalText("2005").Substring(0, GetLocalText("2005").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbMateriale.Focus();
                return false;
            }

            if (cmbAfhentningSystem.SelectedValue == null || cmbAfhentningSystem.SelectedValue.ToString() == string.Empty) {
                MessageBox.Show(GetLocalText("2008").Substring(0, GetLocalText("2008").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbAfhentningSystem.Focus();
                return false;
            }

            if (cmbModtagerType.Text == null || cmbModtagerType.Text == string.Empty) {
                MessageBox.Show(GetLocalText("2006").Substring(0, GetLocalText("2006").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbModtagerType.Focus();
                return false;
            }

            // Trim never returns null, so only the empty test decides here.
            if (txtCvrCpr.Text.Trim() == null || txtCvrCpr.Text.Trim() == string.Empty) {
                MessageBox.Show(cmbModtagerType.Text + " " + GetLocalText("2045"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtCvrCpr.Focus();
                return false;
            }

            // SelectedValue is the bound "modtager" column, so it matches the Text checks used
            // elsewhere.
            string regex = cmbModtagerType.SelectedValue.ToString() == @"CVR" ? @"^(([0-9]{8});)*([0-9]{8})$" : @"^(([0-9]{10});)*([0-9]{10})$";
            if (!Regex.Match(txtCvrCpr.Text.Trim().Replace("-", ""), regex).Success) {
                // A format failure marks the number as changed, so leaving the box after the
                // message runs the check again.
                cvrcprChanged = true;
                MessageBox.Show(string.Format(GetLocalText("2016"), cmbModtagerType.Text, (cmbModtagerType.Text == "CVR" ? "8" : "10")), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtCvrCpr.Focus();
                return false;
            } else {
                lblTjekker.Visible = true;
                // ValiderCvrCpr gets the untrimmed box text and removes dashes number by number.
                // This check runs on every confirm, even when the number was already checked on
                // Leave.
                if (!ValiderCvrCpr(txtCvrCpr.Text)) {
                    lblTjekker.Visible = false;
                    txtCvrCpr.Focus();
                    return false;
                }
                lblTjekker.Visible = false;
            }

            // A mailbox and subject are required only for "angivet". The "0" value is the blank
            // placeholder row added when loading.
            if (cmbSvartype.SelectedValue?.ToString() == "angivet") {
                if (cmbPostbox.SelectedValue == null || cmbPostbox.SelectedValue.ToString() == "0") {
                    MessageBox.Show(GetLocalText("2010").Substring(0, GetLocalText("2010").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmbPostbox.Focus();
                    return false;
                }

                if (cmbSubject.SelectedValue == null || cmbSubject.SelectedValue.ToString() == "0") {
                    MessageBox.Show(GetLocalText("2011").Substring(0, GetLocalText("2011").Length - 1) + " " + GetLocalText("2044"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmbSubject.Focus();
                    return false;
                }
            }

            // The deadline is checked last. An empty deadline passes and clears the deadline text.
            return ValidateTidsFristDato();
        }

        private bool Modulus11Check(string checkNummer) {
            // Any length other than 10 fails before any digit is converted.
            if (checkNummer.Length != 10) {
                return false;
            } else {
                // CPR check: digits are weighted 4,3,2,7,6,5,4,3,2,1 and the sum must be divisible
                // by 11. For 1234567890 that gives 4+6+6+28+30+30+28+24+18+0 = 174, and 174 % 11 =
                // 9, so the check fails. Non-digits throw in Convert.ToInt16, so callers match the
                // digit regex first.
                if (((Convert.ToInt16(checkNummer.Substring(0, 1)) * 4
                    + Convert.ToInt16(checkNummer.Substring(1, 1)) * 3
                    + Convert.ToInt16(checkNummer.Substring(2, 1)) * 2
                    + Convert.ToInt16(checkNummer.Substring(3, 1)) * 7
                    + Convert.ToInt16(checkNummer.Substring(4, 1)) * 6
                    + Convert.ToInt16(checkNummer.Substring(5, 1)) * 5
                    + Convert.ToInt16(checkNummer.Substring(6, 1)) * 4
                    + Convert.ToInt16(checkNummer.Substring(7, 1)) * 3
                    + Convert.ToInt16(checkNummer.Substring(8, 1)) * 2
                    + Convert.ToInt16(checkNummer.Substring(9, 1))) % 11) != 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 1000000000 is at or below the limit and uses the first weight set: 1×1 = 1, not
        /// divisible by 11, so it fails. 2000000000 is above the limit and uses the second set: 2×4
        /// = 8, which also fails.
        /// </summary>
        private bool Modulus11PCheck(string checkNummer) {
            if (checkNummer.Length != 10) {
                return false;
            } else {
                int sum = -1;
                // The P-number check uses one weight set up to and including 1006959421 and
                // another above it. Both branches require the weighted sum to be divisible by 11,
                // and any length other than 10 fails before Convert.ToInt64 runs.
                if (Convert.ToInt64(checkNummer) <= 1006959421) {
                    sum = Convert.ToInt16(checkNummer.Substring(0, 1))
                        + Convert.ToInt16(checkNummer.Substring(1, 1)) * 5
                        + Convert.ToInt16(checkNummer.Substring(2, 1)) * 6
                        + Convert.ToInt16(checkNummer.Substring(3, 1)) * 7
                        + Convert.ToInt16(checkNummer.Substring(4, 1)) * 3
                        + Convert.ToInt16(checkNummer.Substring(5, 1)) * 6
                        + Convert.ToInt16(checkNummer.Substring(6, 1)) * 4
                        + Convert.ToInt16(checkNummer.Substring(7, 1)) * 8
                        + Convert.ToInt16(checkNummer.Substring(8, 1)) * 9
                        + Convert.ToInt16(checkNummer.Substring(9, 1));
                } else {
                    sum = Convert.ToInt16(checkNummer.Substring(0, 1)) * 4
                        + Convert.ToInt16(checkNummer.Substring(1, 1)) * 3
                        + Convert.ToInt16(checkNummer.Substring(2, 1)) * 2
                        + Convert.ToInt16(checkNummer.Substring(3, 1)) * 7
                        + Convert.ToInt16(checkNummer.Substring(4, 1)) * 6
                        + Convert.ToInt16(checkNummer.Substring(5, 1)) * 5
                        + Convert.ToInt16(checkNummer.Substring(6, 1)) * 4
                        + Convert.ToInt16(checkNummer.Substring(7, 1)) * 3
                        + Convert.ToInt16(checkNummer.Substring(8, 1)) * 2
                        + Convert.ToInt16(checkNummer.Substring(9, 1));
                }
                if ((sum % 11) != 0) {
                    return false;
                }
            }
            return true;
        }

        private bool Modulus11CvrCheck(string checkNummer) {
            // Any length other than 8 fails before any digit is converted. Callers pass the number
            // with dashes removed.
            if (checkNummer.Length != 8) {
                return false;
            } else {
                // CVR check: digits are weighted 2,7,6,5,4,3,2,1 and the sum must be divisible by
                // 11. For 12345678 that gives 2+14+18+20+20+18+14+8 = 114, and 114 % 11 = 4, so
                // the check fails.
                if (((Convert.ToInt16(checkNummer.Substring(0, 1)) * 2
                    + Convert.ToInt16(checkNummer.Substring(1, 1)) * 7
                    + Convert.ToInt16(checkNummer.Substring(2, 1)) * 6
                    + Convert.ToInt16(checkNummer.Substring(3, 1)) * 5
                    + Convert.ToInt16(checkNummer.Substring(4, 1)) * 4
                    + Convert.ToInt16(checkNummer.Substring(5, 1)) * 3
                    + Convert.ToInt16(checkNummer.Substring(6, 1)) * 2
                    + Convert.ToInt16(checkNummer.Substring(7, 1))) % 11) != 0) {
                    return false;
                }
            }
            return true;
        }

        private bool ValidateTidsFristDato() {
            bool isValid = true;
            // An empty date is valid, and it also clears and locks the deadline text box.
            if (txtTidsfristDato.Text != null && txtTidsfristDato.Text != string.Empty) {
                if (!ValidateDato(txtTidsfristDato.Text)) {
                    MessageBox.Show(GetLocalText("2046"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    isValid = false;
                } else {
                    // A valid date unlocks the deadline text box and moves focus there, so the
                    // text can be entered next.
                    txtTidfristText.Enabled = true;
                    txtTidfristText.Focus();
                }
            } else {
                txtTidfristText.Text = "";
                txtTidfristText.Enabled = false;
            }
            return isValid;
        }

        /// <summary>
        /// The combo is widened to fit its longest entry plus the scrollbar width, up to maxwidth.
        /// An empty table leaves the width unchanged.
        /// </summary>
        private void ResizeCombobox(ComboBox myCombobox, DataTable myDatatable, int useColumn, int maxwidth) {
            // If the scrollbar is 17 pixels wide, the padding is 22. A longest entry measuring 180
            // pixels gives 202, which is under 302, so the combo becomes 202 wide.
            int maxwidth2 = 0;
            int tmpwidth = 0;
            Graphics g = myCombobox.CreateGraphics();
            Font font = myCombobox.Font;
            int vertScrollBarWidth = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth + 5;

            foreach (DataRow dr in myDatatable.Rows) {
                //find largest string
                tmpwidth = (int)g.MeasureString(dr[useColumn].ToString(), font).Width + vertScrollBarWidth;
                if (maxwidth2 < tmpwidth) {
                    maxwidth2 = tmpwidth;
                }
            }
            g.Dispose();

            // The width changes only if some entry measured wider than zero, so a table of empty
            // strings also leaves the width as it was.
            if (maxwidth2 > vertScrollBarWidth) {
                if (maxwidth2 > maxwidth) {
                    myCombobox.Width = maxwidth;
                } else {
                    myCombobox.Width = maxwidth2;
                }
            }
        }

        /// <summary>
        /// Counts single-character positions equal to checkchar. A checkchar longer than one
        /// character never matches and gives 0.
        /// </summary>
        private int Occurs(string checkstring, string checkchar) {
            int checknumber = 0;
            for (int i = 0; i < checkstring.Length; i++) {
                if (checkstring.Substring(i, 1) == checkchar) {
                    checknumber++;
                }
            }
            return checknumber;
        }

        /// <summary>
        /// Returns 32 uppercase hex digits, two per hash byte. The callers lowercase the result.
        /// Input is read as ASCII, so any character outside ASCII becomes '?' before hashing.
        /// </summary>
        private string GenerateMD5Hash(string input) {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) {
                // Each byte becomes two uppercase hex digits through "X2", so 0x0A becomes "0A"
                // and 255 becomes "FF".
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Recognises a root &lt;ProxyError&gt; element carrying &lt;Server&gt; and
        /// &lt;Message&gt;. It also sets the class field xmlErrorCode to "-1", which the parameters
        /// do not return.
        /// </summary>
        private bool CheckProxyServerResponse(XmlDocument xmldoc, ref string xmlErrorText, ref string xmlErrorIndikator) {
            bool hasError = false;
            try {
                if (xmldoc["ProxyError"] != null) {
                    // If ProxyError has no Server or Message child, Item(0) is null and the access
                    // throws. The catch logs this and the method returns false, so the caller goes
                    // on to check service error codes.
                    xmlErrorIndikator = xmldoc["ProxyError"].GetElementsByTagName("Server").Item(0).InnerText;
                    xmlErrorText = xmldoc["ProxyError"].GetElementsByTagName("Message").Item(0).InnerText;
                    xmlErrorCode = "-1";

                    if (_config.ExtraLogging) {
                        Logger.Log("e-Boks - CheckProxyServerResponse() - ErrorCode: " + xmlErrorCode + "\n" + xmlErrorIndikator + "\n" + xmlErrorText);
                    }
                    hasError = true;
                }
            } catch (Exception ex) {
                Logger.LogException("CheckProxyServerResponse()", ex);
            }

            return hasError;
        }
        #endregion

        #region Language functions
        private void LocalizeText() {
            try {
                // Text 2000 is a format string that receives text 1000. An exception here stops
                // the remaining labels from being set.
                this.Text = string.Format(GetLocalText("2000"), GetLocalText("1000"));
                btnDanOgAfslut.Text = GetLocalText("2001");
                btnFortryd.Text = GetLocalText("2002");
                lblTjekker.Text = GetLocalText("1052");
                lblTidsfristEks.Text = GetLocalText("2003");
                lblAfsender.Text = GetLocalText("2004");
                lblMateriale.Text = GetLocalText("2005");
                lblModtager.Text = GetLocalText("2006");
                lblPnummer.Text = GetLocalText("2007");
                lblAfhentning.Text = GetLocalText("2008");
                lblSvartype.Text = GetLocalText("2009");
                lblPostkasse.Text = GetLocalText("2010");
                lblSubject.Text = GetLocalText("2011");
                lblTidsfristDato.Text = GetLocalText("2012");
                lblTidsfristTekst.Text = GetLocalText("2013");
                lblSagsid.Text = GetLocalText("2014");
                lblBilag.Text = GetLocalText("2015");
            } catch (Exception ex) {
                Logger.LogException("LocalizeText()", ex);
            }
        }

        /// <summary>
        /// A missing key gives the number plus " - n/a", so untranslated texts still show
        /// something. If Local_Language is null the error is logged and "" is returned.
        /// </summary>
        public string GetLocalText(string text_Number) {
            string value = "";
            try {
                // A null table throws on ContainsKey, and the catch logs it and returns "".
                if (Local_Language.ContainsKey(text_Number)) {
                    value = Local_Language[text_Number];
                } else {
                    value = text_Number + " - n/a";
                }
            } catch (Exception ex) {
                Logger.LogException("GetLocalText()", ex);
            }
            return value;
        }
        #endregion
    }
}
