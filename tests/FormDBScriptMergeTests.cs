/*
 * These tests start the merge tool's real entry point on the test thread and drive it through a
 * timer that passes each topmost window to a list of step predicates. Steps fill in controls, set
 * private fields by reflection and click buttons, and they wait for dialogs or for the main form
 * to be idle again. After that, the tests check the text box, the merged output file or the
 * message that was shown. Parallel runs are disabled because every test runs the application's
 * message loop, and Application.OpenForms is shared across the whole process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace DBScriptMergeTool {
	public class FormDBScriptMergeTests {
		// Starts the program through its entry point; each tick hands the topmost window to the
		// current step until it returns true. After the last step, or after 30 s, each tick closes
		// the topmost window until the program ends.
		static void Run(params Func<Form,bool>[] steps) {
			int next=0,ticks=0;
			Timer timer=new Timer();
			timer.Interval=200;
			timer.Tick+=delegate {
				// Before the main window appears there is nothing to drive, so the tick returns
				// without counting toward the timeout.
				if(Application.OpenForms.Count==0) return;
				Form top=Application.OpenForms[Application.OpenForms.Count-1];
				if(next==steps.Length||ticks++>150) top.Close();
				else if(steps[next](top)) next++;
			};
			timer.Start();
			// This call blocks while the program's message loop runs, and the timer ticks are
			// handled inside that loop on this same thread.
			typeof(FormDBScriptMerge).Assembly.EntryPoint.Invoke(null,null);
			timer.Dispose();
			// If the timeout closed the windows before every step returned true, next is lower
			// than the step count and the test fails here.
			Assert.Equal(steps.Length,next);
		}

		static Button Button(Form form,String name) {
			return (Button)form.Controls[name];
		}

		// Clicks after the tick returns, so that the dialog it opens runs its own loop.
		static bool Click(Form form,String name) {
			return Click(Button(form,name));
		}

		static bool Click(IButtonControl button) {
			((Control)button).BeginInvoke(new MethodInvoker(button.PerformClick));
			return true;
		}

		// The save dialog's editable ComboBox, where the user types the file name.
		static ComboBox FileName(Control parent) {
			foreach(Control child in parent.Controls) {
				ComboBox found=child as ComboBox;
				// A ComboBox whose style is not DropDown is also searched as a container, so the
				// search keeps going past it.
				if(found==null||found.DropDownStyle!=ComboBoxStyle.DropDown) found=FileName(child);
				if(found!=null) return found;
			}
			return null;
		}

		static bool Dialog(Form form) {
			// Any topmost window other than the main form counts as the dialog the last click
			// opened.
			return !(form is FormDBScriptMerge);
		}

		static bool Idle(Form form) {
			// Both buttons being enabled again shows the form has finished handling the previous
			// click.
			return form is FormDBScriptMerge&&Button(form,"buttonConfirm").Enabled&&Button(form,"buttonSelectFolder").Enabled;
		}

		[Fact]
		public void StartShowsTheWindow() {
			String shown=null;
			Run(f => {
				shown=f.Text+"|"+f.Controls["textBoxScriptFolder"].GetType().Name+"|"+Button(f,"buttonSelectFolder").Text+"|"+Button(f,"buttonConfirm").Text;
				return true;
			});
			Assert.Equal("数据库脚本合并小工具|TextBox|选择脚本文件所在目录|执行合并",shown);
		}

		[Fact]
		public void SelectFolderPutsTheChosenPathInTheBox() {
			String chosen=Path.GetTempPath(),afterOk=null,afterCancel=null;
			Run(f => {
				((FolderBrowserDialog)typeof(FormDBScriptMerge).GetField("folderBrowserDialog",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f)).SelectedPath=chosen;
				return Click(f,"buttonSelectFolder");
			},f => Dialog(f)&&Click(f.AcceptButton),f => {
				if(!Idle(f)) return false;
				afterOk=f.Controls["textBoxScriptFolder"].Text;
				// This placeholder value lets the next steps show that cancelling leaves the box
				// unchanged.
				f.Controls["textBoxScriptFolder"].Text="kept";
				return Click(f,"buttonSelectFolder");
			},f => Dialog(f)&&Click(f.CancelButton),f => {
				afterCancel=f.Controls["textBoxScriptFolder"].Text;
				return Idle(f);
			});
			Assert.Equal(chosen,afterOk);
			Assert.Equal("kept",afterCancel);
		}

		// Types the folder into the box and clicks 执行合并; answer handles the dialog that opens.
		static void Merge(String folder,Func<Form,bool> answer) {
			Run(f => {
				f.Controls["textBoxScriptFolder"].Text=folder;
				return Click(f,"buttonConfirm");
			},f => Dialog(f)&&answer(f),Idle);
		}

		static String Scripts() {
			String folder=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(folder,"sub"));
			File.WriteAllText(Path.Combine(folder,"010_a.sql"),"A");
			// 002_b.sql is placed in a subfolder so that ordering by file name puts it ahead of
			// 010_a.sql.
			File.WriteAllText(Path.Combine(folder,"sub","002_b.sql"),"B");
			// This file does not end in .sql and must not appear in the merged output.
			File.WriteAllText(Path.Combine(folder,"notes.txt"),"N");
			return folder;
		}

		[Fact]
		public void MergeWritesEveryScriptOrderedByFileName() {
			String folder=Scripts(),output=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName()+".sql");
			Merge(folder,f => {
				FileName(f).Text=output;
				return Click(f.AcceptButton);
			});
			String merged=File.ReadAllText(output);
			Assert.StartsWith("--脚本合并程序作者：zhangsan；http://www.scripttool.example\r\n--合并目录："+folder+"\r\n--合并日期：",merged);
			// Each script follows its own --path-- line, 002_b before 010_a, and notes.txt is left
			// out.
			Assert.EndsWith("\r\n\r\n--"+Path.Combine(folder,"sub","002_b.sql")+"--\r\nB\r\n--"+Path.Combine(folder,"010_a.sql")+"--\r\nA",merged);
		}

		[Fact]
		public void CancelInTheSaveDialogWritesNothing() {
			// The output path lies inside the script folder, so a file written by mistake would be
			// found by the check below.
			String output=Path.Combine(Scripts(),"merged.sql");
			Merge(Path.GetDirectoryName(output),f => {
				FileName(f).Text=output;
				return Click(f.CancelButton);
			});
			Assert.False(File.Exists(output));
		}

		// Both cases end with both buttons enabled again (Merge's last step).
		[Fact]
		public void EmptyOrMissingFolderIsReported() {
			String message=null,missing=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());
			Func<Form,bool> answer=f => {
				message=(String)f.GetType().GetField("msgbox_text",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f);
				return Click(f.AcceptButton);
			};
			Merge("",answer);
			Assert.Equal("清选择脚本所在目录！",message);
			Merge(missing,answer);
			// For a folder that does not exist, the reported message includes the path.
			Assert.Contains(missing,message);
		}
	}
}
