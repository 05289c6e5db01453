/*
 * Merges every .sql file under a chosen folder into one script. The folder button fills the text
 * box, then the confirm handler gathers .sql files recursively, orders them by file name, joins
 * them behind a header and per-file path lines, and saves the text to a file picked in a save
 * dialog. Both buttons stay disabled while a merge runs.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace DBScriptMergeTool {
	static class Program {
		[STAThread]
		static void Main() {
			Application.Run(new FormDBScriptMerge());
		}
	}

	public class FormDBScriptMerge : Form {
		private FolderBrowserDialog folderBrowserDialog;
		private SaveFileDialog saveFileDialog;
		private TextBox textBoxScriptFolder;
		private Button buttonConfirm;
		private Button buttonSelectFolder;
		private System.ComponentModel.IContainer components=null;

		public FormDBScriptMerge() {
			InitializeComponent();
		}

		private void buttonSelectFolder_Click(object sender, EventArgs e) {
			DialogResult result=folderBrowserDialog.ShowDialog();

			if(result==DialogResult.OK) {
				String selectPath=folderBrowserDialog.SelectedPath;
				if(!String.IsNullOrEmpty(selectPath)) {
					this.textBoxScriptFolder.Text=selectPath;
				}
			}
		}

		private void buttonConfirm_Click(object sender, EventArgs e) {
			this.buttonSelectFolder.Enabled=this.buttonConfirm.Enabled=false;
			try {
				String path=this.textBoxScriptFolder.Text;
				if(String.IsNullOrEmpty(path)) {
					MessageBox.Show("清选择脚本所在目录！");
					// The early return skips the re-enable at the end of the handler, so it is
					// done here too.
					this.buttonSelectFolder.Enabled=this.buttonConfirm.Enabled=true;
					return;
				}

				DirectoryInfo scriptDirectory=new DirectoryInfo(path);
				FileInfo[] scriptFiles=scriptDirectory.GetFiles("*.sql",SearchOption.AllDirectories);
				//先执行一次排序
				for(int x=0; x<scriptFiles.Length; x++) {
					// Exchange sort on file name alone, ignoring the folder, with
					// culture-sensitive comparison; e.g. sub\001_b.sql still precedes 002_a.sql at
					// the top.
					for(int y=x+1; y<scriptFiles.Length; y++) {
						if(String.Compare(scriptFiles[x].Name,scriptFiles[y].Name)>0) {
							FileInfo temp=scriptFiles[x];
							scriptFiles[x]=scriptFiles[y];
							scriptFiles[y]=temp;
						}
					}
				}

				//生成合并脚本
				StringBuilder scriptBuilder=new StringBuilder(1024);
				scriptBuilder.Append("--脚本合并程序作者：zhangsan；http://www.scripttool.example\r\n");
				scriptBuilder.Append("--合并目录："+path+"\r\n");
				scriptBuilder.Append("--合并日期："+DateTime.Now.ToString()+"\r\n");
				foreach(FileInfo sourceFile in scriptFiles) {
					using(StreamReader reader=new StreamReader(sourceFile.FullName)) {
						//添加文件路径头
						String head="\r\n--"+sourceFile.FullName+"--\r\n";
						scriptBuilder.Append(head);
						scriptBuilder.Append(reader.ReadToEnd());
						reader.Close();
					}
				}

				// The save dialog appears only after all files are read; cancelling drops the
				// merged text.
				DialogResult saveResult=this.saveFileDialog.ShowDialog();
				if(DialogResult.OK==saveResult) {
					Stream outputStream=null;
					StreamWriter write=null;
					try {
						outputStream=this.saveFileDialog.OpenFile();
						write=new StreamWriter(outputStream);
						write.Write(scriptBuilder.ToString());
						outputStream.Flush();
					}
					finally {
						if(write!=null) {
							// Closing the writer flushes its buffered text into the stream.
							write.Close();
							write.Dispose();
						}
						if(outputStream!=null) {
							outputStream.Close();
						}
					}
				}
			}
			catch(Exception ex) {
				// Any failure, such as a missing folder or unreadable file, is shown as a message,
				// then the buttons are re-enabled below.
				MessageBox.Show(ex.Message);
			}

			this.buttonSelectFolder.Enabled=this.buttonConfirm.Enabled=true;
		}

		protected override void Dispose(bool disposing) {
			if(disposing&&components!=null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.folderBrowserDialog=new System.Windows.Forms.FolderBrowserDialog();
			this.saveFileDialog=new System.Windows.Forms.SaveFileDialog();
			this.textBoxScriptFolder=new System.Windows.Forms.TextBox();
			this.buttonConfirm=new System.Windows.Forms.Button();
			this.buttonSelectFolder=new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.ShowNewFolderButton=false;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt="sql";
			this.saveFileDialog.Filter="数据库脚本文件|*.sql";
			// 
			// textBoxScriptFolder
			// 
			this.textBoxScriptFolder.Location=new System.Drawing.Point(25,86);
			this.textBoxScriptFolder.Name="textBoxScriptFolder";
			this.textBoxScriptFolder.Size=new System.Drawing.Size(334,21);
			this.textBoxScriptFolder.TabIndex=0;
			// 
			// buttonConfirm
			// 
			this.buttonConfirm.Location=new System.Drawing.Point(208,155);
			this.buttonConfirm.Name="buttonConfirm";
			this.buttonConfirm.Size=new System.Drawing.Size(75,23);
			this.buttonConfirm.TabIndex=1;
			this.buttonConfirm.Text="执行合并";
			this.buttonConfirm.UseVisualStyleBackColor=true;
			this.buttonConfirm.Click+=new System.EventHandler(this.buttonConfirm_Click);
			// 
			// buttonSelectFolder
			// 
			this.buttonSelectFolder.Location=new System.Drawing.Point(365,86);
			this.buttonSelectFolder.Name="buttonSelectFolder";
			this.buttonSelectFolder.Size=new System.Drawing.Size(140,23);
			this.buttonSelectFolder.TabIndex=2;
			this.buttonSelectFolder.Text="选择脚本文件所在目录";
			this.buttonSelectFolder.UseVisualStyleBackColor=true;
			this.buttonSelectFolder.Click+=new System.EventHandler(this.buttonSelectFolder_Click);
			// 
			// FormDBScriptMerge
			// 
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F,12F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize=new System.Drawing.Size(566,262);
			this.Controls.Add(this.buttonSelectFolder);
			this.Controls.Add(this.buttonConfirm);
			this.Controls.Add(this.textBoxScriptFolder);
			this.Name="FormDBScriptMerge";
			this.Text="数据库脚本合并小工具";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
