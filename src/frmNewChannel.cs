/*
 * Dialog that gathers the settings for a new channel class: class name, readable name, option
 * flags and a base class. When the form loads, it reads an install directory from the registry and
 * loads an XML config file from there. It adds each child element's name to the combo box and maps
 * that name to its element in comboXmlTable. Text changes run SwitchOK, which enables OK only for
 * valid input. After the dialog closes with OK, callers read the public properties, and the
 * base-class properties read attributes of the selected element.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace ChannelWizard
{
	/// <summary>
	/// Dialog that collects the settings for a new channel class.
	/// </summary>
	public class frmNewChannel : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtChannelName;
		private System.Windows.Forms.TextBox txtHumanReadable;
		private System.Windows.Forms.CheckBox chkPropertyPage;
		private System.Windows.Forms.GroupBox grpChannelProperties;
		private System.Windows.Forms.PictureBox pictQuest3D;
		private Label lblBaseClass;
		private ComboBox cmbBaseClass;
		private Label lblClassName;
		private Label lblHumanReadable;
		private CheckBox chkCreateChannel;
		private CheckBox chkDotNet;

		/// <summary>
		/// Maps each base-class name shown in cmbBaseClass to its XML element, so BaseFileName,
		/// ChannelGuidDef, Libraries and Includes can read that element's attributes.
		/// </summary>
		private Hashtable comboXmlTable = new Hashtable();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmNewChannel()
		{
			// The designer code starts btnOk disabled, so OK stays unavailable until SwitchOK
			// accepts both text boxes.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmNewChannel));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblClassName = new System.Windows.Forms.Label();
			this.txtChannelName = new System.Windows.Forms.TextBox();
			this.txtHumanReadable = new System.Windows.Forms.TextBox();
			this.chkPropertyPage = new System.Windows.Forms.CheckBox();
			this.grpChannelProperties = new System.Windows.Forms.GroupBox();
			this.chkCreateChannel = new System.Windows.Forms.CheckBox();
			this.lblHumanReadable = new System.Windows.Forms.Label();
			this.lblBaseClass = new System.Windows.Forms.Label();
			this.cmbBaseClass = new System.Windows.Forms.ComboBox();
			this.pictQuest3D = new System.Windows.Forms.PictureBox();
			this.chkDotNet = new System.Windows.Forms.CheckBox();
			this.grpChannelProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Enabled = false;
			this.btnOk.Location = new System.Drawing.Point(432, 208);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 24);
			this.btnOk.TabIndex = 8;
			this.btnOk.Text = "&Ok";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(512, 208);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 24);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "&Cancel";
			// 
			// lblClassName
			// 
			this.lblClassName.Location = new System.Drawing.Point(16, 56);
			this.lblClassName.Name = "lblClassName";
			this.lblClassName.Size = new System.Drawing.Size(112, 24);
			this.lblClassName.TabIndex = 3;
			this.lblClassName.Text = "&Class name";
			// 
			// txtChannelName
			// 
			this.txtChannelName.Location = new System.Drawing.Point(136, 56);
			this.txtChannelName.Name = "txtChannelName";
			this.txtChannelName.Size = new System.Drawing.Size(272, 20);
			this.txtChannelName.TabIndex = 4;
			this.txtChannelName.Text = "";
			this.txtChannelName.TextChanged += new System.EventHandler(this.txtChannelName_TextChanged);
			// 
			// txtHumanReadable
			// 
			this.txtHumanReadable.Location = new System.Drawing.Point(136, 88);
			this.txtHumanReadable.MaxLength = 79;
			this.txtHumanReadable.Name = "txtHumanReadable";
			this.txtHumanReadable.Size = new System.Drawing.Size(272, 20);
			this.txtHumanReadable.TabIndex = 6;
			this.txtHumanReadable.Text = "";
			this.txtHumanReadable.TextChanged += new System.EventHandler(this.txtHumanReadable_TextChanged);
			// 
			// chkPropertyPage
			// 
			this.chkPropertyPage.Checked = true;
			this.chkPropertyPage.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPropertyPage.Location = new System.Drawing.Point(256, 120);
			this.chkPropertyPage.Name = "chkPropertyPage";
			this.chkPropertyPage.Size = new System.Drawing.Size(160, 24);
			this.chkPropertyPage.TabIndex = 7;
			this.chkPropertyPage.Text = "C&reate property page";
			// 
			// grpChannelProperties
			// 
			this.grpChannelProperties.Controls.Add(this.chkDotNet);
			this.grpChannelProperties.Controls.Add(this.chkCreateChannel);
			this.grpChannelProperties.Controls.Add(this.lblHumanReadable);
			this.grpChannelProperties.Controls.Add(this.lblBaseClass);
			this.grpChannelProperties.Controls.Add(this.cmbBaseClass);
			this.grpChannelProperties.Controls.Add(this.lblClassName);
			this.grpChannelProperties.Controls.Add(this.txtChannelName);
			this.grpChannelProperties.Controls.Add(this.txtHumanReadable);
			this.grpChannelProperties.Controls.Add(this.chkPropertyPage);
			this.grpChannelProperties.Location = new System.Drawing.Point(160, 8);
			this.grpChannelProperties.Name = "grpChannelProperties";
			this.grpChannelProperties.Size = new System.Drawing.Size(424, 192);
			this.grpChannelProperties.TabIndex = 0;
			this.grpChannelProperties.TabStop = false;
			this.grpChannelProperties.Text = "Channel properties";
			// 
			// chkCreateChannel
			// 
			this.chkCreateChannel.Checked = true;
			this.chkCreateChannel.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCreateChannel.Location = new System.Drawing.Point(136, 120);
			this.chkCreateChannel.Name = "chkCreateChannel";
			this.chkCreateChannel.Size = new System.Drawing.Size(112, 24);
			this.chkCreateChannel.TabIndex = 8;
			this.chkCreateChannel.Text = "&Create Channel";
			// 
			// lblHumanReadable
			// 
			this.lblHumanReadable.Location = new System.Drawing.Point(16, 88);
			this.lblHumanReadable.Name = "lblHumanReadable";
			this.lblHumanReadable.TabIndex = 5;
			this.lblHumanReadable.Text = "&Human readable";
			// 
			// lblBaseClass
			// 
			this.lblBaseClass.Location = new System.Drawing.Point(16, 24);
			this.lblBaseClass.Name = "lblBaseClass";
			this.lblBaseClass.Size = new System.Drawing.Size(112, 24);
			this.lblBaseClass.TabIndex = 1;
			this.lblBaseClass.Text = "&Base class";
			this.lblBaseClass.Click += new System.EventHandler(this.lblBaseClass_Click);
			// 
			// cmbBaseClass
			// 
			this.cmbBaseClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbBaseClass.ItemHeight = 13;
			this.cmbBaseClass.Location = new System.Drawing.Point(136, 24);
			this.cmbBaseClass.Name = "cmbBaseClass";
			this.cmbBaseClass.Size = new System.Drawing.Size(272, 21);
			this.cmbBaseClass.TabIndex = 2;
			this.cmbBaseClass.SelectedIndexChanged += new System.EventHandler(this.cmbBaseClass_SelectedIndexChanged);
			// 
			// pictQuest3D
			// 
			this.pictQuest3D.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictQuest3D.Image = ((System.Drawing.Image)(resources.GetObject("pictQuest3D.Image")));
			this.pictQuest3D.Location = new System.Drawing.Point(8, 16);
			this.pictQuest3D.Name = "pictQuest3D";
			this.pictQuest3D.Size = new System.Drawing.Size(144, 112);
			this.pictQuest3D.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictQuest3D.TabIndex = 12;
			this.pictQuest3D.TabStop = false;
			// 
			// chkDotNet
			// 
			this.chkDotNet.Location = new System.Drawing.Point(136, 152);
			this.chkDotNet.Name = "chkDotNet";
			this.chkDotNet.Size = new System.Drawing.Size(144, 24);
			this.chkDotNet.TabIndex = 9;
			this.chkDotNet.Text = "&NET Compatibility";
			// 
			// frmNewChannel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 239);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.grpChannelProperties);
			this.Controls.Add(this.pictQuest3D);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmNewChannel";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Quest3D Channel";
			this.Load += new System.EventHandler(this.frmNewChannel_Load);
			this.grpChannelProperties.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void FillInFields()
		{
		}

		private void txtHumanReadable_TextChanged(object sender, System.EventArgs e)
		{
			SwitchOK();
		}

		private void txtChannelName_TextChanged(object sender, System.EventArgs e)
		{
			SwitchOK();
		}

		private void SwitchOK()
		{
			// Disables OK first and then returns at the first failed check, so OK is enabled only
			// when every check passes. Example: "2D_Tex" stops at the leading digit, while
			// "Tex_2D" passes if the readable name is non-empty.
			btnOk.Enabled = false;

			string channelName = txtChannelName.Text;
			if (channelName.Length == 0)
				return;
			
			// The class name may hold only letters, digits and underscores, and may not start with a
			// digit; char.IsLetterOrDigit also accepts non-ASCII letters such as 'é'.
			if (char.IsDigit(channelName[0]))
				return;
			foreach (char c in channelName)
			{
				if (!char.IsLetterOrDigit(c) && c != '_')
					return;
			}

			// The readable name only has to be non-empty; the designer already caps it at 79
			// characters.
			if (txtHumanReadable.Text.Length == 0)
				return;

			btnOk.Enabled = true;
		}

		/// <summary>
		/// Setting this raises TextChanged, which runs SwitchOK again, so OK stays in step with the
		/// new value.
		/// </summary>
		public string ClassName
		{
			get {return txtChannelName.Text;}
			set {txtChannelName.Text = value;}
		}

		public string HumanReadable
		{
			get {return txtHumanReadable.Text;}
			set {txtHumanReadable.Text = value;}
		}

		public bool CreateChannel
		{
			get {return chkCreateChannel.Checked;}
		}

		public bool CreatePropertyPage
		{
			get {return chkPropertyPage.Checked;}
		}

		/// <summary>
		/// Returns null when nothing is selected, for example when loading the base classes failed.
		/// </summary>
		public string BaseClassName
		{
			get {return cmbBaseClass.SelectedItem as string;}
		}

		public string BaseFileName
		{
			get 
			{
				// The selected name is the key into comboXmlTable, and the element found there
				// must carry a file attribute.
				XmlNode node = comboXmlTable[cmbBaseClass.SelectedItem as string] as XmlNode;
				return node.Attributes["file"].Value;
			}
		}

		public string ChannelGuidDef
		{
			get 
			{				
				XmlNode node = comboXmlTable[cmbBaseClass.SelectedItem as string] as XmlNode;
				return node.Attributes["guiddef"].Value;
			}
		}

		public string Libraries
		{
			get 
			{
				XmlNode node = comboXmlTable[cmbBaseClass.SelectedItem as string] as XmlNode;
				// Libraries and Includes trim surrounding whitespace from their attributes; file
				// and guiddef are returned as stored.
				string libs = node.Attributes["libraries"].Value;
				return libs.Trim();
			}
		}

		public string Includes
		{
			get 
			{
				XmlNode node = comboXmlTable[cmbBaseClass.SelectedItem as string] as XmlNode;
				string incs = node.Attributes["includes"].Value;
				return incs.Trim();
			}
		}

		public bool DotNet
		{
			get {return chkDotNet.Checked;}
		}

		public void FillcmbBaseClass()
		{
			string install;
			try
			{
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\ElraLor\Quest3DSDK");
				if (rk == null)
					throw new ApplicationException("ÖpenKey");
				install = rk.GetValue("InstallDir") as string;
				rk.Close();
				if (install == null)
					throw new ApplicationException("ReadKey");
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(this, "Unable to read SDK information from registry, please re-install the SDK " + e.Message);
				return;
			}

			try
			{
				// The config path is the registry install directory with a fixed relative path
				// appended.
				string sXmlConfigFilePath = install + @"\Wizard\Dll\ChannelWizard.xml";

				XmlDocument doc = new XmlDocument();
				// With a null resolver, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(sXmlConfigFilePath);

				// Only element children are base classes; comments and other nodes are skipped.
				XmlNodeList nodes = doc.DocumentElement.SelectNodes("*");

				foreach (XmlNode node in nodes)
				{
					// Every element must have a name attribute; the combo box text and the lookup
					// key both come from it.
					string name = node.Attributes["name"].Value;
					cmbBaseClass.Items.Add(name);
					// Each name must be unique, because a duplicate makes Hashtable.Add throw
					// ArgumentException, which the handler below reports.
					comboXmlTable.Add(name, node);
				}

				// Throws ArgumentOutOfRangeException, reported below, when the config file lists no
				// base classes.
				cmbBaseClass.SelectedIndex=0;

			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(this, "Unable to read SDK information from Xml config files, please re-install the SDK " + e.Message);
			}
		}


		private void frmNewChannel_Load(object sender, System.EventArgs e)
		{
			// Runs once on Load, so the combo box is filled before the user sees it; a second call
			// would add every name again and throw on the duplicate keys.
			FillcmbBaseClass();
		}

		private void lblBaseClass_Click(object sender, System.EventArgs e)
		{
		}

		private void cmbBaseClass_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
	}
}
