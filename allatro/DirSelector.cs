/*
 * A directory picker form that lists the subdirectories of baseDir. Picking an entry builds
 * dispDir and shows it in the text box. Expand and Up move baseDir to a new path and call
 * loadSubDir to refill the list. OK and Cancel set returnOK, which decides what the dir property
 * returns after the form closes.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace allatro{
	public partial class DirSelector : System.Windows.Forms.Form{
		#region Designer Stuff
		private System.Windows.Forms.Button upBT;
		private System.Windows.Forms.Button expandBT;
		private System.Windows.Forms.Button cancelBT;
		private System.Windows.Forms.Button okBT;
		private System.Windows.Forms.ListBox dirLB;
        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox dirTB;

		/// <summary>
		/// baseDir is the directory whose children are listed; dispDir is the full path of the
		/// current pick.
		/// </summary>
		private string baseDir = "/";
		private string dispDir;

		#endregion

        private string selectedDir;
		private bool returnOK=false;

		public DirSelector(){
			InitializeComponent();
		}

		private void DirectorySelector_Load(object sender, EventArgs e){
			dispDir=baseDir;
			loadSubDir(baseDir);
		}

		private void dirTB_TextChanged(object sender, EventArgs e){}

		private void dirLB_SelectedIndexChanged(object sender, EventArgs e){
			if (dirLB.SelectedItem==null)
				return;
			selectedDir=dirLB.SelectedItem.ToString();
			// The root case avoids a double slash: with baseDir "/" and pick "a" this gives "/a",
			// not "//a".
			dispDir=(baseDir.Equals("/")?"/"+selectedDir:baseDir+"/"+selectedDir);
			dirTB.Text=dispDir;
		}

		private void loadSubDir(string path){
			dirTB.Text=path;
			dirLB.Items.Clear();
			selectedDir=null;
			DirectoryInfo d = new DirectoryInfo(path);

			// Every directory except the root gets a ".." entry, which expandBT_Click turns into
			// the parent path.
			if (path!="/"){
				dirLB.Items.Add("..");
			}
			try{
				foreach (DirectoryInfo directory in d.GetDirectories()){
        			dirLB.Items.Add(directory.Name);
				}
			}catch (Exception ex){
				MessageBox.Show(ex.Message);
			}
		}

		private void expandBT_Click(object sender, EventArgs e){
			if ("..".Equals(selectedDir)){
				// dispDir here is baseDir plus "/..", so three characters are dropped and the cut
				// stops before the last slash: "/a/b/.." gives "/a", and "/a/.." the root.
				string c=dispDir.Substring(0,dispDir.Length-3);
				int i=c.LastIndexOf("/");
				baseDir=dispDir=(i==0?"/":c.Substring(0, i));
      		}else{
        		this.baseDir=this.dispDir;
			}
			loadSubDir(baseDir);
		}

		private void upBT_Click(object sender, EventArgs e){
			if (dispDir.Equals("/"))
				return;
			// "/a/b" cuts to "/a"; "/a" has its slash at index 0, so it goes to the root.
			int i = dispDir.LastIndexOf("/");
			if (i==0){
				baseDir=dispDir="/";
			}else{
				baseDir=dispDir=dispDir.Substring(0,i);
			}
			loadSubDir(baseDir);
		}

		private void okBT_Click(object sender, EventArgs e){
			returnOK=true;
			Close();
		}

		private void cancelBT_Click(object sender, EventArgs e){
			returnOK=false;
			Close();
		}

		public string dir{
			get{
				// Returns the text box contents, which the user may have typed over, but only
				// after OK; otherwise null.
				return (returnOK? dirTB.Text: null);
			}
			set{
				baseDir=dispDir=value;
			}
		}
	}
}
