/*
 * Shows a Windows Forms control that takes a host URL, user id and password, opens a session
 * through a TDConnection, and then fills domain and project drop-downs from the lists the
 * connection reports as visible. The hosting code must assign TDConn before logon, because the
 * logon, domain and disconnect handlers call into that connection directly. Each state change
 * (logon, domain or project choice, disconnect) raises QCLogonDataUpdated with a QCLogonData
 * holding logged-in and project-selected flags. The handlers share the connected flag and the
 * remembered Domain and Project strings, which are used to preselect matching entries whenever the
 * lists are refilled.
 */
using System;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using log4net;
using System.Reflection;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
	/// <summary>
	/// User control that wraps logon, domain and project selection around one shared TDConnection.
	/// </summary>
	[Telsatra.Analyzer.Log.AnalyzeLoggingAttribute()]
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class CtlQCLogon : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Subscribers get this control as sender and a QCLogonData whose flags describe the new
		/// state.
		/// </summary>
		public event CtlQCLogonDataUpdated? QCLogonDataUpdated;
		/// <summary>
		/// Logs the payload and then raises QCLogonDataUpdated; nothing is raised when there are no
		/// subscribers.
		/// </summary>
		protected virtual void OnCtlQCLogonDataUpdated(QCLogonData e)
		{
			_logger.Trace("OnCtlQCLogonDataUpdated::e(" + e.LogParam() +")");
			QCLogonDataUpdated?.Invoke(this, e);
		}
		
		#region Business Objects
		
		/// <summary>
		/// TDConn.
		/// </summary>
		private TDConnection? _objTDConn = null;
		
		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		/// <value>The connection.</value>
		public TDConnection? TDConn
		{
			get
			{
				return this._objTDConn;
			}
			set
			{
				// In the designer the setter returns before storing, so the connection is kept
				// only at run time.
				if (this.DesignMode == true) return;

				//TDW objects
				this._objTDConn = value;
				if (this._objTDConn != null)
				{
					// A connection that is not yet connected is only stored; the fields and
					// buttons are left as they are, ready for a normal logon.
					if (this._objTDConn.Connected == true)
					{
						// Copies the session's credentials into the text boxes and locks the logon
						// inputs, matching the state after a successful logon.
						this.UserId = this._objTDConn.UserName;
						this.Password = this._objTDConn.Password;
						this._bConnected = true;
						this.btnDisconnect.Enabled = true;
						this.btnLogon.Enabled = false;
						this.txtHost.Enabled = false;
						this.txtUserId.Enabled = false;
						this.txtPassword.Enabled = false;
						Console.WriteLine(_objTDConn.ServerTime);
						try
						{
							List visibleDomains = this._objTDConn.VisibleDomains;
							this.cmbDomains.Items.Clear();
							// Project is set before the domain is selected, so the domain handler
							// fired below can preselect the connection's current project.
							this.Project = this._objTDConn.ProjectName;
							int iDomain = -1;
							// The loop reads positions 1 through Count of the domain list, so a
							// list with Count 3 reads items 1, 2 and 3.
							for (int i = 1; i <= visibleDomains.Count; i = i + 1)
							{
								// Add returns the combo index of the new item, and that index is
								// kept rather than i; for example, the first domain (i = 1) lands
								// at combo index 0.
								int iRedirect = this.cmbDomains.Items.Add(visibleDomains[i]);
								if (visibleDomains[i].ToString() == _objTDConn.DomainName)
								{
									iDomain = iRedirect;
								}
							}
							this.cmbDomains.Enabled = true;
							if (iDomain >= 0)
							{
								// Setting SelectedIndex raises cmbDomains_SelectedIndexChanged,
								// which loads that domain's projects.
								this.cmbDomains.SelectedIndex = iDomain;
							}
						}
						catch
						{
							// On any failure while reading domains, the disconnect handler resets
							// the control and reports logged out; it is called with null sender
							// and args.
							this.btnDisconnect_Click(null, null);
						}
					}
				}
			}

		}
		
		
		#endregion Business Objects
		
		
		#region Properties
		
		/// <summary>
		/// _bConnectDomainProject.
		/// </summary>
		private bool _bConnectDomainProject = true;
		
		/// <summary>
		/// Gets or sets a value indicating whether [connect domain project].
		/// </summary>
		/// <value><c>true</c> if [connect domain project]; otherwise, <c>false</c>.</value>
		public bool ConnectDomainProject
		{
			get
			{
				return this._bConnectDomainProject;
			}
			set
			{
				// The flag is stored even in design mode; only the visibility change is skipped
				// there.
				this._bConnectDomainProject = value;
				if (this.DesignMode == true) return;

				// Hiding the lists does not stop them from being filled and selected after logon.
				this.lblDomains.Visible = value;
				this.cmbDomains.Visible = value;
				this.lblProjects.Visible = value;
				this.cmbProjects.Visible = value;
			}
		}


		/// <summary>
		/// _bConnected.
		/// </summary>
		private bool _bConnected = false;
		
		/// <summary>
		/// Gets a value indicating whether this <see cref="CtlQCLogon"/> is connected.
		/// </summary>
		/// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
		public bool Connected
		{
			get
			{
				return this._bConnected;
			}
		}
			
		/// <summary>
		/// _sDomain.
		/// </summary>
		private string? _sDomain = "";
		
		/// <summary>
		/// Gets or sets the domain.
		/// </summary>
		/// <value>The domain.</value>
		public string? Domain
		{
			get
			{
				return this._sDomain;
			}
			set
			{
				// Setting this does not change the combo; it only decides which domain is
				// preselected the next time the list is filled after logon.
				this._sDomain = value;
			}
		}
		
		/// <summary>
		/// _sProject.
		/// </summary>
		private string? _sProject = "";
		
		/// <summary>
		/// Gets or sets the project.
		/// </summary>
		/// <value>The project.</value>
		public string? Project
		{
			get
			{
				return this._sProject;
			}
			set
			{
				// Setting this does not change the combo; it only decides which project is
				// preselected the next time a domain's projects are loaded.
				this._sProject = value;
			}
		}
		
		
		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public string Host
		{
			get
			{
				return this.txtHost.Text;
			}
			set
			{
				this.txtHost.Text = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the user id.
		/// </summary>
		/// <value>The user id.</value>
		public string? UserId
		{
			get
			{
				return this.txtUserId.Text;
			}
			set
			{
				this.txtUserId.Text = value;
			}
		}
		
		
		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string? Password
		{
			get
			{
				return this.txtPassword.Text;
			}
			set
			{
				// A null password is shown as an empty string.
				string? passwordToSet = value;
				if (passwordToSet == null)
					passwordToSet = "";
				this.txtPassword.Text = passwordToSet;
			}
		}
		
		
		#endregion Properties
		
		//Designer support -------------------

		/// <summary>
		/// components.
		/// </summary>
		private System.ComponentModel.IContainer? components = null;
		
		
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CtlQCLogon"/> class.
		/// </summary>
		public CtlQCLogon()
		{
			_logger.Trace("<constructor>CtlQCLogon::");
			// Creates the child controls; every property that touches a text box, button or combo
			// depends on this having run.
			InitializeComponent(); //*** Insert this statement FIRST -> required by Designer ***
		}
		#endregion Constructor
		
		
		/// <summary>
		/// btnLogon_s the click.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnLogon_Click(object sender, System.EventArgs e)
		{
			_logger.Trace("btnLogon_Click::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");
			// The wait cursor is reset on each exit: in both failure branches and at the end.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				// If the host cannot be reached, a warning is shown and the method returns without
				// changing the connected flag or the controls.
				this._objTDConn.InitConnectionEx(this.txtHost.Text);
			}
			catch
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				System.Windows.Forms.MessageBox.Show("Couldn't Connect to Host <" + this.txtHost.Text + ">", "Connection Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				return;
			}
			try
			{
				this._objTDConn.Login(this.txtUserId.Text, this.txtPassword.Text);
			}
			catch
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				System.Windows.Forms.MessageBox.Show("Couldn't Connect to Host with given User Credentials", "User/Password Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				// The host connection opened above is dropped after a failed login; errors from
				// that disconnect are ignored.
				try
				{
					this._objTDConn.Disconnect();
				}
				catch
				{
				}
				return;
			}
			// The logged-in event fires before the domain list is filled, so subscribers first see
			// a logon with no project chosen.
			QCLogonData objData = new QCLogonData();
			objData._bLoggedIn = true;
			this._bConnected = true;
			objData._bProjectSelected = false;
			this.OnCtlQCLogonDataUpdated(objData);
			List visibleDomains = this._objTDConn.VisibleDomains;
			this.cmbDomains.Items.Clear();
			int iDomain = -1;
			for (int i = 1; i <= visibleDomains.Count; i = i + 1)
			{
				int iRedirect = this.cmbDomains.Items.Add(visibleDomains[i]);
				// Unlike the TDConn setter, this matches against the remembered Domain, not the
				// connection's domain name.
				if (visibleDomains[i].ToString() == this._sDomain)
				{
					iDomain = iRedirect;
				}
			}
			// With no match nothing is selected, so the project list stays empty and disabled
			// until the user picks a domain.
			if (iDomain >= 0)
			{
				this.cmbDomains.SelectedIndex = iDomain;
			}
			this.cmbDomains.Enabled = true;
			this.btnLogon.Enabled = false;
			this.txtHost.Enabled = false;
			this.txtUserId.Enabled = false;
			this.txtPassword.Enabled = false;
			this.btnDisconnect.Enabled = true;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		/// <summary>
		/// cmbDomains_s the selected index changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void cmbDomains_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_logger.Trace("cmbDomains_SelectedIndexChanged::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");
			// The project list is cleared and disabled first, so a domain with no projects leaves
			// it disabled.
			this.cmbProjects.Items.Clear();
			this.cmbProjects.Enabled = false;
			int iProject = -1;
			this._sDomain = this.cmbDomains.Text;
			// Projects are looked up by the selected domain's name.
			List visibleProjects = this._objTDConn.VisibleProjects[this.cmbDomains.Text];
			// With zero projects no event is raised here.
			if (visibleProjects.Count > 0)
			{
				for (int i = 1; i <= visibleProjects.Count; i = i + 1)
				{
					int iRedirect = this.cmbProjects.Items.Add(visibleProjects[i]);
					if (visibleProjects[i].ToString() == this._sProject)
					{
						iProject = iRedirect;
					}
				}
				// Select particular project from list
				if (iProject >= 0)
				{
					// Selecting the remembered project raises cmbProjects_SelectedIndexChanged,
					// which reports the project as chosen.
					this.cmbProjects.SelectedIndex = iProject;
				}
				else
				{
					// No remembered project matches, so subscribers are told that no project is
					// selected.
					QCLogonData objData = new QCLogonData();
					objData._bProjectSelected = false;
					this.OnCtlQCLogonDataUpdated(objData);
				}
				// Enable it!
				this.cmbProjects.Enabled = true;
			}

		}

		/// <summary>
		/// cmbProjects_s the selected index changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void cmbProjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_logger.Trace("cmbProjects_SelectedIndexChanged::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");
			// An index of -1 means no project is chosen; the remembered Project is kept as it was.
			if (this.cmbProjects.SelectedIndex == - 1)
			{
				QCLogonData objData = new QCLogonData();
				objData._bProjectSelected = false;
				this.OnCtlQCLogonDataUpdated(objData);
				return;
			}
			// Remembers the chosen project name so later reloads can preselect it.
			this._sProject = this.cmbProjects.Text;
			QCLogonData objData1 = new QCLogonData();
			objData1._bProjectSelected = true;
			this.OnCtlQCLogonDataUpdated(objData1);
		}
		
		/// <summary>
		/// btnDisconnect_s the click.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnDisconnect_Click(object? sender, System.EventArgs? e)
		{
			_logger.Trace("btnDisconnect_Click::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");
			try
			{
				// Disconnect errors are swallowed so the control always returns to its logged-out
				// layout.
				this._objTDConn.Disconnect();
			}
			catch
			{
			}

			this.btnLogon.Enabled = true;
			this.txtHost.Enabled = true;
			this.txtUserId.Enabled = true;
			this.txtPassword.Enabled = true;
			// Only the password is cleared; host and user id stay filled for the next logon.
			this.txtPassword.Text = "";
			this.btnDisconnect.Enabled = false;
			this.cmbDomains.Items.Clear();
			this.cmbDomains.Enabled = false;
			this.cmbProjects.Items.Clear();
			this.cmbProjects.Enabled = false;
			QCLogonData objData = new QCLogonData();
			objData._bProjectSelected = false;
			objData._bLoggedIn = false;
			this._bConnected = false;
			// Reports both flags false so subscribers drop any logon or project state.
			this.OnCtlQCLogonDataUpdated(objData);
		}
		
		private void txtPassword_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			_logger.Trace("txtPassword_KeyPress::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");
			// Enter starts a logon only when both user id and password are non-empty; the host
			// text is not checked.
			if (e.KeyChar == '\r') 
			{
				if ((this.txtPassword.Text.Length > 0) && (this.txtUserId.Text.Length > 0)) 
				{
					// Marks the key as handled so the text box does not process the Enter itself.
					e.Handled = true;
					this.btnLogon_Click(sender, e);
					// The domain list is enabled only on a successful logon, so focus moves there
					// only when logon worked.
					if (this.cmbDomains.Enabled) this.cmbDomains.Focus();
				}	
			}
		}
		
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			// The components container is released only on an explicit dispose, not from a
			// finalizer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Generated code

		/// <summary>
		/// The logger is named after this class's full type name.
		/// </summary>
		private static ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName);

		/// <summary>
		/// txtHost.
		/// </summary>
		private System.Windows.Forms.TextBox? txtHost;

		/// <summary>
		/// lblURL.
		/// </summary>
		private System.Windows.Forms.Label lblURL;

		/// <summary>
		/// cmbProjects.
		/// </summary>
		private System.Windows.Forms.ComboBox? cmbProjects;

		/// <summary>
		/// lblProjects.
		/// </summary>
		private System.Windows.Forms.Label lblProjects;
		
		/// <summary>
		/// cmbDomains.
		/// </summary>
		private System.Windows.Forms.ComboBox? cmbDomains;

		/// <summary>
		/// lblDomains.
		/// </summary>
		private System.Windows.Forms.Label lblDomains;

		/// <summary>
		/// btnDisconnect.
		/// </summary>
		private System.Windows.Forms.Button? btnDisconnect;

		/// <summary>
		/// btnLogon.
		/// </summary>
		private System.Windows.Forms.Button btnLogon;

		/// <summary>
		/// txtPassword.
		/// </summary>
		private System.Windows.Forms.TextBox? txtPassword;

		/// <summary>
		/// label2.
		/// </summary>
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// txtUserId.
		/// </summary>
		private System.Windows.Forms.TextBox? txtUserId;

		/// <summary>
		/// label1.
		/// </summary>
		private System.Windows.Forms.Label label1;
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtHost = new System.Windows.Forms.TextBox();
			this.lblURL = new System.Windows.Forms.Label();
			this.cmbProjects = new System.Windows.Forms.ComboBox();
			this.lblProjects = new System.Windows.Forms.Label();
			this.cmbDomains = new System.Windows.Forms.ComboBox();
			this.lblDomains = new System.Windows.Forms.Label();
			this.btnDisconnect = new System.Windows.Forms.Button();
			this.btnLogon = new System.Windows.Forms.Button();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtUserId = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtHost
			// 
			this.txtHost.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHost.Location = new System.Drawing.Point(3, 37);
			this.txtHost.Name = "txtHost";
			this.txtHost.Size = new System.Drawing.Size(324, 20);
			this.txtHost.TabIndex = 13;
			this.txtHost.Text = "http://203.0.113.10/qcbin";
			// 
			// lblURL
			// 
			this.lblURL.AutoSize = true;
			this.lblURL.Location = new System.Drawing.Point(0, 21);
			this.lblURL.Name = "lblURL";
			this.lblURL.Size = new System.Drawing.Size(192, 13);
			this.lblURL.TabIndex = 12;
			this.lblURL.Text = "URL {http://<<HostIP_Name>>/qcbin}";
			// 
			// cmbProjects
			// 
			this.cmbProjects.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProjects.Enabled = false;
			this.cmbProjects.FormattingEnabled = true;
			this.cmbProjects.Location = new System.Drawing.Point(3, 268);
			this.cmbProjects.Name = "cmbProjects";
			this.cmbProjects.Size = new System.Drawing.Size(324, 21);
			this.cmbProjects.TabIndex = 22;
			this.cmbProjects.SelectedIndexChanged += new System.EventHandler(this.cmbProjects_SelectedIndexChanged);
			// 
			// lblProjects
			// 
			this.lblProjects.AutoSize = true;
			this.lblProjects.Location = new System.Drawing.Point(3, 252);
			this.lblProjects.Name = "lblProjects";
			this.lblProjects.Size = new System.Drawing.Size(59, 13);
			this.lblProjects.TabIndex = 21;
			this.lblProjects.Text = "Project List";
			// 
			// cmbDomains
			// 
			this.cmbDomains.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbDomains.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDomains.Enabled = false;
			this.cmbDomains.FormattingEnabled = true;
			this.cmbDomains.Location = new System.Drawing.Point(3, 217);
			this.cmbDomains.Name = "cmbDomains";
			this.cmbDomains.Size = new System.Drawing.Size(324, 21);
			this.cmbDomains.TabIndex = 20;
			this.cmbDomains.SelectedIndexChanged += new System.EventHandler(this.cmbDomains_SelectedIndexChanged);
			// 
			// lblDomains
			// 
			this.lblDomains.AutoSize = true;
			this.lblDomains.Location = new System.Drawing.Point(0, 201);
			this.lblDomains.Name = "lblDomains";
			this.lblDomains.Size = new System.Drawing.Size(62, 13);
			this.lblDomains.TabIndex = 19;
			this.lblDomains.Text = "Domain List";
			// 
			// btnDisconnect
			// 
			this.btnDisconnect.Enabled = false;
			this.btnDisconnect.Location = new System.Drawing.Point(3, 146);
			this.btnDisconnect.Name = "btnDisconnect";
			this.btnDisconnect.Size = new System.Drawing.Size(97, 23);
			this.btnDisconnect.TabIndex = 23;
			this.btnDisconnect.TabStop = false;
			this.btnDisconnect.Text = "Disconnect";
			this.btnDisconnect.UseVisualStyleBackColor = true;
			this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
			// 
			// btnLogon
			// 
			this.btnLogon.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnLogon.Location = new System.Drawing.Point(227, 146);
			this.btnLogon.Name = "btnLogon";
			this.btnLogon.Size = new System.Drawing.Size(97, 23);
			this.btnLogon.TabIndex = 18;
			this.btnLogon.Text = "Logon";
			this.btnLogon.UseVisualStyleBackColor = true;
			this.btnLogon.Click += new System.EventHandler(this.btnLogon_Click);
			// 
			// txtPassword
			// 
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.Location = new System.Drawing.Point(3, 120);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(324, 20);
			this.txtPassword.TabIndex = 17;
			this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPassword_KeyPress);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(0, 103);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(53, 13);
			this.label2.TabIndex = 16;
			this.label2.Text = "Password";
			// 
			// txtUserId
			// 
			this.txtUserId.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserId.Location = new System.Drawing.Point(3, 76);
			this.txtUserId.Name = "txtUserId";
			this.txtUserId.Size = new System.Drawing.Size(324, 20);
			this.txtUserId.TabIndex = 15;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 60);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(41, 13);
			this.label1.TabIndex = 14;
			this.label1.Text = "User Id";
			// 
			// CtlQCLogon
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtHost);
			this.Controls.Add(this.lblURL);
			this.Controls.Add(this.cmbProjects);
			this.Controls.Add(this.lblProjects);
			this.Controls.Add(this.cmbDomains);
			this.Controls.Add(this.lblDomains);
			this.Controls.Add(this.btnDisconnect);
			this.Controls.Add(this.btnLogon);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtUserId);
			this.Controls.Add(this.label1);
			this.Name = "CtlQCLogon";
			this.Size = new System.Drawing.Size(327, 311);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Generated code
		
	}
}
