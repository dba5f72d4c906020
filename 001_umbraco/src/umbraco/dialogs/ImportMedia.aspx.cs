/*
 * Back-office dialog that shows the configured server folders as a checkbox tree and turns the
 * checked files into media items under the node whose id is in the query string. On first load,
 * PopulateTreeView builds the tree from Config, with GetDirectories recursing into subfolders and
 * GetFiles adding file leaves. Each node's value holds its full disk path. On the import click,
 * Import walks the tree depth-first and passes each checked node that names an existing file to
 * ImportFile. ImportFile creates the media item, sets its properties, moves the file into the
 * media folder and saves. The importFailed field carries any failure back to the result message.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using umbraco.cms.businesslogic.media;
using umbraco.BusinessLogic;
using umbraco.BasePages;
using umbraco;
using System.Drawing;

namespace GarriTro.Umbraco.MediaImporter
{
    public class ImportMedia : UmbracoEnsuredPage
    {
        const string iconDir = "~/umbraco/images/importMedia/";
        const string iconFolder = "~/umbraco/images/importMedia/folder.png";
        const string iconFolderOpen = "~/umbraco/images/importMedia/folderOpen.png";

        protected Label instructionLabel;
        protected Button importButton;
        protected TreeView DirTreeView;
        protected Button importButton2;
        /// <summary>
        /// Set by ImportFile when filling a media item throws. Import reads it to choose the error
        /// or success message.
        /// </summary>
        bool importFailed;

        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks the tree is not rebuilt, so Import reads the nodes restored with the
            // page, including the user's checks.
            if (!Page.IsPostBack)
            {
                PopulateTreeView();
            }
        }

        private void PopulateTreeView()
        {
            TreeNode treeNode;
            DirectoryInfo dirInfo;

            foreach (string folder in Config.GetImportFolders())
            {
                // Each configured folder is mapped as an application-relative path. Folders
                // missing on disk are skipped without notice.
                dirInfo = new DirectoryInfo(Server.MapPath(folder));
                if (dirInfo.Exists)
                {
                    treeNode = new TreeNode(dirInfo.Name);
                    // Import later passes this path to File.Exists to tell file nodes from folder
                    // nodes.
                    treeNode.Value = dirInfo.FullName;
                    treeNode.ImageUrl = iconFolder;
                    treeNode.Expanded = false;
                    treeNode.ShowCheckBox = true;

                    // At the top level, subfolders are added before files. Inside subfolders,
                    // GetDirectories adds files first, then deeper folders.
                    GetDirectories(dirInfo.GetDirectories(), treeNode);
                    GetFiles(dirInfo, treeNode);

                    DirTreeView.Nodes.Add(treeNode);
                }
            }
        }

        /// <summary>
        /// Adds one node per folder, with its files, under Parent. Depth follows the disk layout
        /// without limit.
        /// </summary>
        private void GetDirectories(DirectoryInfo[] subDirs, TreeNode Parent) 
        {
            TreeNode subChildNode;
            DirectoryInfo[] SubSubDirs;

            foreach (DirectoryInfo subDir in subDirs)
            {
                subChildNode = new TreeNode(subDir.Name, subDir.FullName);
                subChildNode.Value = subDir.FullName;
                subChildNode.ImageUrl = iconFolder;
                subChildNode.Expanded = false;
                subChildNode.ShowCheckBox = true;

                GetFiles(subDir, subChildNode);

                Parent.ChildNodes.Add(subChildNode);

                SubSubDirs = subDir.GetDirectories();
                if (SubSubDirs.Length != 0)
                {
                    GetDirectories(SubSubDirs, subChildNode);
                }
            }
        }

        protected void importButton_Click(object sender, EventArgs e)
        {
            Import(null);
        }

        /// <summary>
        /// A null parent starts at the root nodes; otherwise parent's children are visited. Folder
        /// nodes are never imported themselves, even when checked: only checked file nodes beneath
        /// them are.
        /// </summary>
        private void Import(TreeNode parent)
        {
            TreeNodeCollection nodes;
            if (parent == null)
            {
                nodes = this.DirTreeView.Nodes;
            }
            else
            {
                nodes = parent.ChildNodes;
            }

            foreach (TreeNode node in nodes)
            {
                if (node.Checked && File.Exists(node.Value))
                {
                    ImportFile(node.Value);
                }

                //recursive call
                Import(node);                
            }

            // This runs at the end of every recursive call, so the outermost call sets the final
            // result after the whole tree is visited. The tree and both buttons are then hidden,
            // leaving only the message.
            instructionLabel.CssClass = importFailed ? "error" : "success";
            instructionLabel.Text = importFailed ? "Error importing media file(s), see the log" : "Media file(s) imported successfully";
            DirTreeView.Visible = false;
            importButton.Visible = false;
            importButton2.Visible = false;
        }

        private void GetFiles(DirectoryInfo Dir, TreeNode Parent)
        {
            TreeNode childNode;
            foreach (FileInfo file in Dir.GetFiles())
            {
                childNode = new TreeNode(file.Name, file.FullName);
                childNode.ImageUrl = GetFileIcon(file.Extension);
                childNode.Expanded = false;
                childNode.ShowCheckBox = true;
                
                // Files copy the parent's checked state when built. Nodes start unchecked while
                // the tree is populated, so this is false at that point.
                childNode.Checked = Parent.Checked;

                Parent.ChildNodes.Add(childNode);
            }
        }

        /// <summary>
        /// Creates the media item first so its new id can name the storage folder, then fills
        /// properties, moves the file and saves. If filling properties fails, the item is deleted,
        /// the error logged against the parent, importFailed set, and the file left in place.
        /// </summary>
        private void ImportFile(string sourceFile)
        {
            FileInfo fileInfo = new FileInfo(sourceFile);
            string name = Path.GetFileNameWithoutExtension(sourceFile);
            // The extension without its dot, lower-cased (Photo.JPG gives jpg), for matching
            // against the comma-separated image types setting.
            String orgExt = Path.GetExtension(sourceFile).Replace(".", "").ToLower();
            String imageTypes = umbraco.UmbracoSettings.ImageFileTypes;
            // The parent id comes from the dialog URL opened by the import action. int.Parse
            // throws if it is absent or not a number.
            int parentId = int.Parse(Request.QueryString["id"]);
            MediaType selectedType = MediaType.GetByAlias("File");
            // An exact match with a list entry picks the Image type; anything else stays File.
            if (new ArrayList(imageTypes.Split(',')).Contains(orgExt))
            {
                // It is an Image 
                selectedType = MediaType.GetByAlias("Image");
            }
            Media m = Media.MakeNew(name, selectedType, UmbracoEnsuredPage.CurrentUser, parentId);
            try
            {
                // Points at the folder the file is moved into below: item 1234 with photo.jpg
                // gives /media/1234/photo.jpg.
                m.getProperty("umbracoFile").Value = string.Format("/media/{0}/{1}", m.Id, Path.GetFileName(sourceFile));
                m.getProperty("umbracoBytes").Value = fileInfo.Length;
                // Unlike orgExt, this keeps the original case.
                m.getProperty("umbracoExtension").Value = Path.GetExtension(sourceFile).Replace(".", "");


                // Check if this is an image and image properties are required
                if (selectedType.Alias == "Image"
                    && m.getProperty("umbracoWidth") != null
                    && m.getProperty("umbracoHeight") != null
                    && imageTypes.IndexOf(orgExt) > -1)
                {
                    int imageWidth;
                    int imageHeight;

                    // Width and height come from decoding the file with System.Drawing. An
                    // unreadable image throws and is handled by the catch below.
                    FileStream fs = new FileStream(
                        sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    System.Drawing.Image imageFile = System.Drawing.Image.FromStream(fs);
                    imageWidth = imageFile.Width;
                    imageHeight = imageFile.Height;
                    fs.Close();


                    m.getProperty("umbracoWidth").Value = imageWidth.ToString();
                    m.getProperty("umbracoHeight").Value = imageHeight.ToString();
                }
            }
            catch (Exception ex)
            {
                m.delete();
                umbraco.BusinessLogic.Log.Add(LogTypes.Error, parentId, "Error importing media item : " + ex.Message);
                importFailed = true;
                return;
            }

            // The folder is named after the media id and must exist before MoveFile, whose move
            // would fail otherwise.
            Directory.CreateDirectory(Server.MapPath("~/media") + "/" + m.Id);
            MoveFile(sourceFile, m.Id);

            m.Save();
        }

        /// <summary>
        /// Moves rather than copies the source into the media id's folder under its own name, so it
        /// leaves the import folder. Its errors escape ImportFile, since the move comes after that
        /// method's try block.
        /// </summary>
        private void MoveFile(string source, int target)
        {
            FileInfo sourceFile = new FileInfo(source);
            try
            {
                sourceFile.MoveTo(Server.MapPath("~/media/" + target.ToString() + "/" +
                    Path.GetFileName(sourceFile.Name)));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        string GetUrl()
        {
            // Rebuilds the current page address with the same id query value.
            return Request.ServerVariables["url"] + "?id=" + Request.QueryString["id"];
        }

        /// <summary>
        /// Picks a tree icon: a shared picture icon for common image extensions, else an icon named
        /// after the extension if one exists in the icon folder (pdf.png for .pdf), else the
        /// generic file icon.
        /// </summary>
        string GetFileIcon(string extension)
        {
            extension = extension.Replace(".", "").ToLower();
            ArrayList imgArray = new ArrayList(new string[] {"png", "jpg", "gif", "tif", "tiff", "eps"});  
            if (imgArray.Contains(extension))
            {
                return iconDir + "picture.png";
            }
            else if (File.Exists(Server.MapPath(iconDir + extension + ".png")))
            {
                return iconDir + extension + ".png";
            }
            return iconDir + "file.png";
        }
    }
}
