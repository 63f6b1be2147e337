namespace SikkerMail {
    partial class Eboks {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Eboks));
            this.lblModtager = new System.Windows.Forms.Label();
            this.cmbModtagerType = new System.Windows.Forms.ComboBox();
            this.txtCvrCpr = new System.Windows.Forms.TextBox();
            this.lblTjekker = new System.Windows.Forms.Label();
            this.lblSubject = new System.Windows.Forms.Label();
            this.lblSvartype = new System.Windows.Forms.Label();
            this.lblPostkasse = new System.Windows.Forms.Label();
            this.cmbSvartype = new System.Windows.Forms.ComboBox();
            this.cmbPostbox = new System.Windows.Forms.ComboBox();
            this.cmbSubject = new System.Windows.Forms.ComboBox();
            this.lblMateriale = new System.Windows.Forms.Label();
            this.cmbMateriale = new System.Windows.Forms.ComboBox();
            this.lblBilag = new System.Windows.Forms.Label();
            this.lblTidsfristDato = new System.Windows.Forms.Label();
            this.lblTidsfristTekst = new System.Windows.Forms.Label();
            this.txtTidfristText = new System.Windows.Forms.TextBox();
            this.lblSagsid = new System.Windows.Forms.Label();
            this.txtSagsid = new System.Windows.Forms.TextBox();
            this.txtBilagsnr = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnFortryd = new System.Windows.Forms.Button();
            this.btnDanOgAfslut = new System.Windows.Forms.Button();
            this.lblAfsender = new System.Windows.Forms.Label();
            this.cmbAfsenderSystem = new System.Windows.Forms.ComboBox();
            this.txtPnummer = new System.Windows.Forms.TextBox();
            this.lblPnummer = new System.Windows.Forms.Label();
            this.txtTidsfristDato = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.toolTipEboks = new System.Windows.Forms.ToolTip(this.components);
            this.btnImportPnumre = new System.Windows.Forms.Button();
            this.btnImportCvrCpr = new System.Windows.Forms.Button();
            this.lblAfhentning = new System.Windows.Forms.Label();
            this.cmbAfhentningSystem = new System.Windows.Forms.ComboBox();
            this.lblTidsfristEks = new System.Windows.Forms.Label();
            this.dataGridViewCvrCpr = new System.Windows.Forms.DataGridView();
            this.btnResizeCvrcprNavn = new System.Windows.Forms.Button();
            this.pbSection2 = new System.Windows.Forms.PictureBox();
            this.pbFenriria = new System.Windows.Forms.PictureBox();
            this.panelSection2 = new System.Windows.Forms.Panel();
            this.panelSection3 = new System.Windows.Forms.Panel();
            this.pbSection3 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewCvrCpr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSection2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFenriria)).BeginInit();
            this.panelSection2.SuspendLayout();
            this.panelSection3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbSection3)).BeginInit();
            this.SuspendLayout();
            // 
            // lblModtager
            // 
            this.lblModtager.AutoSize = true;
            this.lblModtager.Location = new System.Drawing.Point(10, 63);
            this.lblModtager.Name = "lblModtager";
            this.lblModtager.Size = new System.Drawing.Size(71, 13);
            this.lblModtager.TabIndex = 0;
            this.lblModtager.Text = "Modtager(e):";
            // 
            // cmbModtagerType
            // 
            this.cmbModtagerType.DisplayMember = "0";
            this.cmbModtagerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbModtagerType.FormattingEnabled = true;
            this.cmbModtagerType.Location = new System.Drawing.Point(85, 60);
            this.cmbModtagerType.Name = "cmbModtagerType";
            this.cmbModtagerType.Size = new System.Drawing.Size(50, 21);
            this.cmbModtagerType.TabIndex = 2;
            this.cmbModtagerType.ValueMember = "0";
            this.cmbModtagerType.SelectedValueChanged += new System.EventHandler(this.cmbModtagerType_SelectedValueChanged);
            // 
            // txtCvrCpr
            // 
            this.txtCvrCpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCvrCpr.Location = new System.Drawing.Point(142, 60);
            this.txtCvrCpr.Name = "txtCvrCpr";
            this.txtCvrCpr.Size = new System.Drawing.Size(235, 21);
            this.txtCvrCpr.TabIndex = 3;
            this.txtCvrCpr.TextChanged += new System.EventHandler(this.txtCvrCpr_TextChanged);
            this.txtCvrCpr.Leave += new System.EventHandler(this.txtCvrCpr_Leave);
            // 
            // lblTjekker
            // 
            this.lblTjekker.AutoSize = true;
            this.lblTjekker.Location = new System.Drawing.Point(339, 40);
            this.lblTjekker.Name = "lblTjekker";
            this.lblTjekker.Size = new System.Drawing.Size(62, 13);
            this.lblTjekker.TabIndex = 3;
            this.lblTjekker.Text = "Checking...";
            this.lblTjekker.Visible = false;
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(10, 93);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(37, 13);
            this.lblSubject.TabIndex = 5;
            this.lblSubject.Text = "Emne:";
            // 
            // lblSvartype
            // 
            this.lblSvartype.AutoSize = true;
            this.lblSvartype.Location = new System.Drawing.Point(10, 43);
            this.lblSvartype.Name = "lblSvartype";
            this.lblSvartype.Size = new System.Drawing.Size(55, 13);
            this.lblSvartype.TabIndex = 6;
            this.lblSvartype.Text = "Svartype:";
            // 
            // lblPostkasse
            // 
            this.lblPostkasse.AutoSize = true;
            this.lblPostkasse.Location = new System.Drawing.Point(10, 68);
            this.lblPostkasse.Name = "lblPostkasse";
            this.lblPostkasse.Size = new System.Drawing.Size(59, 13);
            this.lblPostkasse.TabIndex = 7;
            this.lblPostkasse.Text = "Postkasse:";
            // 
            // cmbSvartype
            // 
            this.cmbSvartype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSvartype.FormattingEnabled = true;
            this.cmbSvartype.Location = new System.Drawing.Point(85, 40);
            this.cmbSvartype.Name = "cmbSvartype";
            this.cmbSvartype.Size = new System.Drawing.Size(72, 21);
            this.cmbSvartype.TabIndex = 1;
            this.cmbSvartype.SelectedValueChanged += new System.EventHandler(this.cmdSvartype_SelectedValueChanged);
            // 
            // cmbPostbox
            // 
            this.cmbPostbox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPostbox.Enabled = false;
            this.cmbPostbox.FormattingEnabled = true;
            this.cmbPostbox.IntegralHeight = false;
            this.cmbPostbox.Location = new System.Drawing.Point(85, 65);
            this.cmbPostbox.Name = "cmbPostbox";
            this.cmbPostbox.Size = new System.Drawing.Size(150, 21);
            this.cmbPostbox.TabIndex = 2;
            this.cmbPostbox.SelectedValueChanged += new System.EventHandler(this.cmbPostbox_SelectedValueChanged);
            // 
            // cmbSubject
            // 
            this.cmbSubject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSubject.Enabled = false;
            this.cmbSubject.FormattingEnabled = true;
            this.cmbSubject.Location = new System.Drawing.Point(85, 90);
            this.cmbSubject.Name = "cmbSubject";
            this.cmbSubject.Size = new System.Drawing.Size(150, 21);
            this.cmbSubject.TabIndex = 3;
            // 
            // lblMateriale
            // 
            this.lblMateriale.AutoSize = true;
            this.lblMateriale.Location = new System.Drawing.Point(10, 38);
            this.lblMateriale.Name = "lblMateriale";
            this.lblMateriale.Size = new System.Drawing.Size(55, 13);
            this.lblMateriale.TabIndex = 11;
            this.lblMateriale.Text = "Materiale:";
            // 
            // cmbMateriale
            // 
            this.cmbMateriale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMateriale.FormattingEnabled = true;
            this.cmbMateriale.Location = new System.Drawing.Point(85, 35);
            this.cmbMateriale.Name = "cmbMateriale";
            this.cmbMateriale.Size = new System.Drawing.Size(77, 21);
            this.cmbMateriale.TabIndex = 1;
            this.cmbMateriale.SelectedIndexChanged += new System.EventHandler(this.cmbMateriale_SelectedIndexChanged);
            // 
            // lblBilag
            // 
            this.lblBilag.AutoSize = true;
            this.lblBilag.Location = new System.Drawing.Point(10, 93);
            this.lblBilag.Name = "lblBilag";
            this.lblBilag.Size = new System.Drawing.Size(50, 13);
            this.lblBilag.TabIndex = 13;
            this.lblBilag.Text = "Bilag nr.:";
            // 
            // lblTidsfristDato
            // 
            this.lblTidsfristDato.AutoSize = true;
            this.lblTidsfristDato.Location = new System.Drawing.Point(10, 18);
            this.lblTidsfristDato.Name = "lblTidsfristDato";
            this.lblTidsfristDato.Size = new System.Drawing.Size(74, 13);
            this.lblTidsfristDato.TabIndex = 15;
            this.lblTidsfristDato.Text = "Tidsfrist dato:";
            // 
            // lblTidsfristTekst
            // 
            this.lblTidsfristTekst.AutoSize = true;
            this.lblTidsfristTekst.Location = new System.Drawing.Point(10, 43);
            this.lblTidsfristTekst.Name = "lblTidsfristTekst";
            this.lblTidsfristTekst.Size = new System.Drawing.Size(76, 13);
            this.lblTidsfristTekst.TabIndex = 16;
            this.lblTidsfristTekst.Text = "Tidsfrist tekst:";
            // 
            // txtTidfristText
            // 
            this.txtTidfristText.Location = new System.Drawing.Point(85, 40);
            this.txtTidfristText.Name = "txtTidfristText";
            this.txtTidfristText.Size = new System.Drawing.Size(292, 21);
            this.txtTidfristText.TabIndex = 1;
            // 
            // lblSagsid
            // 
            this.lblSagsid.AutoSize = true;
            this.lblSagsid.Location = new System.Drawing.Point(10, 68);
            this.lblSagsid.Name = "lblSagsid";
            this.lblSagsid.Size = new System.Drawing.Size(45, 13);
            this.lblSagsid.TabIndex = 21;
            this.lblSagsid.Text = "Sags id:";
            // 
            // txtSagsid
            // 
            this.txtSagsid.Location = new System.Drawing.Point(85, 65);
            this.txtSagsid.Name = "txtSagsid";
            this.txtSagsid.Size = new System.Drawing.Size(292, 21);
            this.txtSagsid.TabIndex = 2;
            // 
            // txtBilagsnr
            // 
            this.txtBilagsnr.Location = new System.Drawing.Point(85, 90);
            this.txtBilagsnr.Name = "txtBilagsnr";
            this.txtBilagsnr.Size = new System.Drawing.Size(292, 21);
            this.txtBilagsnr.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(10, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(375, 1);
            this.panel1.TabIndex = 25;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Location = new System.Drawing.Point(10, 349);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(390, 1);
            this.panel2.TabIndex = 26;
            // 
            // btnFortryd
            // 
            this.btnFortryd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFortryd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnFortryd.Location = new System.Drawing.Point(330, 360);
            this.btnFortryd.Name = "btnFortryd";
            this.btnFortryd.Size = new System.Drawing.Size(70, 23);
            this.btnFortryd.TabIndex = 10;
            this.btnFortryd.Text = "&Fortryd";
            this.toolTipEboks.SetToolTip(this.btnFortryd, "Fortryd brugen af e-Boks data");
            this.btnFortryd.UseVisualStyleBackColor = true;
            this.btnFortryd.Click += new System.EventHandler(this.btnFortryd_Click);
            // 
            // btnDanOgAfslut
            // 
            this.btnDanOgAfslut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDanOgAfslut.Enabled = false;
            this.btnDanOgAfslut.Location = new System.Drawing.Point(255, 360);
            this.btnDanOgAfslut.Name = "btnDanOgAfslut";
            this.btnDanOgAfslut.Size = new System.Drawing.Size(70, 23);
            this.btnDanOgAfslut.TabIndex = 9;
            this.btnDanOgAfslut.Text = "&Gem";
            this.toolTipEboks.SetToolTip(this.btnDanOgAfslut, "Gem e-Boks data");
            this.btnDanOgAfslut.UseVisualStyleBackColor = true;
            this.btnDanOgAfslut.Click += new System.EventHandler(this.btnDanOgAfslut_Click);
            // 
            // lblAfsender
            // 
            this.lblAfsender.AutoSize = true;
            this.lblAfsender.Location = new System.Drawing.Point(10, 13);
            this.lblAfsender.Name = "lblAfsender";
            this.lblAfsender.Size = new System.Drawing.Size(68, 13);
            this.lblAfsender.TabIndex = 28;
            this.lblAfsender.Text = "Afs. system:";
            // 
            // cmbAfsenderSystem
            // 
            this.cmbAfsenderSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAfsenderSystem.FormattingEnabled = true;
            this.cmbAfsenderSystem.Location = new System.Drawing.Point(85, 10);
            this.cmbAfsenderSystem.Name = "cmbAfsenderSystem";
            this.cmbAfsenderSystem.Size = new System.Drawing.Size(110, 21);
            this.cmbAfsenderSystem.TabIndex = 0;
            this.cmbAfsenderSystem.SelectedValueChanged += new System.EventHandler(this.cmbAfsenderSystem_SelectedValueChanged);
            // 
            // txtPnummer
            // 
            this.txtPnummer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPnummer.Enabled = false;
            this.txtPnummer.Location = new System.Drawing.Point(85, 85);
            this.txtPnummer.Name = "txtPnummer";
            this.txtPnummer.Size = new System.Drawing.Size(290, 21);
            this.txtPnummer.TabIndex = 5;
            this.txtPnummer.TextChanged += new System.EventHandler(this.txtPnummer_TextChanged);
            this.txtPnummer.Leave += new System.EventHandler(this.txtPnummer_Leave);
            // 
            // lblPnummer
            // 
            this.lblPnummer.AutoSize = true;
            this.lblPnummer.Location = new System.Drawing.Point(10, 88);
            this.lblPnummer.Name = "lblPnummer";
            this.lblPnummer.Size = new System.Drawing.Size(60, 13);
            this.lblPnummer.TabIndex = 32;
            this.lblPnummer.Text = "P-Nummer:";
            // 
            // txtTidsfristDato
            // 
            this.txtTidsfristDato.Location = new System.Drawing.Point(85, 15);
            this.txtTidsfristDato.Name = "txtTidsfristDato";
            this.txtTidsfristDato.Size = new System.Drawing.Size(66, 21);
            this.txtTidsfristDato.TabIndex = 0;
            this.txtTidsfristDato.TextChanged += new System.EventHandler(this.txtTidsfristDato_TextChanged);
            this.txtTidsfristDato.Leave += new System.EventHandler(this.txtTidsfristDato_Leave);
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(10, 8);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(375, 1);
            this.panel3.TabIndex = 26;
            // 
            // btnImportPnumre
            // 
            this.btnImportPnumre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportPnumre.Enabled = false;
            this.btnImportPnumre.Image = global::SikkerMail.Properties.Resources.home;
            this.btnImportPnumre.Location = new System.Drawing.Point(380, 84);
            this.btnImportPnumre.Name = "btnImportPnumre";
            this.btnImportPnumre.Size = new System.Drawing.Size(24, 23);
            this.btnImportPnumre.TabIndex = 6;
            this.btnImportPnumre.TabStop = false;
            this.toolTipEboks.SetToolTip(this.btnImportPnumre, "Importer fil med flere P-numre.");
            this.btnImportPnumre.UseVisualStyleBackColor = true;
            this.btnImportPnumre.Visible = false;
            this.btnImportPnumre.Click += new System.EventHandler(this.btnImportPnumre_Click);
            // 
            // btnImportCvrCpr
            // 
            this.btnImportCvrCpr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportCvrCpr.Image = global::SikkerMail.Properties.Resources.factory;
            this.btnImportCvrCpr.Location = new System.Drawing.Point(380, 59);
            this.btnImportCvrCpr.Name = "btnImportCvrCpr";
            this.btnImportCvrCpr.Size = new System.Drawing.Size(24, 23);
            this.btnImportCvrCpr.TabIndex = 4;
            this.btnImportCvrCpr.TabStop = false;
            this.toolTipEboks.SetToolTip(this.btnImportCvrCpr, "Importer fil med flere {0} numre.");
            this.btnImportCvrCpr.UseVisualStyleBackColor = true;
            this.btnImportCvrCpr.Click += new System.EventHandler(this.btnImportCvrCpr_Click);
            // 
            // lblAfhentning
            // 
            this.lblAfhentning.AutoSize = true;
            this.lblAfhentning.Location = new System.Drawing.Point(10, 18);
            this.lblAfhentning.Name = "lblAfhentning";
            this.lblAfhentning.Size = new System.Drawing.Size(69, 13);
            this.lblAfhentning.TabIndex = 33;
            this.lblAfhentning.Text = "Afh. system:";
            // 
            // cmbAfhentningSystem
            // 
            this.cmbAfhentningSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAfhentningSystem.FormattingEnabled = true;
            this.cmbAfhentningSystem.Location = new System.Drawing.Point(85, 15);
            this.cmbAfhentningSystem.Name = "cmbAfhentningSystem";
            this.cmbAfhentningSystem.Size = new System.Drawing.Size(110, 21);
            this.cmbAfhentningSystem.TabIndex = 0;
            this.cmbAfhentningSystem.SelectedIndexChanged += new System.EventHandler(this.cmbAfhentningsSystem_SelectedValueChanged);
            // 
            // lblTidsfristEks
            // 
            this.lblTidsfristEks.AutoSize = true;
            this.lblTidsfristEks.Location = new System.Drawing.Point(157, 18);
            this.lblTidsfristEks.Name = "lblTidsfristEks";
            this.lblTidsfristEks.Size = new System.Drawing.Size(27, 13);
            this.lblTidsfristEks.TabIndex = 35;
            this.lblTidsfristEks.Text = "Eks.";
            // 
            // dataGridViewCvrCpr
            // 
            this.dataGridViewCvrCpr.AllowUserToAddRows = false;
            this.dataGridViewCvrCpr.AllowUserToDeleteRows = false;
            this.dataGridViewCvrCpr.AllowUserToOrderColumns = true;
            this.dataGridViewCvrCpr.AllowUserToResizeColumns = false;
            this.dataGridViewCvrCpr.AllowUserToResizeRows = false;
            this.dataGridViewCvrCpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewCvrCpr.BackgroundColor = System.Drawing.Color.White;
            this.dataGridViewCvrCpr.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewCvrCpr.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewCvrCpr.Location = new System.Drawing.Point(85, 85);
            this.dataGridViewCvrCpr.MaximumSize = new System.Drawing.Size(290, 193);
            this.dataGridViewCvrCpr.MinimumSize = new System.Drawing.Size(290, 45);
            this.dataGridViewCvrCpr.MultiSelect = false;
            this.dataGridViewCvrCpr.Name = "dataGridViewCvrCpr";
            this.dataGridViewCvrCpr.ReadOnly = true;
            this.dataGridViewCvrCpr.RowHeadersVisible = false;
            this.dataGridViewCvrCpr.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridViewCvrCpr.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewCvrCpr.Size = new System.Drawing.Size(290, 45);
            this.dataGridViewCvrCpr.TabIndex = 5;
            this.dataGridViewCvrCpr.Visible = false;
            this.dataGridViewCvrCpr.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridViewCvrCpr_KeyDown);
            this.dataGridViewCvrCpr.Leave += new System.EventHandler(this.dataGridViewCvrCpr_Leave);
            // 
            // btnResizeCvrcprNavn
            // 
            this.btnResizeCvrcprNavn.Location = new System.Drawing.Point(380, 85);
            this.btnResizeCvrcprNavn.Name = "btnResizeCvrcprNavn";
            this.btnResizeCvrcprNavn.Size = new System.Drawing.Size(24, 46);
            this.btnResizeCvrcprNavn.TabIndex = 6;
            this.btnResizeCvrcprNavn.UseVisualStyleBackColor = true;
            this.btnResizeCvrcprNavn.Visible = false;
            this.btnResizeCvrcprNavn.Click += new System.EventHandler(this.btnResizeCvrCprNavn_Click);
            // 
            // pbSection2
            // 
            this.pbSection2.Image = global::SikkerMail.Properties.Resources.arrow_up_16;
            this.pbSection2.Location = new System.Drawing.Point(390, 0);
            this.pbSection2.Name = "pbSection2";
            this.pbSection2.Size = new System.Drawing.Size(16, 16);
            this.pbSection2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbSection2.TabIndex = 37;
            this.pbSection2.TabStop = false;
            this.pbSection2.Click += new System.EventHandler(this.pbSection2_Click);
            // 
            // pbFenriria
            // 
            this.pbFenriria.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbFenriria.Image = global::SikkerMail.Properties.Resources.powered_by_fenriria_j2;
            this.pbFenriria.Location = new System.Drawing.Point(12, 354);
            this.pbFenriria.Name = "pbFenriria";
            this.pbFenriria.Size = new System.Drawing.Size(105, 35);
            this.pbFenriria.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbFenriria.TabIndex = 36;
            this.pbFenriria.TabStop = false;
            // 
            // panelSection2
            // 
            this.panelSection2.BackColor = System.Drawing.Color.Transparent;
            this.panelSection2.Controls.Add(this.cmbAfhentningSystem);
            this.panelSection2.Controls.Add(this.pbSection2);
            this.panelSection2.Controls.Add(this.cmbSvartype);
            this.panelSection2.Controls.Add(this.cmbPostbox);
            this.panelSection2.Controls.Add(this.cmbSubject);
            this.panelSection2.Controls.Add(this.panel3);
            this.panelSection2.Controls.Add(this.lblSubject);
            this.panelSection2.Controls.Add(this.lblSvartype);
            this.panelSection2.Controls.Add(this.lblPostkasse);
            this.panelSection2.Controls.Add(this.lblAfhentning);
            this.panelSection2.Location = new System.Drawing.Point(0, 110);
            this.panelSection2.Name = "panelSection2";
            this.panelSection2.Size = new System.Drawing.Size(410, 115);
            this.panelSection2.TabIndex = 7;
            // 
            // panelSection3
            // 
            this.panelSection3.Controls.Add(this.pbSection3);
            this.panelSection3.Controls.Add(this.panel1);
            this.panelSection3.Controls.Add(this.lblTidsfristEks);
            this.panelSection3.Controls.Add(this.txtTidfristText);
            this.panelSection3.Controls.Add(this.txtTidsfristDato);
            this.panelSection3.Controls.Add(this.txtSagsid);
            this.panelSection3.Controls.Add(this.txtBilagsnr);
            this.panelSection3.Controls.Add(this.lblBilag);
            this.panelSection3.Controls.Add(this.lblTidsfristDato);
            this.panelSection3.Controls.Add(this.lblTidsfristTekst);
            this.panelSection3.Controls.Add(this.lblSagsid);
            this.panelSection3.Location = new System.Drawing.Point(0, 225);
            this.panelSection3.Name = "panelSection3";
            this.panelSection3.Size = new System.Drawing.Size(410, 115);
            this.panelSection3.TabIndex = 8;
            // 
            // pbSection3
            // 
            this.pbSection3.Image = global::SikkerMail.Properties.Resources.arrow_up_16;
            this.pbSection3.Location = new System.Drawing.Point(390, 0);
            this.pbSection3.Name = "pbSection3";
            this.pbSection3.Size = new System.Drawing.Size(16, 16);
            this.pbSection3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbSection3.TabIndex = 38;
            this.pbSection3.TabStop = false;
            this.pbSection3.Click += new System.EventHandler(this.pbSection3_Click);
            // 
            // Eboks
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(409, 394);
            this.Controls.Add(this.panelSection3);
            this.Controls.Add(this.panelSection2);
            this.Controls.Add(this.pbFenriria);
            this.Controls.Add(this.btnImportPnumre);
            this.Controls.Add(this.btnImportCvrCpr);
            this.Controls.Add(this.txtPnummer);
            this.Controls.Add(this.cmbAfsenderSystem);
            this.Controls.Add(this.btnDanOgAfslut);
            this.Controls.Add(this.btnFortryd);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.cmbMateriale);
            this.Controls.Add(this.lblTjekker);
            this.Controls.Add(this.txtCvrCpr);
            this.Controls.Add(this.cmbModtagerType);
            this.Controls.Add(this.btnResizeCvrcprNavn);
            this.Controls.Add(this.dataGridViewCvrCpr);
            this.Controls.Add(this.lblPnummer);
            this.Controls.Add(this.lblAfsender);
            this.Controls.Add(this.lblMateriale);
            this.Controls.Add(this.lblModtager);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Eboks";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Fenriria e-Boks integration";
            this.Load += new System.EventHandler(this.Eboks_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewCvrCpr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSection2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFenriria)).EndInit();
            this.panelSection2.ResumeLayout(false);
            this.panelSection2.PerformLayout();
            this.panelSection3.ResumeLayout(false);
            this.panelSection3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbSection3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Label lblModtager;
        private System.Windows.Forms.ComboBox cmbModtagerType;
        private System.Windows.Forms.TextBox txtCvrCpr;
        private System.Windows.Forms.Label lblTjekker;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.Label lblSvartype;
        private System.Windows.Forms.Label lblPostkasse;
        private System.Windows.Forms.ComboBox cmbSvartype;
        private System.Windows.Forms.ComboBox cmbPostbox;
        private System.Windows.Forms.ComboBox cmbSubject;
        private System.Windows.Forms.Label lblMateriale;
        private System.Windows.Forms.ComboBox cmbMateriale;
        private System.Windows.Forms.Label lblBilag;
        private System.Windows.Forms.Label lblTidsfristDato;
        private System.Windows.Forms.Label lblTidsfristTekst;
        private System.Windows.Forms.TextBox txtTidfristText;
        private System.Windows.Forms.Label lblSagsid;
        private System.Windows.Forms.TextBox txtSagsid;
        private System.Windows.Forms.TextBox txtBilagsnr;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnFortryd;
        private System.Windows.Forms.Button btnDanOgAfslut;
        private System.Windows.Forms.Label lblAfsender;
        private System.Windows.Forms.ComboBox cmbAfsenderSystem;
        private System.Windows.Forms.TextBox txtPnummer;
        private System.Windows.Forms.Label lblPnummer;
        private System.Windows.Forms.TextBox txtTidsfristDato;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnImportCvrCpr;
        private System.Windows.Forms.ToolTip toolTipEboks;
        private System.Windows.Forms.Button btnImportPnumre;
        private System.Windows.Forms.Label lblAfhentning;
        private System.Windows.Forms.ComboBox cmbAfhentningSystem;
        private System.Windows.Forms.Label lblTidsfristEks;
        private System.Windows.Forms.DataGridView dataGridViewCvrCpr;
        private System.Windows.Forms.Button btnResizeCvrcprNavn;
        private System.Windows.Forms.PictureBox pbFenriria;
        private System.Windows.Forms.PictureBox pbSection2;
        private System.Windows.Forms.Panel panelSection2;
        private System.Windows.Forms.Panel panelSection3;
        private System.Windows.Forms.PictureBox pbSection3;
    }
}
