/*
 * Dialog page that shows the configured server folders as a checkbox tree and turns the checked
 * entries into media items. The tree is built only on the first request; check changes then
 * cascade to child nodes on postback. The import walks the tree depth-first, creating folder media
 * and recording them in FolderMapping so later files and folders can find their parent id;
 * anything unmapped goes under the node id in the query string. Each imported file is moved into a
 * per-item media folder, images also get a JPEG thumbnail, and ImportFailed decides the message
 * shown at the end.
 */
namespace GarriTro.Umbraco.MediaImporter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using umbraco.BasePages;
    using umbraco.BusinessLogic;
    using umbraco.cms.businesslogic.media;
    using umbraco.cms.businesslogic.property;

    public class ImportMedia : UmbracoEnsuredPage
    {
        #region Onload/Init Etc.

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The mapping is rebuilt for every request, so folder ids only last for a single
            // import postback.
            this.FolderMapping = new Dictionary<string, int>();
            this.DirTreeView.TreeNodeCheckChanged += new TreeNodeEventHandler(this.DirTreeView_TreeNodeCheckChanged);
        }

        #endregion

        #region Control Events

        protected void DirTreeView_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            this.ToggleChildren(e.Node, e.Node.Checked);
        }

        protected void DirTreeView_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Clicking a node's text flips its checkbox, so a click behaves like ticking the box.
            this.DirTreeView.SelectedNode.Checked = !this.DirTreeView.SelectedNode.Checked;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                this.PopulateTreeView();
            }
        }

        #endregion

        #region DirTreeview Populating
        private void PopulateTreeView()
        {
            foreach (string importFolder in Config.ImportFolders)
            {
                // Folders whose mapped path does not exist are skipped, without any message.
                DirectoryInfo dirInfo = new DirectoryInfo(Server.MapPath(importFolder));
                if (dirInfo.Exists)
                {
                    TreeNode rootNode = new TreeNode();
                    rootNode.Text = dirInfo.Name;
                    rootNode.Value = dirInfo.FullName;
                    rootNode.ImageUrl = iconFolder;
                    rootNode.Expanded = false;
                    rootNode.ShowCheckBox = true;
                    rootNode.SelectAction = TreeNodeSelectAction.SelectExpand;

                    // Root nodes get their subfolders first and their files after, while
                    // GetDirectories adds each subfolder's files before its nested folders.
                    this.GetDirectories(dirInfo.GetDirectories(), rootNode);
                    this.GetFiles(dirInfo, rootNode);

                    this.DirTreeView.Nodes.Add(rootNode);
                }
            }
        }

        /// <summary>
        /// Depth-first, so every descendant of the node, at any depth, receives the same checked
        /// state.
        /// </summary>
        private void ToggleChildren(TreeNode node, bool nodeIsChecked)
        {
            foreach (TreeNode childNode in node.ChildNodes)
            {
                childNode.Checked = nodeIsChecked;

                if (childNode.ChildNodes.Count > 0)
                {
                    this.ToggleChildren(childNode, nodeIsChecked);
                }
            }
        }

        private void GetDirectories(DirectoryInfo[] subDirs, TreeNode Parent)
        {
            TreeNode dirNode;
            foreach (DirectoryInfo subDir in subDirs)
            {
                // Value holds the full physical path; Import uses it both to tell files from
                // folders and as the FolderMapping key.
                dirNode = new TreeNode(subDir.Name, subDir.FullName);
                dirNode.Value = subDir.FullName;
                dirNode.ImageUrl = iconFolder;
                dirNode.Expanded = false;
                dirNode.ShowCheckBox = true;

                this.GetFiles(subDir, dirNode);

                Parent.ChildNodes.Add(dirNode);

                DirectoryInfo[] subSubDirs = subDir.GetDirectories();
                if (subSubDirs.Length != 0)
                {
                    this.GetDirectories(subSubDirs, dirNode);
                }
            }
        }
        #endregion

        #region Import
        protected void importButton_Click(object sender, EventArgs e)
        {
            this.Import(null);
        }

        /// <summary>
        /// A node is handled before the recursion into its children, so a folder is created and
        /// mapped before its own files and subfolders look up their parent. A null parent means the
        /// call starts at the tree's roots.
        /// </summary>
        private void Import(TreeNode parent)
        {
            TreeNodeCollection nodes;
            if (parent == null)
                nodes = DirTreeView.Nodes;
            else
                nodes = parent.ChildNodes;

            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                {
                    // Checked folder nodes fall through to ImportFolder; root nodes are always
                    // folders, so every file node has a parent here.
                    if (File.Exists(node.Value))
                    {
                        this.ImportFile(node.Value, node.Parent.Value);
                    }
                    else
                    {
                        this.ImportFolder(node.Value, node.Parent == null ? string.Empty : node.Parent.Value);
                    }
                }

                // recurse
                Import(node);
            }

            // These result lines run again at the end of each recursion level; the outermost call
            // runs last and sets the final state.
            this.instructionLabel.CssClass = this.ImportFailed ? "error" : "success";
            instructionLabel.Text = this.ImportFailed ? "Error importing media file(s), see the log" : "Media file(s) imported successfully";
            this.DirTreeView.Visible = false;
            this.importButton.Visible = false;
            this.importButton2.Visible = false;
        }

        private void GetFiles(DirectoryInfo Dir, TreeNode Parent)
        {
            TreeNode fileNode;

            foreach (FileInfo fi in Dir.GetFiles())
            {
                fileNode = new TreeNode(fi.Name, fi.FullName);
                fileNode.ImageUrl = GetFileIcon(fi.Extension);
                fileNode.Expanded = false;
                fileNode.ShowCheckBox = true;
                fileNode.Checked = Parent.Checked;

                Parent.ChildNodes.Add(fileNode);
            }
        }

        #region Convert folder/file structure to umbraco
        private void ImportFolder(string folderPath, string parentPath)
        {
            DirectoryInfo folder = new DirectoryInfo(folderPath);
            // Roots are always created, while other folders only when they directly contain files.
            // Subfolders of a skipped folder therefore find no mapping and are placed under the
            // query-string node. For example, if a root holds only the subfolder a, which holds
            // the subfolder b containing photo.jpg, then a is skipped and b goes directly under
            // the query-string node.
            if (folder.GetFiles().Length > 0 || parentPath == string.Empty)
            {
                string folderName = folder.Name;
                MediaType folderType = MediaType.GetByAlias("Folder");
                Media folderMedia = Media.MakeNew(folderName, folderType, UmbracoEnsuredPage.CurrentUser,
                    this.GetParent(parentPath));
                // Add throws on a duplicate key, but each folder path occurs only once in the tree
                // during one import.
                this.FolderMapping.Add(folderPath, folderMedia.Id);
            }
        }

        private void ImportFile(string sourceFile, string parentPath)
        {
            // get the file System Info
            FileInfo fi = new FileInfo(sourceFile);

            // get the file name and remove the extension
            string name = Path.GetFileNameWithoutExtension(sourceFile);
            // Example: Photo.JPG gives the name Photo and the extension jpg, which matches the
            // image list only as an exact, comma-separated lowercase entry.
            string ext = Path.GetExtension(sourceFile).TrimStart(new char[] { '.' }).ToLower();

            string supportedExtensions = umbraco.UmbracoSettings.ImageFileTypes;

            // get the parent id from the folder mapping or the querystring
            int parentId = GetParent(parentPath);

            MediaType type = MediaType.GetByAlias("File");
            if (new ArrayList(supportedExtensions.Split(new char[] { ',' })).Contains(ext))
            {
                type = MediaType.GetByAlias("Image");
            }

            // create the media item
            Media media = Media.MakeNew(name, type, UmbracoEnsuredPage.CurrentUser, parentId);

            // get the "umbracoFile" property, assign the path of the uploaded file.
            Property prop = media.getProperty("umbracoFile");
            try
            {
                // The stored path uses the property id as its folder, giving for example
                // /media/1234/Photo.JPG; the same id names the folder created and the move target
                // below.
                prop.Value = string.Format("/media/{0}/{1}", prop.Id, Path.GetFileName(sourceFile));

                // umbracoBytes should be in bytes
                media.getProperty("umbracoBytes").Value = fi.Length;

                // extension is important!
                media.getProperty("umbracoExtension").Value = Path.GetExtension(sourceFile).Replace(".", "");

                // if the media item is an image...
                if (type.Alias == "Image")
                {
                    // if the automatic image info properties (width, height) have been added, populate them.
                    if (media.getProperty("umbracoWidth") != null && media.getProperty("umbracoHeight") != null && supportedExtensions.IndexOf(ext) > -1)
                    {
                        // The read stream shares access, and the stream is closed before the file
                        // is moved further down.
                        using (FileStream fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            System.Drawing.Image image = System.Drawing.Image.FromStream(fs);
                            int width = image.Width;
                            int height = image.Height;
                            fs.Close();

                            // get image width, set the value
                            media.getProperty("umbracoWidth").Value = width.ToString();

                            // get image height, set the value
                            media.getProperty("umbracoHeight").Value = height.ToString();
                            image.Dispose();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // On any failure the new media item is deleted, the flag is set and the method
                // returns before the file is moved, so the source file stays in place.
                media.delete();
                Log.Add(LogTypes.Error, parentId, "Error importing media item : " + exp.Message);
                this.ImportFailed = true;
                return;
            }

            // create a "path" (<media>/<mediaid>/file)
            DirectoryInfo dir = Directory.CreateDirectory(Server.MapPath("~/media") + "/" + prop.Id);

            // Any move error propagates to the caller; the media item has already been created but
            // is not yet saved.
            this.MoveFile(sourceFile, prop.Id);

            // generate the thumbnail (<media>/<mediaid>/<name>_thumb.jpg) of an image
            if (type.Alias == "Image")
            {
                // The first argument is the virtual path just assigned to the property, which
                // GenerateThumbnail maps again; the file has already been moved there. The
                // thumbnail is saved next to it as name_thumb.jpg.
                this.GenerateThumbnail(prop.Value.ToString(), Server.MapPath(prop.Value.ToString()), ext, Path.Combine(dir.FullName, name + "_thumb.jpg"));
            }

            // save the media item.
            media.Save();
        }

        /// <summary>
        /// Moves the file into the media folder named by the target id, keeping the file name, then
        /// removes the source folder if nothing is left in it.
        /// </summary>
        private void MoveFile(string source, int target)
        {
            // get the file System Info
            FileInfo fi = new FileInfo(source);
            try
            {
                string folder = fi.DirectoryName;
                // move the file 
                fi.MoveTo(Server.MapPath("~/media/" + target.ToString() + "/" + Path.GetFileName(fi.Name)));

                // delete the source folder for this file if it is now empty
                this.DeleteFolderWhenEmpty(folder);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a folder when it is empty.
        /// </summary>
        /// <param name="folderPath">The folder to delete.</param>
        private void DeleteFolderWhenEmpty(string folderPath)
        {
            // GetFileSystemInfos counts both files and subfolders, so only a completely empty
            // folder is deleted, and its parent folders are never checked.
            DirectoryInfo objWorkingPath = new DirectoryInfo(folderPath);
            if (objWorkingPath.GetFileSystemInfos().Length == 0)
            {
                objWorkingPath.Delete();
            }
        }
        #endregion
        #endregion // import
        #region Helpers
        private string GetUrl()
        {
            return Request.ServerVariables["url"] + "?id=" + Request.QueryString["id"];
        }

        /// <summary>
        /// Example: .PDF becomes pdf; an image extension gets picture.png, otherwise pdf.png is
        /// used if it exists in the icon folder, and file.png is the fallback.
        /// </summary>
        private string GetFileIcon(string extension)
        {
            extension = extension.TrimStart(new char[] { '.' }).ToLower();

            string supportedExtensions = umbraco.UmbracoSettings.ImageFileTypes;
            ArrayList imageExtensions = new ArrayList(supportedExtensions.Split(new char[] { ',' }));

            if (imageExtensions.Contains(extension))
                return iconDir + "picture.png";
            else if (File.Exists(Server.MapPath(iconDir + extension + ".png")))
                return iconDir + extension + ".png";
            else
                return iconDir + "file.png";
        }

        /// <summary>
        /// Scales the image so its larger side equals the configured maximum, keeping the aspect
        /// ratio, and writes it as a JPEG at quality 90.
        /// </summary>
        private void GenerateThumbnail(string sourceFile, string fullFilePath, string ext, string thumbnailFileName)
        {
            int thumbnailMaxWidthHeight = Config.ThumbnailMaxWidthHeight;

            if (!string.IsNullOrEmpty(sourceFile))
            {

                using (FileStream sourceStream = new FileStream(
                        Server.MapPath(sourceFile), FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    System.Drawing.Image sourceImg = System.Drawing.Image.FromStream(sourceStream);
                    int sourceWidth = sourceImg.Width;
                    int sourceHeight = sourceImg.Height;

                    // Resize Logic 
                    float ratioX = (float)sourceWidth / thumbnailMaxWidthHeight;
                    float ratioY = (float)sourceHeight / thumbnailMaxWidthHeight;
                    // The larger ratio decides the scale. Example with a maximum of 100: 800x600
                    // gives the ratios 8 and 6 and a size of 100x75, and 50x40 gives the ratios
                    // 0.5 and 0.4 and a size of 100x80, so smaller images are enlarged.
                    float ratio = Math.Max(ratioX, ratioY);
                    int targetX = (int)Math.Round(sourceWidth / ratio);
                    int targetY = (int)Math.Round(sourceHeight / ratio);

                    // Ensure we don't end up with zero..
                    if (targetX == 0)
                        targetX = 1;
                    // Very thin images can round to zero: 1000x2 gives a ratio of 10 and a height
                    // of 0.2, which rounds to 0 and is raised to 1.
                    if (targetY == 0)
                        targetY = 1;

                    // Create new image with best quality settings                  
                    Bitmap bmp = new Bitmap(targetX, targetY);

                    Graphics g = System.Drawing.Graphics.FromImage(bmp);

                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;


                    Rectangle targetRec = new Rectangle(0, 0, targetX, targetY);
                    // Copy the new image section
                    g.DrawImage(sourceImg,
                                targetRec,
                                0,
                                0,
                                sourceImg.Width,
                                sourceImg.Height,
                                GraphicsUnit.Pixel);
                    // the image reads from the stream until it has been drawn
                    sourceStream.Close();


                    // Save resized picture
                    ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo encoder = null;
                    // The loop does not stop early, so if several encoders report image/jpeg, the
                    // last one is used.
                    for (int i = 0; i < info.Length; i++)
                    {
                        if (info[i].MimeType.Equals("image/jpeg"))
                            encoder = info[i];
                    }

                    // The parameterless EncoderParameters holds a single slot, which is filled
                    // with the quality setting.
                    EncoderParameters encoderParams = new EncoderParameters();
                    encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)90);
                    bmp.Save(thumbnailFileName, encoder, encoderParams);

                    bmp.Dispose();
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the media id created for that folder path in this request, or else the id from
        /// the query string; int.Parse throws if that id is missing or not numeric.
        /// </summary>
        private int GetParent(string folderName)
        {
            if (this.FolderMapping.ContainsKey(folderName))
            {
                return this.FolderMapping[folderName];
            }
            else
                return int.Parse(Request.QueryString["id"]);
        }

        #endregion

        #region Fields

        private const string iconDir = "~/umbraco/images/importMedia/";
        private const string iconFolder = "~/umbraco/images/importMedia/folder.png";
        private const string iconFolderOpen = "~/umbraco/images/importMedia/folderOpen.png";

        protected Label instructionLabel;
        protected Button importButton;
        protected TreeView DirTreeView;
        protected Button importButton2;

        #endregion

        #region Properties
        /// <summary>
        /// Keys are full physical folder paths and values are the ids of the media folders created
        /// for them.
        /// </summary>
        private Dictionary<string, int> FolderMapping { get; set; }
        /// <summary>
        /// Starts false for each request and is set by any failed file import; it is never reset
        /// during the walk.
        /// </summary>
        private bool ImportFailed { get; set; }
        #endregion
    }
}
