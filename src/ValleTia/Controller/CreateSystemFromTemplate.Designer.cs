namespace ValleTia.Controller
{
	partial class CreateSystemFromTemplate
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonSelectsSystemLocation;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textBoxSystemLocation;
		private System.Windows.Forms.TextBox textBoxSystemName;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.GroupBox groupBoxLibraries;
		private System.Windows.Forms.RadioButton radioButtonStationLib;
		private System.Windows.Forms.RadioButton radioButtonImportLib;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panel1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateSystemFromTemplate));
			this.buttonSelectsSystemLocation = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.textBoxSystemLocation = new System.Windows.Forms.TextBox();
			this.textBoxSystemName = new System.Windows.Forms.TextBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.radioButtonStationLib = new System.Windows.Forms.RadioButton();
			this.radioButtonImportLib = new System.Windows.Forms.RadioButton();
			this.groupBoxLibraries = new System.Windows.Forms.GroupBox();
			this.listView1 = new System.Windows.Forms.ListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.groupBoxLibraries.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonSelectsSystemLocation
			// 
			resources.ApplyResources(this.buttonSelectsSystemLocation, "buttonSelectsSystemLocation");
			this.buttonSelectsSystemLocation.Name = "buttonSelectsSystemLocation";
			this.buttonSelectsSystemLocation.UseVisualStyleBackColor = true;
			this.buttonSelectsSystemLocation.Click += new System.EventHandler(this.buttonSelectsSystemLocation_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonSelectsSystemLocation);
			this.groupBox1.Controls.Add(this.textBoxSystemLocation);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBoxSystemName);
			this.groupBox1.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// textBoxSystemLocation
			// 
			resources.ApplyResources(this.textBoxSystemLocation, "textBoxSystemLocation");
			this.textBoxSystemLocation.Name = "textBoxSystemLocation";
			this.textBoxSystemLocation.TextChanged += new System.EventHandler(this.textBoxSystemLocation_TextChanged);
			// 
			// textBoxSystemName
			// 
			resources.ApplyResources(this.textBoxSystemName, "textBoxSystemName");
			this.textBoxSystemName.Name = "textBoxSystemName";
			this.textBoxSystemName.TextChanged += new System.EventHandler(this.textBoxSystemName_TextChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// radioButtonStationLib
			// 
			resources.ApplyResources(this.radioButtonStationLib, "radioButtonStationLib");
			this.radioButtonStationLib.Name = "radioButtonStationLib";
			this.radioButtonStationLib.TabStop = true;
			this.radioButtonStationLib.UseVisualStyleBackColor = true;
			// 
			// radioButtonImportLib
			// 
			resources.ApplyResources(this.radioButtonImportLib, "radioButtonImportLib");
			this.radioButtonImportLib.Name = "radioButtonImportLib";
			this.radioButtonImportLib.TabStop = true;
			this.radioButtonImportLib.UseVisualStyleBackColor = true;
			// 
			// groupBoxLibraries
			// 
			this.groupBoxLibraries.Controls.Add(this.radioButtonStationLib);
			this.groupBoxLibraries.Controls.Add(this.radioButtonImportLib);
			resources.ApplyResources(this.groupBoxLibraries, "groupBoxLibraries");
			this.groupBoxLibraries.Name = "groupBoxLibraries";
			this.groupBoxLibraries.TabStop = false;
			// 
			// listView1
			// 
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.LargeImageList = this.imageList1;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.TileSize = new System.Drawing.Size(168, 30);
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Tile;
			this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// CreateSystemFromTemplate
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBoxLibraries);
			this.Name = "CreateSystemFromTemplate";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.groupBoxLibraries.ResumeLayout(false);
			this.groupBoxLibraries.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
